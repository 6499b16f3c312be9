// The namespace CysaRix.WebParts.Common, which AggregationConfigCollection.cs and
// CalendarContainer.cs import; none of the part's types is in it.
namespace CysaRix.WebParts.Common
{
    internal static class NamespaceMarker
    {
    }
}

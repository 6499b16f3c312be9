// Stand-in: SharePoint namespaces the suite's files import without using a type of them (each holds
// one internal marker type so that the namespace exists in the assembly).
namespace Microsoft.SharePoint.Workflow
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Navigation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Client
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Taxonomy
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Web.CommandUI
{
    internal static class NamespaceMarker
    {
    }
}

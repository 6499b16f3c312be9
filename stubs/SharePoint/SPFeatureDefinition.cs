// Stand-in for SharePoint's feature definitions.
using System;

namespace Microsoft.SharePoint
{
    public partial class SPFeatureDefinition
    {
        public Guid Id { get; internal set; }
    }
}

// Stand-in for what SharePoint reads from a custom field type's XML besides its <Field> entries:
// its render patterns (<RenderPattern Name="DisplayPattern">, see SPRenderPattern), whether list
// views render it with CAML (<Field Name="CAMLRendering">TRUE</Field>), and the properties its
// <PropertySchema> declares, which its fields keep as attributes of their schema.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.SharePoint
{
    public sealed partial class SPFieldTypeDefinition
    {
        private Dictionary<string, XmlElement> _renderPatterns;

        /// <summary>The type's render patterns by name (DisplayPattern, ...).</summary>
        internal Dictionary<string, XmlElement> RenderPatterns
        {
            get { return _renderPatterns ?? (_renderPatterns = new Dictionary<string, XmlElement>(StringComparer.OrdinalIgnoreCase)); }
        }

        /// <summary>True when list views render the type with its CAML DisplayPattern.</summary>
        public bool CAMLRendering { get { return string.Equals(Get("CAMLRendering"), "TRUE", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>True when the type's PropertySchema declares this property (kept as an attribute of its fields).</summary>
        internal bool DeclaresProperty(string name)
        {
            if (PropertySchema == null)
            {
                return false;
            }
            foreach (XmlElement field in PropertySchema.SelectNodes(".//Field"))
            {
                if (field.GetAttribute("Name") == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

// Stand-in for SharePoint's DelegateControl: renders the controls that active features register
// for its ControlId (Control elements with ControlClass/ControlAssembly or ControlSrc, and their
// Property children), in Sequence order; only the first one unless AllowMultipleControls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Web.UI;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Builds its children during OnInit from the current web's Control feature elements whose Id
    /// matches ControlId, ignoring case, sorted by Sequence with a missing or unreadable Sequence
    /// last; only the first is kept unless AllowMultipleControls is set, and Property children set
    /// public properties by name from invariant strings.
    /// </summary>
    public class DelegateControl : Control
    {
        public string ControlId { get; set; }

        public bool AllowMultipleControls { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            SPContext context = SPContext.Current;
            if (context == null)
            {
                return;
            }
            List<XElement> elements = new List<XElement>();
            foreach (KeyValuePair<SPFeature, XElement> element in SPFeatureElements.Find(context.Web, "Control"))
            {
                if (string.Equals((string)element.Value.Attribute("Id"), ControlId, StringComparison.OrdinalIgnoreCase))
                {
                    elements.Add(element.Value);
                }
            }
            elements.Sort((a, b) => Sequence(a).CompareTo(Sequence(b)));
            if (!AllowMultipleControls && elements.Count > 1)
            {
                elements.RemoveRange(1, elements.Count - 1);
            }
            foreach (XElement element in elements)
            {
                string source = (string)element.Attribute("ControlSrc");
                Control control = string.IsNullOrEmpty(source)
                    ? (Control)Activator.CreateInstance(SPTypeResolver.Resolve((string)element.Attribute("ControlClass"), (string)element.Attribute("ControlAssembly")))
                    : Page.LoadControl(source);
                foreach (XElement property in element.Elements())
                {
                    if (property.Name.LocalName == "Property")
                    {
                        PropertyInfo info = control.GetType().GetProperty((string)property.Attribute("Name"), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        info.SetValue(control, TypeDescriptor.GetConverter(info.PropertyType).ConvertFromInvariantString(property.Value), null);
                    }
                }
                Controls.Add(control);
            }
        }

        private static int Sequence(XElement element)
        {
            int sequence;
            return int.TryParse((string)element.Attribute("Sequence"), NumberStyles.Integer, CultureInfo.InvariantCulture, out sequence) ? sequence : int.MaxValue;
        }
    }
}

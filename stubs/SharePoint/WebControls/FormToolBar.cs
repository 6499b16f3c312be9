// Stand-in for SharePoint's toolbar of the item forms (FormToolBar): the controls that active
// features register as custom actions for the form's toolbar (Location DisplayFormToolbar,
// EditFormToolbar or NewFormToolbar, with ControlClass and ControlAssembly), in Sequence order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Builds its children during OnInit, one control per CustomAction of the current web that has
    /// a ControlClass and whose Location matches the mode's toolbar, sorted by Sequence with an
    /// unreadable Sequence last, and renders them inside an ms-formtoolbar div.
    /// </summary>
    public class FormToolBar : FormComponent
    {
        protected override void CreateChildControls()
        {
            SPContext context = SPContext.Current;
            if (context == null)
            {
                return;
            }
            string location = (ControlMode == SPControlMode.New ? "New" : ControlMode == SPControlMode.Edit ? "Edit" : "Display") + "FormToolbar";
            List<XElement> actions = new List<XElement>();
            foreach (KeyValuePair<SPFeature, XElement> element in SPFeatureElements.Find(context.Web, "CustomAction"))
            {
                if (string.Equals((string)element.Value.Attribute("Location"), location, StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrEmpty((string)element.Value.Attribute("ControlClass")))
                {
                    actions.Add(element.Value);
                }
            }
            actions.Sort((a, b) => Sequence(a).CompareTo(Sequence(b)));
            foreach (XElement action in actions)
            {
                Controls.Add((Control)Activator.CreateInstance(SPTypeResolver.Resolve((string)action.Attribute("ControlClass"), (string)action.Attribute("ControlAssembly"))));
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"ms-formtoolbar\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }

        private static int Sequence(XElement element)
        {
            int sequence;
            return int.TryParse((string)element.Attribute("Sequence"), NumberStyles.Integer, CultureInfo.InvariantCulture, out sequence) ? sequence : int.MaxValue;
        }
    }
}

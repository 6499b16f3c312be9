// Stand-in for SharePoint's tool pane: the tool parts a web part's GetToolParts returns (its own,
// and the standard WebPartToolPart for title and layout and CustomPropertyToolPart for the
// part's browsable properties), shown for the web part being edited with OK, Apply and Cancel,
// which call each tool part's ApplyChanges (then keep the part's properties) or CancelChanges.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public abstract class ToolPart : Panel, INamingContainer
    {
        internal WebPart _webPartToEdit;
        internal ToolPane _toolPane;

        public string Title { get; set; }

        /// <summary>The web part the tool pane is editing.</summary>
        public WebPart WebPartToEdit { get { return _webPartToEdit; } }

        public ToolPane ParentToolPane { get { return _toolPane; } }

        /// <summary>Writes the tool part's values to the web part (OK and Apply).</summary>
        public virtual void ApplyChanges()
        {
        }

        /// <summary>Reads the web part's values into the tool part again (after Apply).</summary>
        public virtual void SyncChanges()
        {
        }

        /// <summary>Drops the tool part's pending values (Cancel).</summary>
        public virtual void CancelChanges()
        {
        }
    }

    /// <summary>The standard tool part for a web part's title, size, chrome and visibility.</summary>
    public class WebPartToolPart : ToolPart
    {
        private TextBox _title;
        private TextBox _height;
        private TextBox _width;
        private DropDownList _chrome;
        private CheckBox _hidden;

        public WebPartToolPart()
        {
            Title = "Appearance";
        }

        /// <summary>
        /// Builds only the title, height, width, chrome type and hidden editors, whereas
        /// SharePoint's WebPartToolPart also offers layout and advanced settings such as zone,
        /// direction and whether the part can be minimized or closed.
        /// </summary>
        protected override void CreateChildControls()
        {
            _title = new TextBox { ID = "Title" };
            _height = new TextBox { ID = "Height" };
            _width = new TextBox { ID = "Width" };
            _chrome = new DropDownList { ID = "Chrome" };
            foreach (string name in Enum.GetNames(typeof(PartChromeType)))
            {
                _chrome.Items.Add(name);
            }
            _hidden = new CheckBox { ID = "Hidden", Text = "Hidden" };
            AddRow("Title", _title);
            AddRow("Height", _height);
            AddRow("Width", _width);
            AddRow("Chrome Type", _chrome);
            AddRow(null, _hidden);
            SyncChanges();
        }

        private void AddRow(string label, Control control)
        {
            Controls.Add(new LiteralControl("<div class=\"UserSectionBody\">" + (label == null ? string.Empty : HttpUtility.HtmlEncode(label) + "<br/>")));
            Controls.Add(control);
            Controls.Add(new LiteralControl("</div>"));
        }

        public override void SyncChanges()
        {
            EnsureChildControls();
            WebPart part = WebPartToEdit;
            _title.Text = part.Title;
            _height.Text = part.Height.IsEmpty ? string.Empty : part.Height.ToString();
            _width.Text = part.Width.IsEmpty ? string.Empty : part.Width.ToString();
            _chrome.SelectedValue = part.ChromeType.ToString();
            _hidden.Checked = part.Hidden;
        }

        public override void ApplyChanges()
        {
            EnsureChildControls();
            WebPart part = WebPartToEdit;
            Unit height;
            Unit width;
            try
            {
                height = Unit.Parse(_height.Text.Trim());
                width = Unit.Parse(_width.Text.Trim());
            }
            catch (FormatException)
            {
                throw new WebPartPageUserException("Height and width must be sizes such as 200px or 50%.");
            }
            part.Title = _title.Text;
            part.Height = height;
            part.Width = width;
            part.ChromeType = (PartChromeType)Enum.Parse(typeof(PartChromeType), _chrome.SelectedValue);
            part.Hidden = _hidden.Checked;
        }
    }

    /// <summary>The standard tool part for the web part's own properties marked WebBrowsable and Personalizable.</summary>
    public class CustomPropertyToolPart : ToolPart
    {
        private readonly List<KeyValuePair<PropertyInfo, WebControl>> _editors = new List<KeyValuePair<PropertyInfo, WebControl>>();

        public CustomPropertyToolPart()
        {
            Title = "Miscellaneous";
        }

        internal static IEnumerable<PropertyInfo> BrowsableProperties(Type type)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                WebBrowsableAttribute browsable = (WebBrowsableAttribute)Attribute.GetCustomAttribute(property, typeof(WebBrowsableAttribute));
                if (browsable != null && browsable.Browsable && property.CanWrite && property.CanRead
                    && SPWebPartProperties.IsPersonalizable(property)
                    && TypeDescriptor.GetConverter(property.PropertyType).CanConvertFrom(typeof(string)))
                {
                    yield return property;
                }
            }
        }

        protected override void CreateChildControls()
        {
            foreach (PropertyInfo property in BrowsableProperties(WebPartToEdit.GetType()))
            {
                WebControl editor;
                if (property.PropertyType == typeof(bool))
                {
                    editor = new CheckBox { Text = DisplayName(property) };
                }
                else if (property.PropertyType.IsEnum)
                {
                    DropDownList list = new DropDownList();
                    foreach (string name in Enum.GetNames(property.PropertyType))
                    {
                        list.Items.Add(name);
                    }
                    editor = list;
                }
                else
                {
                    editor = new TextBox();
                }
                editor.ID = property.Name;
                Controls.Add(new LiteralControl("<div class=\"UserSectionBody\">" + (editor is CheckBox ? string.Empty : HttpUtility.HtmlEncode(DisplayName(property)) + "<br/>")));
                Controls.Add(editor);
                Controls.Add(new LiteralControl("</div>"));
                _editors.Add(new KeyValuePair<PropertyInfo, WebControl>(property, editor));
            }
            SyncChanges();
        }

        private static string DisplayName(PropertyInfo property)
        {
            WebDisplayNameAttribute name = (WebDisplayNameAttribute)Attribute.GetCustomAttribute(property, typeof(WebDisplayNameAttribute));
            return name == null || string.IsNullOrEmpty(name.DisplayName) ? property.Name : name.DisplayName;
        }

        public override void SyncChanges()
        {
            EnsureChildControls();
            foreach (KeyValuePair<PropertyInfo, WebControl> editor in _editors)
            {
                object value = editor.Key.GetValue(WebPartToEdit, null);
                if (editor.Value is CheckBox)
                {
                    ((CheckBox)editor.Value).Checked = (bool)value;
                }
                else if (editor.Value is DropDownList)
                {
                    ((DropDownList)editor.Value).SelectedValue = value.ToString();
                }
                else
                {
                    ((TextBox)editor.Value).Text = TypeDescriptor.GetConverter(editor.Key.PropertyType).ConvertToInvariantString(value);
                }
            }
        }

        public override void ApplyChanges()
        {
            EnsureChildControls();
            foreach (KeyValuePair<PropertyInfo, WebControl> editor in _editors)
            {
                object value;
                if (editor.Value is CheckBox)
                {
                    value = ((CheckBox)editor.Value).Checked;
                }
                else if (editor.Value is DropDownList)
                {
                    value = Enum.Parse(editor.Key.PropertyType, ((DropDownList)editor.Value).SelectedValue);
                }
                else
                {
                    try
                    {
                        value = TypeDescriptor.GetConverter(editor.Key.PropertyType).ConvertFromInvariantString(((TextBox)editor.Value).Text);
                    }
                    catch (Exception)
                    {
                        throw new WebPartPageUserException("The value of " + DisplayName(editor.Key) + " is not valid.");
                    }
                }
                editor.Key.SetValue(WebPartToEdit, value, null);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (_editors.Count > 0)
            {
                base.Render(writer);
            }
        }
    }

    /// <summary>The pane showing the tool parts of the web part being edited, with OK, Apply and Cancel.</summary>
    public class ToolPane : WebControl, INamingContainer
    {
        private readonly List<ToolPart> _toolParts = new List<ToolPart>();
        private WebPart _part;
        private Label _message;

        public ToolPane() : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>Opens the pane on a web part: adds the tool parts it returns, then the buttons.</summary>
        internal void Open(WebPart part)
        {
            _part = part;
            ToolPart[] toolParts = part.GetToolParts() ?? new ToolPart[0];
            int index = 0;
            foreach (ToolPart toolPart in toolParts)
            {
                if (toolPart == null)
                {
                    continue;
                }
                toolPart._webPartToEdit = part;
                toolPart._toolPane = this;
                toolPart.ID = "ToolPart" + index++;
                Controls.Add(new LiteralControl("<fieldset class=\"ms-ToolPartSpacing\"><legend>" + HttpUtility.HtmlEncode(toolPart.Title) + "</legend>"));
                Controls.Add(toolPart);
                Controls.Add(new LiteralControl("</fieldset>"));
                _toolParts.Add(toolPart);
            }
            _message = new Label { ID = "Message", CssClass = "ms-error" };
            Controls.Add(_message);
            Controls.Add(new LiteralControl("<div class=\"ms-ToolPaneFooter\">"));
            Controls.Add(Button("OK", (s, e) => { if (Apply()) Close(); }));
            Controls.Add(Button("Cancel", (s, e) => { foreach (ToolPart toolPart in _toolParts) toolPart.CancelChanges(); Close(); }));
            Controls.Add(Button("Apply", (s, e) => { if (Apply()) foreach (ToolPart toolPart in _toolParts) toolPart.SyncChanges(); }));
            Controls.Add(new LiteralControl("</div>"));
        }

        private static Button Button(string text, EventHandler click)
        {
            Button button = new Button { ID = text + "Button", Text = text };
            button.Click += click;
            return button;
        }

        private bool Apply()
        {
            try
            {
                foreach (ToolPart toolPart in _toolParts)
                {
                    toolPart.ApplyChanges();
                }
            }
            catch (WebPartPageUserException e)
            {
                _message.Text = HttpUtility.HtmlEncode(e.Message);
                return false;
            }
            ((SPWebPartManager)_part._manager).SaveWebPart(_part);
            return true;
        }

        private void Close()
        {
            Page.Response.Redirect(Page.Request.Path + "?DisplayMode=Design", false);
            Context.ApplicationInstance.CompleteRequest();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (_part == null)
            {
                return;
            }
            // Without indentation: Mono's text area starts its content on a new line, whose indent
            // would post back as part of the value.
            writer = new HtmlTextWriter(writer.InnerWriter, string.Empty);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-ToolPane");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.WriteEncodedText(_part.Title);
            writer.RenderEndTag();
            RenderChildren(writer);
            writer.RenderEndTag();
        }
    }
}

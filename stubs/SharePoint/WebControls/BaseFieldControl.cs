// Stand-in for SharePoint's field controls framework: a field control edits or shows one field of
// the item of the current form (SPContext.ListItem, or a RenderContext the form gives), in the
// form's mode; UpdateFieldValueInItem writes its value into the item. Templates named by a control
// come from the RenderingTemplate controls of the site's control templates (SPControlTemplates).
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid = 0, Display = 1, Edit = 2, New = 3 }

    public partial class SPControl : Control
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            SPContext current = context == null ? null : SPContext.GetContext(context);
            return current == null ? null : current.Web;
        }

        public static SPSite GetContextSite(HttpContext context)
        {
            SPContext current = context == null ? null : SPContext.GetContext(context);
            return current == null ? null : current.Site;
        }
    }

    /// <summary>A named template of a control template (.ascx) file.</summary>
    [ParseChildren(true)]
    public class RenderingTemplate : Control
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateContainer))]
        public ITemplate Template { get; set; }
    }

    /// <summary>Stand-in only: the RenderingTemplate controls the host reads from the control templates.</summary>
    public static class SPControlTemplates
    {
        private static readonly Dictionary<string, ITemplate> s_templates = new Dictionary<string, ITemplate>(StringComparer.OrdinalIgnoreCase);

        public static void Register(RenderingTemplate template)
        {
            if (template.Template != null && !string.IsNullOrEmpty(template.ID))
            {
                lock (s_templates)
                {
                    s_templates[template.ID] = template.Template;
                }
            }
        }

        public static ITemplate Find(string name)
        {
            ITemplate template = null;
            if (name != null)
            {
                lock (s_templates)
                {
                    s_templates.TryGetValue(name, out template);
                }
            }
            return template;
        }
    }

    public class TemplateContainer : Control, INamingContainer
    {
        internal TemplateContainer(Control owner)
        {
            Owner = owner;
        }

        public Control Owner { get; private set; }

        internal void TakeAutomaticId()
        {
            EnsureID();
        }

        public SPControlMode ControlMode
        {
            get { FormComponent form = Owner as FormComponent; return form == null ? SPControlMode.Invalid : form.ControlMode; }
        }
    }

    public class TemplateBasedControl : SPControl, INamingContainer
    {
        private TemplateContainer _container;

        protected virtual string DefaultTemplateName { get { return null; } }

        public virtual string TemplateName { get; set; }

        public virtual ITemplate ControlTemplate
        {
            get { return SPControlTemplates.Find(TemplateName ?? DefaultTemplateName); }
            set { }
        }

        public TemplateContainer TemplateContainer
        {
            get
            {
                EnsureChildControls();
                if (_container == null)
                {
                    // A control with no template gets its container when it first puts a control in it,
                    // with the next automatic id, so it takes no id of the controls already there.
                    _container = new TemplateContainer(this);
                    Controls.Add(_container);
                    _container.TakeAutomaticId();
                }
                return _container;
            }
        }

        public string CssClass { get; set; }

        /// <summary>
        /// The control's template in its container. A control with no template gets no child here, so
        /// the controls it builds itself take their places (and the view state kept for those places).
        /// </summary>
        protected override void CreateChildControls()
        {
            ITemplate template = ControlTemplate;
            if (template != null)
            {
                Controls.Clear();
                // The container takes the first automatic id (ctl00), so the controls a subclass adds beside it take the next ones.
                _container = new TemplateContainer(this);
                template.InstantiateIn(_container);
                Controls.Add(_container);
                _container.TakeAutomaticId();
            }
        }
    }

    public partial class SPFormContext
    {
        internal SPFormContext(SPControlMode mode)
        {
            FormMode = mode;
        }

        public SPControlMode FormMode { get; set; }
    }

    public class FormComponent : TemplateBasedControl
    {
        private SPControlMode _mode = SPControlMode.Invalid;
        private SPContext _renderContext;
        private SPContext _itemContext;

        public virtual SPControlMode ControlMode
        {
            get
            {
                if (_mode != SPControlMode.Invalid)
                {
                    return _mode;
                }
                SPContext context = RenderContext;
                return context == null ? SPControlMode.Display : context.FormContext.FormMode;
            }
            set { _mode = value; }
        }

        /// <summary>The context of the item the form shows (the request's context by default).</summary>
        public SPContext RenderContext
        {
            get { return _renderContext ?? _itemContext ?? SPContext.Current; }
            set { _renderContext = value; }
        }

        /// <summary>The context of the item the control edits (the render context by default).</summary>
        public SPContext ItemContext
        {
            get { return _itemContext ?? RenderContext; }
            set { _itemContext = value; }
        }

        public SPWeb Web { get { SPContext context = RenderContext; return context == null ? null : context.Web; } }

        public SPList List { get { SPContext context = RenderContext; return context == null ? null : context.List; } }

        public Guid ListId
        {
            get { SPList list = List; return list == null ? Guid.Empty : list.ID; }
            set { }
        }

        public virtual SPListItem ListItem { get { SPContext context = RenderContext; return context == null ? null : context.ListItem; } }

        public int ItemId
        {
            get { SPListItem item = ListItem; return item == null ? 0 : item.ID; }
            set { }
        }

        public SPFieldCollection Fields { get { SPList list = List; return list == null ? null : list.Fields; } }

        public bool InDesign { get { return Context == null; } }
    }

    public class FieldMetadata : FormComponent
    {
        private SPField _field;

        public virtual string FieldName { get; set; }

        public virtual SPField Field
        {
            get
            {
                if (_field == null && List != null && !string.IsNullOrEmpty(FieldName))
                {
                    _field = List.Fields.GetField(FieldName);
                }
                return _field;
            }
        }

        /// <summary>Stand-in only: the field a form binds the control to.</summary>
        internal void SetField(SPField field)
        {
            _field = field;
            FieldName = field.InternalName;
        }
    }

    public abstract partial class BaseFieldControl : FieldMetadata, IValidator
    {
        private object _itemValue;
        private bool _itemValueSet;

        protected BaseFieldControl()
        {
            IsValid = true;
        }

        /// <summary>The control a field gets by default: its type's standard control.</summary>
        internal static BaseFieldControl CreateDefault(SPField field)
        {
            BaseFieldControl control;
            switch (field.Type)
            {
                case SPFieldType.Note: control = field is SPFieldMultiLineText && ((SPFieldMultiLineText)field).RichText ? new RichTextField() : new NoteField(); break;
                case SPFieldType.Number:
                case SPFieldType.Currency:
                case SPFieldType.Integer: control = new NumberField(); break;
                case SPFieldType.DateTime: control = new DateTimeField(); break;
                case SPFieldType.Boolean:
                case SPFieldType.AllDayEvent:
                case SPFieldType.Recurrence: control = new BooleanField(); break;
                case SPFieldType.Choice: control = ((SPFieldChoice)field).EditFormat == SPChoiceFormatType.RadioButtons ? (BaseFieldControl)new RadioButtonChoiceField() : new DropDownChoiceField(); break;
                case SPFieldType.MultiChoice: control = new MultipleChoiceField(); break;
                case SPFieldType.Lookup: control = field is SPFieldLookup && ((SPFieldLookup)field).AllowMultipleValues ? (BaseFieldControl)new MultipleLookupField() : new LookupField(); break;
                case SPFieldType.User: control = new UserField(); break;
                case SPFieldType.URL: control = new UrlField(); break;
                default: control = new TextField(); break;
            }
            control.SetField(field);
            return control;
        }

        public virtual object ItemFieldValue
        {
            get
            {
                if (_itemValueSet)
                {
                    return _itemValue;
                }
                SPListItem item = ListItem;
                SPField field = Field;
                if (item == null || field == null || item.ID == 0 && ControlMode == SPControlMode.New)
                {
                    return field == null || ControlMode != SPControlMode.New ? null : field.DefaultValueTyped;
                }
                return item[field.Id];
            }
            set
            {
                _itemValue = value;
                _itemValueSet = true;
                SPListItem item = ListItem;
                if (item != null && Field != null)
                {
                    item[Field.Id] = value;
                }
            }
        }

        public virtual object ListItemFieldValue
        {
            get { return ItemFieldValue; }
            set { ItemFieldValue = value; }
        }

        public virtual object Value
        {
            get { return ItemFieldValue; }
            set { ItemFieldValue = value; }
        }

        protected bool IsFieldValueCached { get { return _itemValueSet; } set { _itemValueSet = value; } }

        public virtual bool IsValid { get; set; }

        public virtual string ErrorMessage { get; set; }

        /// <summary>SharePoint's base control has no check of its own: its standard controls refuse an empty
        /// required value; another control checks its own, and the field what is written (UpdateFieldValueInItem).</summary>
        public virtual void Validate()
        {
            if (ControlMode == SPControlMode.Display || Field == null)
            {
                IsValid = true;
                return;
            }
            bool standard = this is BaseTextField || this is DateTimeField || this is BaseChoiceField || this is LookupField || this is MultipleLookupField || this is UrlField;
            object value = Value;
            if (standard && Field.Required && (value == null || value.ToString().Length == 0))
            {
                IsValid = false;
                ErrorMessage = "You must specify a value for this required field.";
            }
        }

        /// <summary>Writes a valid value to the item; as in SharePoint, the field refuses (beneath the control) one it cannot take.</summary>
        public virtual void UpdateFieldValueInItem()
        {
            Validate();
            if (IsValid)
            {
                try
                {
                    if (Field != null)
                    {
                        Field.GetValidatedString(Value);
                    }
                    ItemFieldValue = Value;
                }
                catch (SPFieldValidationException error)
                {
                    IsValid = false;
                    ErrorMessage = error.Message;
                }
            }
        }

        /// <summary>True when the page is being posted back (false outside a page).</summary>
        internal bool IsPostBack { get { return Page != null && Page.IsPostBack; } }

        public virtual void Focus()
        {
        }

        protected override void CreateChildControls()
        {
            if (ControlMode == SPControlMode.Display)
            {
                Controls.Clear();
                return;
            }
            base.CreateChildControls();
        }

        /// <summary>A control that edits has its inputs once the page's Init is complete (after its own OnInit, before view state is loaded).</summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            JoinFormContext();
            if (Page != null && ControlMode != SPControlMode.Display)
            {
                Page.InitComplete += delegate { EnsureChildControls(); };
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // As in SharePoint, a field control's child controls exist once it has loaded.
            EnsureChildControls();
            base.OnLoad(e);
            if (Page != null && ControlMode != SPControlMode.Display && !Page.Validators.Contains(this))
            {
                Page.Validators.Add(this);
            }
            // As in SharePoint, a form's first request gives the control the item's value (the stand-in's
            // own controls take it when they build their inputs).
            if (Page != null && !Page.IsPostBack && ControlMode != SPControlMode.Display && Field != null && GetType().Assembly != typeof(BaseFieldControl).Assembly)
            {
                Value = ItemFieldValue;
            }
        }

        protected override void Render(HtmlTextWriter output)
        {
            if (ControlMode == SPControlMode.Display)
            {
                RenderFieldForDisplay(output);
                return;
            }
            RenderFieldForInput(output);
        }

        /// <summary>Writes the input controls, and the validation message when the value is not valid.</summary>
        protected virtual void RenderFieldForInput(HtmlTextWriter output)
        {
            base.Render(output);
            RenderValidationMessage(output);
        }

        protected virtual void RenderFieldForDisplay(HtmlTextWriter output)
        {
            SPField field = Field;
            output.Write(field == null ? string.Empty : SPRenderPattern.Display(field, ListItem) ?? field.GetFieldValueAsHtml(ItemFieldValue));
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>A form's field: hosts the field's own rendering control (its FieldRenderingControl).</summary>
    public class FormField : BaseFieldControl
    {
        private BaseFieldControl _control;

        /// <summary>The field's control, in this form field's mode.</summary>
        public BaseFieldControl FieldControl
        {
            get
            {
                if (_control == null && Field != null)
                {
                    _control = Field.FieldRenderingControl;
                    _control.ID = "ctl_" + Field.InternalName.Replace(" ", "_");
                    _control.ControlMode = ControlMode;
                    _control.SetField(Field);
                    _control.RenderContext = RenderContext;
                }
                return _control;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (FieldControl != null)
            {
                TemplateContainer.Controls.Add(FieldControl);
            }
        }

        public override object Value
        {
            get { return FieldControl == null ? null : FieldControl.Value; }
            set { if (FieldControl != null) FieldControl.Value = value; }
        }

        public override void Validate()
        {
            if (FieldControl != null)
            {
                FieldControl.Validate();
                IsValid = FieldControl.IsValid;
                ErrorMessage = FieldControl.ErrorMessage;
            }
        }

        public override void UpdateFieldValueInItem()
        {
            if (FieldControl != null)
            {
                FieldControl.UpdateFieldValueInItem();
                IsValid = FieldControl.IsValid;
                ErrorMessage = FieldControl.ErrorMessage;
            }
        }

        protected override void Render(HtmlTextWriter output)
        {
            EnsureChildControls();
            if (FieldControl != null)
            {
                FieldControl.RenderControl(output);
            }
        }
    }

    /// <summary>A data source over a list's items.</summary>
    public class SPDataSource : System.Web.UI.WebControls.ObjectDataSource
    {
        public SPList List { get; set; }
    }
}

/*
 * Adds a collapsed input form section whose only control is a FieldConverter, with all layers
 * sharing one ConvertFieldHelper for texts and the list. In OnInit the inputformsection template
 * is loaded and given an InputSectionTemplate. That template loads an inputformcontrol, whose own
 * template creates the converter. Nothing is built unless the control is visible, and each step
 * runs inside TryCatch.Run.
 */
namespace CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.UI;

public class ConvertFieldFormSection : WebControl
{
    private ConvertFieldHelper _helper;

    public ConvertFieldFormSection(ConvertFieldHelper helper)
    {
        _helper = helper;
    }

    /// <summary>
    /// Reports hidden whenever the helper has no list, whatever was assigned; _helper must not be
    /// null here.
    /// </summary>
    public override bool Visible
    {
        get
        {
            return base.Visible && null != _helper.List;
        }
        set
        {
            base.Visible = value;
        }
    }

    protected override void OnInit(System.EventArgs e)
    {
        base.OnInit(e);
        TryCatch.Run(delegate
        {
            if (Visible)
            {
                InputFormSection ifs = this.Page.LoadControl("~/_controltemplates/inputformsection.ascx") as InputFormSection;
                ifs.Title = this._helper.Convert_FormSectionTitle;
                ifs.Description = this._helper.Convert_FormSectionDescription;
                ifs.Template_InputFormControls = new InputSectionTemplate(this.Page, _helper);
                ifs.Collapsible = true;
                // Starts collapsed, so the conversion control stays out of sight until the user
                // expands the section.
                ifs.Collapsed = true;
                this.Controls.Add(ifs);
            }
        });
    }

    /// <summary>
    /// Writes only the child controls, with no wrapping tag of its own.
    /// </summary>
    protected override void Render(HtmlTextWriter writer)
    {
        this.RenderChildren(writer);
    }


    private class InputSectionTemplate : ITemplate
    {
        private System.Web.UI.Page _page;
        private ConvertFieldHelper _helper;

        public InputSectionTemplate(System.Web.UI.Page page, ConvertFieldHelper helper)
        {
            _page = page;
            _helper = helper;
        }

        public void InstantiateIn(Control container)
        {
            TryCatch.Run(delegate
            {
                InputFormControl ifc = this._page.LoadControl("~/_controltemplates/inputformcontrol.ascx") as InputFormControl;
                ifc.LabelText = _helper.Convert_FormControlTitle;
                ifc.Template_Control = new ConvertInputControlTemplate(_helper);
                container.Controls.Add(ifc);
            });
        }
    }

    private class ConvertInputControlTemplate : ITemplate
    {
        private ConvertFieldHelper _helper;

        public ConvertInputControlTemplate(ConvertFieldHelper helper)
        {
            _helper = helper;
        }

        public void InstantiateIn(Control container)
        {
            TryCatch.Run(delegate
            {
                FieldConverter converter = new FieldConverter(_helper);
                // A fixed ID gives the converter, and the table ID derived from it, the same names
                // on every request, so the posted button click maps back to it.
                converter.ID = "FiledConverter";
                container.Controls.Add(converter);
            });
        }
    }
}

/*
 * Backs a user control where an editor picks how a KPI is shown and which icon set it uses, and
 * enters goal and value captions. The public properties read and write the drop-downs and text
 * boxes directly, and each first calls EnsureChildControls so the child controls exist before use.
 * CreateChildControls fills the labels, the drop-down items and the image alt texts on the first
 * request only. OnPreRender then points the three sample images at the icon set that is currently
 * selected.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CysaRix.SiteColumns
{
    public class KPIDisplayValue : System.Web.UI.UserControl
    {
        protected Literal LiteralShowValue;
        protected Literal LiteraStatusIcons;
        protected DropDownList DropDownShowValue;
        protected Literal LiteralGoalText;
        protected Literal LiteralValueText;
        protected TextBox txtGoalText;
        protected TextBox txtValueText;
        public DropDownList DropDownStatusIcon;
        public Image ImageOK;
        public Image ImageWarning;
        public Image ImageProblem;

        /// <summary>
        /// Display-mode captions in enum order: ShowValue casts the selected index straight to
        /// KPIShowValue, so a selected index of 2 becomes (KPIShowValue)2 and this order must match
        /// that enum's values.
        /// </summary>
        private String[] KPI_KPIShowValue = new string[] {
                Resources.RunTime.CysaRix_KPI.KPIShowValue_IconOnly,
                Resources.RunTime.CysaRix_KPI.KPIShowValue_GoalValue,
                Resources.RunTime.CysaRix_KPI.KPIShowValue_ColumnValue,
                Resources.RunTime.CysaRix_KPI.KPIShowValue_GoalColumnValues,
            };

        /// <summary>
        /// Icon-set captions, read by position in the same way: StatusIcon casts the selected index
        /// to KPIStatusIcon, so inserting or reordering an entry shifts every later icon set.
        /// </summary>
        private String[] KPI_KPIStatusIconValue = new string[] {
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_Flags,
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_TrafficLights,
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_Dots,
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_DotsAndMarks,
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_Shapes,
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_Marks,
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_Balls,
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_Clouds,
                Resources.RunTime.CysaRix_KPI.KPIStatusIcon_Suns,
           };

        /// <summary>
        /// Stores the drop-down's position rather than its caption text, so the value does not
        /// depend on the localized captions.
        /// </summary>
        public KPIShowValue ShowValue
        {
            get
            {
                EnsureChildControls();
                return (KPIShowValue)DropDownShowValue.SelectedIndex;
            }
            set
            {
                EnsureChildControls();
                DropDownShowValue.SelectedIndex = (int)value;
            }
        }

        public KPIStatusIcon StatusIcon
        {
            get
            {
                EnsureChildControls();
                return (KPIStatusIcon)DropDownStatusIcon.SelectedIndex;
            }
            set
            {
                EnsureChildControls();
                DropDownStatusIcon.SelectedIndex = (int)value;
            }
        }

        public string GoalText
        {
            get
            {
                EnsureChildControls();
                return txtGoalText.Text;
            }
            set
            {
                EnsureChildControls();
                txtGoalText.Text = value;
            }
        }

        public string ValueText
        {
            get
            {
                EnsureChildControls();
                return txtValueText.Text;
            }
            set
            {
                EnsureChildControls();
                txtValueText.Text = value;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Runs only on the first request; on postback these texts, items and alt texts are not
            // set again here.
            if (!Page.IsPostBack)
            {
                LiteralShowValue.Text = Resources.RunTime.CysaRix_KPI.ShowValue;
                LiteraStatusIcons.Text = Resources.RunTime.CysaRix_KPI.StatusIcons;
                LiteralGoalText.Text = Resources.RunTime.CysaRix_KPI.GoalText;
                LiteralValueText.Text = Resources.RunTime.CysaRix_KPI.ValueText;

                // Passes the caption arrays with 0 as the last argument, and the index-to-enum
                // mapping in ShowValue and StatusIcon relies on the items being in array order.
                KPIFieldEditor.AddItemToDropDown(DropDownShowValue, KPI_KPIShowValue, 0);
                KPIFieldEditor.AddItemToDropDown(DropDownStatusIcon, KPI_KPIStatusIconValue, 0);

                ImageOK.AlternateText = Resources.RunTime.CysaRix_KPI.StatusIconAlternativeText_OK;
                ImageWarning.AlternateText = Resources.RunTime.CysaRix_KPI.StatusIconAlternativeText_Warning;
                ImageProblem.AlternateText = Resources.RunTime.CysaRix_KPI.StatusIconAlternativeText_Problem;
            }
        }

        /// <summary>
        /// Runs after postback data has updated the drop-down, so the sample images follow the icon
        /// set the user has just picked.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            UpdateImage();
        }

        /// <summary>
        /// Sets the raw src attribute of each sample image to the URL that KPIRenderer builds for
        /// that state (OK, Warning, Problem) in the selected icon set.
        /// </summary>
        private void UpdateImage()
        {
            ImageOK.Attributes["src"] = KPIRenderer.GetKPIImageUrl(KPIRenderer.KPIValueType.OK, StatusIcon);
            ImageWarning.Attributes["src"] = KPIRenderer.GetKPIImageUrl(KPIRenderer.KPIValueType.Warning, StatusIcon);
            ImageProblem.Attributes["src"] = KPIRenderer.GetKPIImageUrl(KPIRenderer.KPIValueType.Problem, StatusIcon);
        }
    }
}

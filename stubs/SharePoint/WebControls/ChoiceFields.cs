// Stand-in for SharePoint's choice field controls' fill-in support and its check-box control: a
// choice control offers the field's choices and, when the field allows fill-in values, an option
// "Specify your own value:" with a text box; CheckBoxChoiceField is one check box per choice (its
// direct children, in the order of the choices, the fill-in check box last). The validation
// message of a field control is written after its inputs.
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public abstract partial class BaseFieldControl
    {
        /// <summary>Writes the validation message when the value is not valid.</summary>
        protected virtual void RenderValidationMessage(HtmlTextWriter output)
        {
            if (!IsValid && !string.IsNullOrEmpty(ErrorMessage))
            {
                output.Write("<br/><span class=\"ms-formvalidation\" role=\"alert\">" + HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
            }
        }
    }

    public partial class BaseChoiceField
    {
        private TextBox _fillInTextBox;

        /// <summary>The number of the field's choices.</summary>
        protected int NumberOfChoices
        {
            get
            {
                SPFieldMultiChoice field = Field as SPFieldMultiChoice;
                return field == null ? 0 : field.Choices.Count;
            }
        }

        /// <summary>The text of the fill-in option.</summary>
        protected string FillInOptionText
        {
            get { return "Specify your own value:"; }
        }

        /// <summary>The text box of a fill-in value (one for the control's life, so that it keeps its posted text).</summary>
        protected TextBox FillInTextBoxControl
        {
            get
            {
                if (_fillInTextBox == null)
                {
                    _fillInTextBox = new TextBox { ID = "FillInText", CssClass = "ms-long" };
                    _fillInTextBox.Attributes["title"] = FillInOptionText;
                }
                return _fillInTextBox;
            }
        }
    }

    public class CheckBoxChoiceField : BaseChoiceField
    {
        private readonly List<CheckBox> _boxes = new List<CheckBox>();
        private CheckBox _fillIn;

        protected override void CreateChildControls()
        {
            Controls.Clear();
            _boxes.Clear();
            _fillIn = null;
            SPFieldMultiChoice field = Field as SPFieldMultiChoice;
            if (ControlMode == SPControlMode.Display || field == null)
            {
                return;
            }
            for (int i = 0; i < field.Choices.Count; i++)
            {
                CheckBox box = new CheckBox { ID = "MultiChoiceOption_" + i, Text = HttpUtility.HtmlEncode(field.Choices[i]), CssClass = "ms-RadioText" };
                Controls.Add(box);
                _boxes.Add(box);
            }
            if (field.FillInChoice)
            {
                _fillIn = new CheckBox { ID = "FillInButton", Text = HttpUtility.HtmlEncode(FillInOptionText), CssClass = "ms-RadioText" };
                Controls.Add(_fillIn);
                Controls.Add(FillInTextBoxControl);
            }
            if (!IsPostBack)
            {
                SetValue(ItemFieldValue);
            }
        }

        /// <summary>Checks the choices of a value (";#a;#b;#"); values that are no choice go to the fill-in box.</summary>
        private void SetValue(object value)
        {
            SPFieldMultiChoice field = (SPFieldMultiChoice)Field;
            SPFieldMultiChoiceValue values = new SPFieldMultiChoiceValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            List<string> others = new List<string>();
            foreach (CheckBox box in _boxes)
            {
                box.Checked = false;
            }
            for (int i = 0; i < values.Count; i++)
            {
                int index = field.Choices.IndexOf(values[i]);
                if (index >= 0)
                {
                    _boxes[index].Checked = true;
                }
                else
                {
                    others.Add(values[i]);
                }
            }
            if (_fillIn != null)
            {
                _fillIn.Checked = others.Count > 0;
                FillInTextBoxControl.Text = string.Join("; ", others.ToArray());
            }
        }

        protected override void RenderFieldForInput(HtmlTextWriter output)
        {
            output.Write("<table cellpadding=\"0\" cellspacing=\"1\">");
            foreach (Control control in Controls)
            {
                output.Write("<tr><td>");
                if (control == FillInTextBoxControl)
                {
                    output.Write("&nbsp;&nbsp;&nbsp;");
                }
                control.RenderControl(output);
                output.Write("</td></tr>");
            }
            output.Write("</table>");
            RenderValidationMessage(output);
        }

        /// <summary>The checked choices, and the fill-in value when its box is checked (null for none).</summary>
        public override object Value
        {
            get
            {
                EnsureChildControls();
                SPFieldMultiChoice field = Field as SPFieldMultiChoice;
                if (field == null || ControlMode == SPControlMode.Display)
                {
                    return ItemFieldValue;
                }
                SPFieldMultiChoiceValue value = new SPFieldMultiChoiceValue();
                for (int i = 0; i < _boxes.Count; i++)
                {
                    if (_boxes[i].Checked)
                    {
                        value.Add(field.Choices[i]);
                    }
                }
                if (_fillIn != null && _fillIn.Checked && FillInTextBoxControl.Text.Trim().Length > 0)
                {
                    value.Add(FillInTextBoxControl.Text.Trim());
                }
                return value.Count == 0 ? null : value.ToString();
            }
            set
            {
                EnsureChildControls();
                if (Field is SPFieldMultiChoice && ControlMode != SPControlMode.Display)
                {
                    SetValue(value);
                }
            }
        }
    }
}

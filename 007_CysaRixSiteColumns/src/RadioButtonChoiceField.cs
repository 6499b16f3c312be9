/*
 * Shows a choice field as a vertical column of radio buttons, one for each choice, with an
 * optional "none" button first and an optional fill-in button plus text box last.
 * CreateChildControls builds the buttons into m_radioButtonCollection and then applies the item's
 * stored value through SetFieldControlValue; the Value setter uses the same method. The Value
 * getter reads the checked button back as text. m_value and m_hasValueSet skip a repeated apply of
 * the same object.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.HtmlControls;

namespace CysaRix.SiteColumns
{
	[
		AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal),
		SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true),
		AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal),
		SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)
	]
	public class RadioButtonChoiceField : BaseChoiceField
	{
		[
			SharePointPermission(SecurityAction.Demand, ObjectModel = true)
		]
		protected override void CreateChildControls()
		{
			SPFieldChoice ChoiceField;
			// When the field value is cached, the base class builds the controls and no buttons
			// are created here.
			if (!IsFieldValueCached)
			{
				ChoiceField = Field as SPFieldChoice;
				if (ChoiceField == null)
					return;

				if (ControlMode == SPControlMode.Display)
				{
					base.CreateChildControls();
					return;
				}

				Controls.Clear();

				// Create a new empty  item for the control
				if (ShowEmptyItem && m_rbEmptyItem == null)
				{
					// The empty button is created only while m_rbEmptyItem is null, and it is
					// added ahead of the choice buttons.
					m_rbEmptyItem = new RadioButton();
					// Each button has an ID, which is its posted value: under Mono a button without
					// one reads back its unique id instead of the rendered value and stays unchecked.
					m_rbEmptyItem.ID = "EmptyItem";
					string tooltip = SPResource.GetString("LookupFieldNoneOption", new object[] { });
					m_rbEmptyItem.Text = tooltip;
					m_rbEmptyItem.ToolTip = tooltip;
					m_rbEmptyItem.CssClass = "ms-RadioText";
					m_rbEmptyItem.GroupName = "RadioButtons";
					this.Controls.Add(m_rbEmptyItem);
				}

				// The array has one slot more than the number of choices; the last slot holds the
				// fill-in button and stays null when fill-in is off.
				m_radioButtonCollection = new RadioButton[NumberOfChoices + 1];

				for (int i = 0; i < NumberOfChoices; i++)
				{
					string tooltip = ChoiceField.Choices[i];
					RadioButton rb = new RadioButton();
					rb.ID = "Choice" + i;
					// Text is HTML-encoded here and decoded in the Value getter, so "A&B" is
					// stored as "A&amp;B" and read back as "A&B".
					rb.Text = SPHttpUtility.HtmlEncode(tooltip);
					rb.ToolTip = tooltip;
					rb.CssClass = "ms-RadioText";
					rb.GroupName = "RadioButtons";
					Controls.Add(rb);
					m_radioButtonCollection[i] = rb;
				}
			}
			else
			{
				base.CreateChildControls();
				return;
			}

			// ChoiceField is assigned only in the non-cached branch, the only path that reaches
			// this point.
			if (ChoiceField.FillInChoice)
			{
				string tooltip = FillInOptionText;
				RadioButton rb = new RadioButton();
				rb.ID = "FillInButton";
				rb.Text = SPHttpUtility.HtmlEncode(tooltip);
				rb.ToolTip = tooltip;
				rb.CssClass = "ms-RadioText";
				rb.GroupName = "RadioButtons";
				Controls.Add(rb);
				m_radioButtonCollection[NumberOfChoices] = rb;

				Controls.Add(FillInTextBoxControl);
			}

			// The stored item value is applied after every button exists, so a matching button or
			// the fill-in text can be set.
			SetFieldControlValue(ItemFieldValue);
		}

		// Focuses the Web server control.
		[
			SharePointPermission(SecurityAction.Demand, ObjectModel = true)
		]
		public override void Focus()
		{
			if (InDesign)
				return;

			EnsureChildControls();
			if (this.m_radioButtonCollection[0] != null)
				this.m_radioButtonCollection[0].Focus();
		}

		protected override void RenderFieldForInput(HtmlTextWriter output)
		{
			SPFieldChoice ChoiceField = Field as SPFieldChoice;
			if (ChoiceField == null)
				return;

			output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "1");
			output.RenderBeginTag(HtmlTextWriterTag.Table);

			if (ShowEmptyItem)
			{
				output.RenderBeginTag(HtmlTextWriterTag.Tr);
				output.RenderBeginTag(HtmlTextWriterTag.Td);
				EmptyItem.RenderControl(output);
				output.RenderEndTag();
				output.RenderEndTag();
			}

			for (int i = 0; i < NumberOfChoices; i++)
			{
				output.RenderBeginTag(HtmlTextWriterTag.Tr);
				output.RenderBeginTag(HtmlTextWriterTag.Td);
				m_radioButtonCollection[i].RenderControl(output);
				output.RenderEndTag();
				output.RenderEndTag();
			}

			if (ChoiceField.FillInChoice)
			{
				output.RenderBeginTag(HtmlTextWriterTag.Tr);
				output.RenderBeginTag(HtmlTextWriterTag.Td);
				// The OnClick goes on the next tag the fill-in button renders and moves focus to
				// the text box.
				output.AddAttribute("OnClick", "SetFocusOnControl('" + SPHttpUtility.EcmaScriptStringLiteralEncode(FillInTextBoxControl.ClientID) + "')", false);
				m_radioButtonCollection[NumberOfChoices].RenderControl(output);
				output.RenderEndTag();
				output.RenderEndTag();

				output.RenderBeginTag(HtmlTextWriterTag.Tr);
				output.RenderBeginTag(HtmlTextWriterTag.Td);
				output.Write("&nbsp;&nbsp;&nbsp;");

				// Clicking, typing in or pasting into the text box checks the fill-in button.
				string onSetChoice = "SetChoiceOption('" + SPHttpUtility.EcmaScriptStringLiteralEncode(m_radioButtonCollection[NumberOfChoices].ClientID) + "')";
				output.AddAttribute("OnClick", onSetChoice, false);
				output.AddAttribute("onkeypress", onSetChoice, false);
				output.AddAttribute("onpaste", onSetChoice, false);
				FillInTextBoxControl.RenderControl(output);
				output.RenderEndTag();
				output.RenderEndTag();
			}

			output.RenderEndTag();
			RenderValidationMessage(output);
		}

		private void SetFieldControlValue(Object value)
		{
			// The check compares references, so only the same object passed again is skipped.
			if (m_value == value && m_hasValueSet)
				return;

			m_value = value;
			m_hasValueSet = true;

			bool set = true;

			SPFieldChoice ChoiceField = Field as SPFieldChoice;
			if (ChoiceField == null)
				return;

			string itemValue = value == null ? string.Empty : value.ToString();
			// A null or empty value checks the "none" button only when ShowEmptyItem is set;
			// otherwise it falls through to the choice search.
			if (ShowEmptyItem && string.IsNullOrEmpty(itemValue))
			{
				EmptyItem.Checked = true;
				return;
			}

			// The loop does not stop at a match; any match clears the set flag.
			for (int i = 0; i < NumberOfChoices; i++)
			{
				var option = ChoiceField.Choices[i];
				if (option == itemValue)
				{
					m_radioButtonCollection[i].Checked = true;
					set = false;
				}
			}

			// Example: with choices Red and Blue and fill-in on, the value "Green" checks the
			// fill-in button and fills the text box; with fill-in off, no button is checked.
			if (ChoiceField.FillInChoice && set)
			{
				m_radioButtonCollection[NumberOfChoices].Checked = true;
				FillInTextBoxControl.Text = itemValue;
			}
		}

		private bool m_hasValueSet;
		private RadioButton[] m_radioButtonCollection;
		/// <summary>
		/// Last value passed to SetFieldControlValue, used with m_hasValueSet to skip repeats.
		/// </summary>
		private object m_value;
		private bool m_ShowEmptyItem = false;

		private RadioButton m_rbEmptyItem;

		public bool ShowEmptyItem 
		{
			get
			{
				return m_ShowEmptyItem;
			}
			set
			{
				m_ShowEmptyItem = value;
			}
		}

		protected RadioButton EmptyItem
		{
			get
			{
				return m_rbEmptyItem;
			}
		}

		public override object Value
		{
			get
			{
				EnsureChildControls();

				// The checks run in this order: the "none" button gives null, then the first
				// checked choice gives its decoded text, then the fill-in button gives the trimmed
				// text box, and otherwise the result is null.
				if (ShowEmptyItem && EmptyItem.Checked == true)
				{
						return null;
				}
					
				for (int i = 0; i < NumberOfChoices; i++)
				{
					if (m_radioButtonCollection[i].Checked)
					{
						return SPHttpUtility.HtmlDecode(m_radioButtonCollection[i].Text);
					}
				}
				SPFieldChoice ChoiceField = Field as SPFieldChoice;
				if (ChoiceField != null && ChoiceField.FillInChoice && m_radioButtonCollection[NumberOfChoices].Checked)
				{
					return FillInTextBoxControl.Text.Trim();
				}

				return null;
			}
			set
			{
				EnsureChildControls();
				// Children are built before the value is applied, because SetFieldControlValue
				// checks buttons in the collection.
				SetFieldControlValue(value);
			}
		}
	}
}

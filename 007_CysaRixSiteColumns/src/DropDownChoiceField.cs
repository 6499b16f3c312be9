/*
 * Shows a choice field as a drop-down list when items are created or edited, with a radio-button
 * pair and a text box added when the field allows fill-in values. CreateChildControls builds the
 * list from the lazily built DataSource table and adds the fill-in controls. RenderFieldForInput
 * lays these controls out in a table and wires them to client script. Value reads or writes the
 * selection and decides between the list and the fill-in text. In display mode, or when the field
 * value is cached, the base class builds the controls, so m_dropList stays null.
 */
using CysaRix;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SiteColumns
{
	[
		AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal),
		SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true),
		AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal),
		SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)
	]
	public class DropDownChoiceField : BaseChoiceField
	{
		[
			SharePointPermission(SecurityAction.Demand, ObjectModel = true)
		]
		protected override void CreateChildControls()
		{
			if (!IsFieldValueCached)
			{
				// A non-choice field leaves the control with no children; RenderFieldForInput and
				// Value make the same cast and also do nothing.
				SPFieldChoice ChoiceField = Field as SPFieldChoice;
				if (ChoiceField == null)
					return;

				if (ControlMode == SPControlMode.Display)
				{
					base.CreateChildControls();
					return;
				}

				// Clearing first stops a second build from adding the controls twice.
				Controls.Clear();

				m_dropList = new DropDownList();
				m_dropList.ID = "DropDownChoice";
				m_dropList.CssClass = "ms-RadioText";
				m_dropList.ToolTip = SPHttpUtility.NoEncode(ChoiceField.Title);
				if (ChoiceField.FillInChoice)
				{
					m_dropList.ToolTip += ": " + SPHttpUtility.NoEncode(SPResource.GetString("DropDownChoiceDropDownToolTip"));
				}
			}
			else
			{
				base.CreateChildControls();
				return;
			}

			// The value column and the text column both hold the choice string, so SelectedValue
			// is the text that gets stored.
			m_dropList.DataSource = DataSource;
			m_dropList.DataValueField = "ValueField";
			m_dropList.DataTextField = "TextField";
			m_dropList.DataBind();

			Controls.Add(m_dropList);

			// The earlier check has already returned for a non-choice field, so this direct cast
			// succeeds here.
			SPFieldChoice field = (SPFieldChoice)Field;
			if (field.FillInChoice)
			{
				m_radioButton1 = new RadioButton();
				m_radioButton1.ID = "DropDownButton";
				// Both buttons share the FillInButton group, so checking one unchecks the other;
				// that is how Value tells list from fill-in.
				m_radioButton1.GroupName = "FillInButton";
				m_radioButton1.ToolTip = SPHttpUtility.NoEncode(Field.Title + ": " + SPResource.GetString("DropDownChoiceButtonToolTip"));
				this.Controls.Add(m_radioButton1);

				m_radioButtonLabel1 = new HtmlGenericControl("label");
				m_radioButtonLabel1.Attributes["class"] = "ms-hidden";
				// The label is bound to the first button through its client id, so the button has
				// text without a visible caption.
				m_radioButtonLabel1.Attributes["for"] = m_radioButton1.ClientID;
				m_radioButtonLabel1.InnerHtml = SPHttpUtility.HtmlEncode(Field.Title + ": " + SPResource.GetString("DropDownChoiceButtonToolTip"));
				this.Controls.Add(m_radioButtonLabel1);

				m_radioButton2 = new RadioButton();
				m_radioButton2.ID = "FillInButton";
				m_radioButton2.Text = SPHttpUtility.HtmlEncode(FillInOptionText);
				m_radioButton2.ToolTip = SPHttpUtility.NoEncode(Field.Title + ": " + FillInOptionText);
				m_radioButton2.CssClass = "ms-RadioText";
				m_radioButton2.GroupName = "FillInButton";
				this.Controls.Add(m_radioButton2);

				this.Controls.Add(this.FillInTextBoxControl);
			}

			// On first load the first row (the blank row when one was added) and the list button
			// are selected; on postback the posted state is left as it is.
			if (Page == null || !Page.IsPostBack)
			{
				m_dropList.SelectedIndex = 0;
				if (field.FillInChoice)
				{
					m_radioButton1.Checked = true;
				}
			}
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
			if (m_dropList != null)
				m_dropList.Focus();
		}

		protected override void RenderFieldForInput(HtmlTextWriter output)
		{
			SPFieldChoice field = Field as SPFieldChoice;
			if (field == null)
				return;

			if (!field.FillInChoice)
			{
				m_dropList.RenderControl(output);
				output.Write("<br>");
			}
			else
			{
				output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
				output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "1");
				output.RenderBeginTag(HtmlTextWriterTag.Table);

				// ------------------- First Row -------------------------//
				output.RenderBeginTag(HtmlTextWriterTag.Tr);
				output.RenderBeginTag(HtmlTextWriterTag.Td);

				m_radioButton1.RenderControl(output);
				m_radioButtonLabel1.RenderControl(output);

				// AddAttribute applies to the next tag rendered, so this OnClick lands on the list
				// and checks the first button when the list is clicked.
				output.AddAttribute("OnClick", "SetChoiceOption('" + SPHttpUtility.EcmaScriptStringLiteralEncode(m_radioButton1.ClientID) + "')", false);
				m_dropList.RenderControl(output);

				output.RenderEndTag();
				output.RenderEndTag();

				// ------------------- Second Row -------------------------//
				output.RenderBeginTag(HtmlTextWriterTag.Tr);
				output.RenderBeginTag(HtmlTextWriterTag.Td);

				// The OnClick goes on the next tag the fill-in button renders and moves focus to
				// the text box.
				output.AddAttribute("OnClick", "SetFocusOnControl('" + SPHttpUtility.EcmaScriptStringLiteralEncode(FillInTextBoxControl.ClientID) + "')", false);
				m_radioButton2.RenderControl(output);

				output.RenderEndTag();
				output.RenderEndTag();

				// ------------------- Third Row -------------------------//
				output.RenderBeginTag(HtmlTextWriterTag.Tr);
				output.RenderBeginTag(HtmlTextWriterTag.Td);

				output.Write("&nbsp;&nbsp;&nbsp;");

				// Clicking or focusing the text box checks the fill-in button, so typing a value
				// also switches the choice.
				string onSetChoice = "SetChoiceOption('" + SPHttpUtility.EcmaScriptStringLiteralEncode(m_radioButton2.ClientID) + "')";
				output.AddAttribute("OnClick", onSetChoice, false);
				output.AddAttribute("OnFocus", onSetChoice, false);

				FillInTextBoxControl.RenderControl(output);
				output.RenderEndTag();
				output.RenderEndTag();

				output.RenderEndTag();
			}
			RenderValidationMessage(output);
		}

		private ICollection DataSource
		{
			get
			{
				if (m_dataSource == null)
				{
					DataTable dt = new DataTable();
					dt.Locale = CultureInfo.InvariantCulture;
					dt.Columns.Add(new DataColumn("ValueField", typeof(string)));
					dt.Columns.Add(new DataColumn("TextField", typeof(string)));
					// Example: with choices A and B, ShowEmptyItem false and item value "A", the
					// rows are A, B; with item value null or empty, the rows are "", A, B.
					if (ShowEmptyItem == true || string.IsNullOrEmpty((string)ItemFieldValue))
					{
						DataRow blankRow = dt.NewRow();
						blankRow[0] = string.Empty;
						blankRow[1] = string.Empty;
						dt.Rows.Add(blankRow);
					}
					for (int i = 0; i < NumberOfChoices; i++)
					{
						DataRow dr = dt.NewRow();
						dr[0] = ((SPFieldChoice)Field).Choices[i];
						dr[1] = dr[0];
						dt.Rows.Add(dr);
					}
					// The view is cached in m_dataSource, so the table is built once per control
					// instance.
					m_dataSource = new DataView(dt);
				}
				return m_dataSource;
			}
		}

		/// <summary>
		/// Calls EnsureChildControls so that callers get the list after it is built.
		/// </summary>
		internal DropDownList DropDownList
		{
			get
			{
				EnsureChildControls();
				return m_dropList;
			}
		}

		private DataView m_dataSource;
		private DropDownList m_dropList;
		private RadioButton m_radioButton1;
		private RadioButton m_radioButton2;
		private HtmlGenericControl m_radioButtonLabel1;
		private bool m_ShowEmptyItem;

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

		public override object Value
		{
			get
			{
				SPFieldChoice ChoiceField = Field as SPFieldChoice;
				if (ChoiceField != null)
				{
					EnsureChildControls();
					// With fill-in on and the list button unchecked, the result is the trimmed
					// text box ("  Red " gives "Red"), or null when neither button is checked.
					if (ChoiceField.FillInChoice && !m_radioButton1.Checked)
					{
						if (!m_radioButton2.Checked)
							return null;

						return FillInTextBoxControl.Text.Trim();
					}

					// The blank row gives an empty string here, not null.
					return m_dropList.SelectedValue;
				}

				return null;
			}
			set
			{
				SPFieldChoice ChoiceField = Field as SPFieldChoice;
				if (ChoiceField != null)
				{
					EnsureChildControls();
					if (m_dropList != null)
					{
						// Null resets to the first row and the list button.
						if (value == null)
						{
							m_dropList.SelectedIndex = 0;
							if (ChoiceField.FillInChoice)
							{
								m_radioButton1.Checked = true;
							}
						}
						else
						{
							string sValue = value.ToString();
							// The loop has only the if as its body; a matching choice selects that
							// row and returns.
							for (int i = 0; i < NumberOfChoices; i++)
							if (sValue == ChoiceField.Choices[i])
							{
								m_dropList.SelectedValue = value.ToString();
								if (ChoiceField.FillInChoice)
								{
									m_radioButton1.Checked = true;
								}
								return;
							}

							// Example: with choices A and B and fill-in on, the value "C" goes
							// into the text box and the fill-in button is checked; with fill-in
							// off, the first row is selected.
							if (!ChoiceField.FillInChoice)
							{
								m_dropList.SelectedIndex = 0;
							}
							else
							{
								FillInTextBoxControl.Text = sValue;
								m_radioButton2.Checked = true;
							}
						}
					}
				}
			}
		}
	}
}

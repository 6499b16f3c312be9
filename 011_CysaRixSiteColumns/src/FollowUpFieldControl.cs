/*
 * Edits and displays a follow-up column value. The inherited date picker is extended with a period
 * drop-down, a flag image and, when the column enables it, a completed check box. The Value getter
 * turns the current selections into a FollowUpValue. The setter maps a stored value back onto the
 * controls and turns periods that have gone stale into Custom. OnPreRender wires the drop-down and
 * check box to client script that refreshes the flag. The static helpers build display text, HTML
 * and image URLs from a value; FilterFollowUpPage also uses them to compute filter text.
 */
using System;

using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;
using Microsoft.SharePoint.WebControls;

using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources;

namespace CysaRix.SiteColumns
{ 
    [CLSCompliant(false)]
    public class FollowUpFieldControl : DateTimeField
    {
        private const string CompletedImagePath = "complete.png";
        /// <summary>
        /// Indexed by the integer value of DatePeriod, so the order must stay None, Expired, Today,
        /// Tomorrow, ThisWeek, NextWeek, Custom.
        /// </summary>
        private static readonly string[] DatePeriodImagePaths = new[] {"clear.png", "expired.png", "today.png", "tomorrow.png", "thisweek.png", "nextweek.png", "custom.png"};

        protected DropDownList m_ddlDatePeriods;
        protected Image        m_imgFollowUpFlag;
        protected DateTimeControl m_dtcFollowUpDate;
        protected CheckBox m_checkCompleted;

        /// <summary>
        /// Same order as DatePeriod. FillDropDownList uses the index both as the enum value and as
        /// the item value.
        /// </summary>
        internal String[] DatePeriodTexts = new[] {
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_None,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_Expired,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_Today,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_Tomorrow,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_ThisWeek,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_NextWeek,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_Custom};

        internal String CompletedText = Resources.RunTime.CysaRix_FollowUp.txt_Completed;
        private String CompleteActionText = Resources.RunTime.CysaRix_FollowUp.txt_CompleteAction;

        /// <summary>
        /// Looks up the inherited date picker by its template ID once and caches it. It must not be
        /// read before the template container exists.
        /// </summary>
        public DateTimeControl DateTimeFieldControl
        {
          get
          {
            if (m_dtcFollowUpDate == null)
              m_dtcFollowUpDate = (DateTimeControl) TemplateContainer.FindControl("DateTimeField");
            return m_dtcFollowUpDate;
          }
        }

        // ---------------------------------------------------------------------
        public override object Value
        {
          get
          {
            // Builds the child controls if needed, so the drop-down and check box exist before
            // they are read.
            EnsureChildControls();

            // Calculate the date value from what has been chosen in the drop
            // down box
            object date = null;
            // With no selection the date stays null and the value carries no date.
            if (m_ddlDatePeriods.SelectedIndex != -1)
            {
              DatePeriod datePeriod = (DatePeriod) int.Parse(m_ddlDatePeriods.SelectedValue);
              if (datePeriod == DatePeriod.None)
              {
                // The check box exists only when ShowCompleteOption is true; the short-circuit
                // prevents touching a null control. Marking "none" as completed stores today so
                // the completed value still has a date.
                if (ShowCompleteOption && m_checkCompleted.Checked)
                {
                  date = DateTime.Today;
                }
                else
                {
                  date = null;
                }
              }
              else if (datePeriod == DatePeriod.Custom)
              {
                // Only the Custom period takes its date from the date picker.
                date = base.Value;
              }
              else
              {
                // Fixed periods are turned into a concrete date at save time. For example,
                // choosing Tomorrow on the 10th stores the 11th.
                date = GetDateFromDatePeriod(datePeriod);
              }
            }

            // Create value
            FollowUpValue followUpValue = FollowUpValue.GetValue(date);
            followUpValue.Completed = ShowCompleteOption && m_checkCompleted.Checked;
            return followUpValue;
          }
          set
          {
            EnsureChildControls();

            // Prepare data            
            FollowUpValue followUpValue = FollowUpValue.GetValue(value);
            DatePeriod    datePeriod    = followUpValue.DatePeriod;
            // A value without a date leaves the date picker untouched and keeps the stored period.
            if ( followUpValue.Date != null )
            {
              DateTime followUpDate = followUpValue.Date.Value;

              // Some date periods would get out-of-sync as time goes by. For this
              // purpose we have to correct them.
              switch (datePeriod)
              {
                // Expired is never offered in the drop-down (FillDropDownList skips it), so it is
                // shown as Custom with its date instead.
                case DatePeriod.Expired:
                  datePeriod = DatePeriod.Custom;
                  break;

                case DatePeriod.ThisWeek:
                  // A value saved as "this week" last week still holds last week's end date.
                  // Because that date no longer matches the current week's end, the value is shown
                  // as Custom with its real date.
                  if (followUpDate.Date != DateUtility.GetEndOfThisWeek().Date)
                    datePeriod = DatePeriod.Custom;
                  break;

                case DatePeriod.NextWeek:
                  if (followUpDate.Date != DateUtility.GetEndOfNextWeek().Date)
                    datePeriod = DatePeriod.Custom;
                  break;
              }

              // Set the date
              base.Value = followUpDate;
            }
            
              
            // Set selected section
            m_ddlDatePeriods.SelectedValue = ((int) datePeriod).ToString();      

            // Completed state set
            if (ShowCompleteOption)
            {
              m_checkCompleted.Checked = followUpValue.Completed;
            }
          }
        }

        // ---------------------------------------------------------------------
        protected override void RenderFieldForDisplay( HtmlTextWriter output )
        {
            String htmlValue = ((FollowUpField) Field).GetFieldValueAsHtml(ItemFieldValue);

            if (String.IsNullOrEmpty(htmlValue))
                htmlValue = "&nbsp;";

            output.Write(htmlValue);
        }

        //---------------------------------------------------------
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            TryCatch.Run(delegate {
                if (ControlMode == SPControlMode.Edit || ControlMode == SPControlMode.New)
                {
                    // Sets the flag on the server from the posted selection. The client script
                    // registered in OnPreRender keeps it current after that.
                    SetFollowUpImageUrl((DatePeriod)Int32.Parse(m_ddlDatePeriods.SelectedValue), ShowCompleteOption && m_checkCompleted.Checked);
                }
            }); // TryCatch.Run
        }

        // ---------------------------------------------------------------------
        protected override void CreateChildControls()
        {
            // Runs first so the inherited date picker is created before the layout table is
            // inserted.
            base.CreateChildControls();
            TryCatch.Run(delegate {
                // Display mode renders through RenderFieldForDisplay, so no editing controls are
                // built.
                if (Field == null || ControlMode == SPControlMode.Display)
                {
                    return;
                }

                // Create layout table
                HtmlTable       tableLayout = new HtmlTable();
                tableLayout.CellSpacing     = 1;
                tableLayout.CellPadding     = 1;
                tableLayout.Style[HtmlTextWriterStyle.Width] = "1px";

                HtmlTableRow    rowLayout   = new HtmlTableRow();
                HtmlTableCell   cellFlag    = new HtmlTableCell();
                HtmlTableCell   cellDropDown= new HtmlTableCell();
                tableLayout.Rows.Add(rowLayout);
                rowLayout.Cells.Add(cellFlag);
                rowLayout.Cells.Add(cellDropDown);                
                // Inserted at position 0 so the flag, drop-down and check box render before the
                // inherited date picker.
                Controls.AddAt(0, tableLayout);

                // Create DropDown box
                m_ddlDatePeriods      = new DropDownList();
                m_ddlDatePeriods.ID   = "DropDown";
                m_ddlDatePeriods.Width= new Unit("141px");
                cellDropDown.Controls.Add(m_ddlDatePeriods);

                // Create flag image
                m_imgFollowUpFlag     = new Image();
                m_imgFollowUpFlag.ID  = "Flag";            
                cellFlag.Controls.Add(m_imgFollowUpFlag);
                cellFlag.Style[HtmlTextWriterStyle.PaddingRight] = "5px";

                // Create completed flag
                if (ShowCompleteOption)
                {
                    HtmlTableCell   cellCheck   = new HtmlTableCell();
                    cellCheck.Attributes["class"] = "ms-vb2";
                    cellCheck.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
                    rowLayout.Cells.Add(cellCheck);

                    m_checkCompleted            = new CheckBox();
                    m_checkCompleted.Text       = CompleteActionText;
                    cellCheck.Controls.Add(m_checkCompleted);
                }

                // Format calendar as date only editor
                DateTimeFieldControl.DateOnly = true;

                
                // On postback the drop-down items and selection come back from view state, so
                // filling them again would duplicate the items.
                if( !Page.IsPostBack )
                {
                    FillDropDownList();
                    FollowUpValue followUpValue = FollowUpValue.GetValue( (Value) );
                    // In edit mode, an existing date starts as Custom so the picker shows that
                    // date. A new item, or one without a date, starts at None (0).
                    m_ddlDatePeriods.SelectedValue = ( ( ControlMode != SPControlMode.Edit || !followUpValue.Date.HasValue ) ? ( (int) 0 ).ToString() : ( ( int ) DatePeriod.Custom ).ToString() );
                }
                

            }); // TryCatch.Run
        }

        // ---------------------------------------------------------------------
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (ControlMode == SPControlMode.Edit || ControlMode == SPControlMode.New)
            {
                ScriptLink.Register(Page, "CysaRix.SiteColumns/followupcontrol.js", false);

                // All four arguments are passed as string literals. The field name is
                // script-encoded, and a missing check box becomes an empty id.
                string onchangeEvent = String.Format(@"FollowUp_Refresh( ""{0}"", ""{1}"", ""{2}"", ""{3}"" );",
                    SPHttpUtility.EcmaScriptStringLiteralEncode(Field.InternalName),             
                    m_ddlDatePeriods.ClientID,
                    (m_checkCompleted == null) ? "" : m_checkCompleted.ClientID,
                    m_imgFollowUpFlag.ClientID);

                if (m_checkCompleted != null)
                {
                    m_checkCompleted.Attributes["onclick"] = onchangeEvent;
                }

                m_ddlDatePeriods.Attributes["onchange"] = onchangeEvent;

                // Each control instance defines its own load function, named after its UniqueID,
                // and pushes it onto SharePoint's body-load list. This way every follow-up control
                // on the page draws its flag once the page has loaded.
                Page.ClientScript.RegisterStartupScript(typeof(FollowUpFieldControl), ClientID + "FollowUp_OnBodyLoad"
                    , String.Format(@"
function FollowUp_OnBodyLoad{0}()
{{
    {1}
}}
_spBodyOnLoadFunctionNames.push( 'FollowUp_OnBodyLoad{0}' );
", UniqueID, onchangeEvent)
                    , true);
            }
        }

        // ---------------------------------------------------------------------
        private bool ShowCompleteOption
        {
          get
          {
            // The cast requires the bound field to be a FollowUpField.
            return ((FollowUpField) Field).ShowCompleteOption;
          }
        }

        // ---------------------------------------------------------------------
        private void FillDropDownList()
        {
          for(int i = 0; i < DatePeriodTexts.Length; i++)
          {
            DatePeriod datePeriod = (DatePeriod) i;
            // Expired is left out, so users cannot pick it. Item values remain the enum integers,
            // so Today is still "2".
            if (datePeriod != DatePeriod.Expired)
            {
              ListItem item = new ListItem(DatePeriodTexts[i], i.ToString());
              m_ddlDatePeriods.Items.Add(item);
            }
          }
        }

        // ---------------------------------------------------------------------
        private DateTime GetDateFromDatePeriod(DatePeriod datePeriod)
        {
            switch( datePeriod )
            {
                case DatePeriod.Today: return DateTime.Today;
                case DatePeriod.Tomorrow: return DateTime.Today.AddDays( 1 );
                case DatePeriod.ThisWeek: return DateUtility.GetEndOfThisWeek();
                case DatePeriod.NextWeek: return DateUtility.GetEndOfNextWeek();
                // Reached for None, Expired and Custom. The getter only sends Expired here, and
                // only from a posted value.
                default: return DateTime.Today;
            }
        }

        // ---------------------------------------------------------------------
        static string GetFollowUpImageUrl(DatePeriod datePeriod, bool completed)
        {
          string imageSrc = "/_layouts/images/blank.gif";
          int    datePeriodIndex = (int) datePeriod;

          // Completed wins over the period. An index outside the path table falls back to
          // blank.gif. For example, Tomorrow (3) not completed yields the folder path plus
          // "tomorrow.png".
          if (completed || 0 <= datePeriodIndex && datePeriodIndex < DatePeriodImagePaths.Length)
          {            
              String imagePath        = ( completed ) ? CompletedImagePath : DatePeriodImagePaths[datePeriodIndex];
              String currentImagePath = "/_layouts/images/CysaRix.SiteColumns/FollowUpFlags/";
              imageSrc = currentImagePath + imagePath;
          }

          return imageSrc;
        }

        // ---------------------------------------------------------------------
        void SetFollowUpImageUrl(DatePeriod datePeriod, bool complete)
        {
          String imageSrc = GetFollowUpImageUrl(datePeriod, complete);
          m_imgFollowUpFlag.ImageUrl = imageSrc;
        }

        // ---------------------------------------------------------------------
        /// <summary>
        /// Get Follow-up date period texts.
        /// </summary>
        /// <returns>Follow-up date period texts.</returns>
        internal static string[] GetFollowUpPeriodTexts()
        {
          // A new array on every call, so each caller gets the strings for the current resource
          // culture. The index is the DatePeriod value.
          return new[] {
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_None,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_Expired,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_Today,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_Tomorrow,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_ThisWeek,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_NextWeek,
            Resources.RunTime.CysaRix_FollowUp.txt_DatePeriod_Custom
          };
        }

        // ---------------------------------------------------------------------
        internal static string GetFollowUpHtmlValue(FollowUpValue followUpValue, DescriptionMode mode, bool showStatusImage, SPWeb web)
        {
            String htmlValue = "";

            DatePeriod datePeriod       = followUpValue.DatePeriod;
            String     textValue        = GetFollowUpTextValue(followUpValue, mode, web);
            // The tooltip always uses the full "text (date)" form, whatever mode the visible text
            // is shown in.
            String     tooltipTextValue = GetFollowUpTextValue(followUpValue, DescriptionMode.TextAndDate, web);

            // Only an open, expired follow-up is shown in red; once it is completed, the normal
            // template is used.
            string datePeriodHtmlTemplate = followUpValue.Completed == false && datePeriod == DatePeriod.Expired 
                ? @"<span style='color: red' title='{1}'>{0}</span>"
                : @"<span title='{1}'>{0}</span>";

            htmlValue = String.Format(datePeriodHtmlTemplate, textValue, tooltipTextValue);

            if (showStatusImage)
            {
                String imageSrc = GetFollowUpImageUrl(datePeriod, followUpValue.Completed);

                if (!String.IsNullOrEmpty(imageSrc))
                {
                    // The image comes first, followed by two non-breaking spaces and then the text
                    // span.
                    htmlValue = String.Format(@"<img src='{0}' alt='' title='{1}'/>&nbsp;&nbsp;{2}", imageSrc, tooltipTextValue, htmlValue);
                }
            }

            return htmlValue;
        }

        // ---------------------------------------------------------------------
        internal static String GetFollowUpTextValue(FollowUpValue followUpValue, DescriptionMode mode, SPWeb web)
        {
          String textValue = "";

          // With DescriptionMode.None the result is always an empty string.
          if (mode != DescriptionMode.None)
          {
            DatePeriod datePeriod = followUpValue.DatePeriod;
            String periodText = GetFollowUpPeriodTexts()[(int) datePeriod];
            if (followUpValue.Completed)
            {
              // Completion replaces the period word. For example, a completed Today value reads as
              // the completed text.
              periodText = Resources.RunTime.CysaRix_FollowUp.txt_Completed;
            }
            
            if (datePeriod == DatePeriod.None)
            {
              // A value with no period shows its text only in the Text and TextAndDate modes; the
              // Date mode has no date to show and stays empty.
              if (mode == DescriptionMode.Text || mode == DescriptionMode.TextAndDate)
              {
                textValue = periodText;
              }
            }
            else if (followUpValue.Date != null)
            {
              DateTime followUpDate = followUpValue.Date.Value;
              String dateText = SPUtility.FormatDate(web, followUpDate, SPDateFormat.DateOnly);
              
              // Named periods and completed values follow the mode. For example, Tomorrow in
              // TextAndDate gives the period text followed by the formatted date in parentheses.
              if (followUpValue.Completed || datePeriod != DatePeriod.Custom)
              {
                switch (mode)
                {
                  case DescriptionMode.Date:
                    textValue = dateText;
                    break;
                  
                  case DescriptionMode.Text:
                    textValue = periodText;
                    break;

                  case DescriptionMode.TextAndDate:
                    textValue = String.Format("{0} ({1})", periodText, dateText);
                    break;
                }
              }
              else 
              {
                if (mode != DescriptionMode.None)
                {
                  // An open custom date is always shown as the date alone, since the word for
                  // "custom" would carry no information.
                  textValue = dateText;
                }
              }
            }
          }

          return textValue;
        }
    } // class CysaRix.SiteColumns.FollowUpFieldControl

    /// <summary>
    /// The integer values 0 to 6 index DatePeriodTexts, DatePeriodImagePaths and
    /// GetFollowUpPeriodTexts, and serve as drop-down values. Reordering the members breaks all of
    /// these.
    /// </summary>
    public enum DatePeriod {
      None = 0,
      Expired,
      Today,
      Tomorrow,
      ThisWeek,
      NextWeek,
      Custom
    }

    /// <summary>
    /// Chooses which parts GetFollowUpTextValue returns: nothing, the date, the period text, or
    /// both.
    /// </summary>
    public enum DescriptionMode
    {
      None,
      Date,
      Text,
      TextAndDate
    }
}

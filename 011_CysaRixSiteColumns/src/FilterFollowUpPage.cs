/*
 * Recomputes a text filter column for every item of a list from each item's follow-up value, then
 * renders a one-row view of the list as HTML restricted to that column. The list, view and column
 * come from the query string. OnInit does all of the work: RefreshFilterValues rewrites the items
 * first, so the render in InitDistinctValues sees the fresh values. The rendered markup is kept in
 * responseText until OnPreRender copies it into LiteralResponse. Any failure leaves the response
 * empty.
 */
using System;

using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{ 
    [CLSCompliant(false)]
    public class FilterFollowUpPage : Page
    {
        protected Literal LiteralResponse;

        //---------------------------------------------------------
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // We need to allow unsafe updates because of
            // filter type changes
            SPWeb  web = SPControl.GetContextWeb(Context);
            // The item updates in RefreshFilterValues happen while this request is being served,
            // so the web must accept writes without a form digest.
            web.AllowUnsafeUpdates = true;
            InitDistinctValues(web);
        }

        //---------------------------------------------------------
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Holds an empty string when InitDistinctValues failed or never reached the render.
            LiteralResponse.Text = responseText;
        }
        
        // ---------------------------------------------------------------------
        void RefreshFilterValues(SPWeb web, SPList list, string fieldName)
        {
          // Get the field
          SPField field = Utility.GetFieldByInternalName(list.Fields, fieldName);
          // The parent must be a FollowUpField; for any other column the list is left unchanged.
          FollowUpField followUpField = FieldUtility.GetParentField(field) as FollowUpField;

          if (field != null && followUpField != null)
          {
            SPQuery query = new SPQuery();
            // Only the filter column and its follow-up column are loaded, which keeps the item
            // query small.
            query.ViewFields = String.Format(@"
<FieldRef Name='{0}'/>
<FieldRef Name='{1}'/>", field.InternalName, followUpField.InternalName);

            SPListItemCollection items = list.GetItems(query);
            for (int i = 0; i < items.Count; i++)
            {
              SPListItem listItem = items[i];
              FollowUpValue followUpValue = FollowUpValue.GetValue(listItem[followUpField.Id]);

              // Items without a follow-up value keep whatever filter text they had.
              if (followUpValue != null)
              {
                String filterValue = "";
                
                // Completion takes priority over the period. A completed item filters as the
                // completed text even if it also has a date.
                if (followUpValue.Completed)
                {
                  filterValue = Resources.RunTime.CysaRix_FollowUp.txt_Completed;
                }
                else
                {
                  DatePeriod datePeriod = followUpValue.DatePeriod;
                  switch (datePeriod)
                  {
                    case DatePeriod.None:
                      filterValue = "";
                      break;

                    case DatePeriod.Custom:
                      DateTime date = followUpValue.Date.Value;
                      // A custom period filters by its formatted date rather than by the word for
                      // "custom", so each distinct date becomes its own filter value.
                      filterValue = SPUtility.FormatDate(web, date, SPDateFormat.DateOnly);
                      break;

                    default:
                      // The enum value is the index into the period texts. For example, Tomorrow
                      // (3) picks the fourth text.
                      filterValue = FollowUpFieldControl.GetFollowUpPeriodTexts()[(int)datePeriod];
                      break;
                  }
                }

                listItem[field.Id] = filterValue;
                // SystemUpdate stores the value without going through a normal user edit, so
                // recalculating the filter text does not count as a change made by someone.
                listItem.SystemUpdate();
              }
            }
          }
        }

        // ---------------------------------------------------------------------
        void InitDistinctValues(SPWeb web)
        {
            // Get the parameters
            string fieldName = SPHttpUtility.HtmlEncode( Request.QueryString[ "FieldInternalName" ] );
            try
            {
                // A missing or malformed id makes the Guid constructor throw, and the catch below
                // turns that into an empty response.
                Guid listId = new Guid( Request.QueryString[ "ListId" ] );
                Guid viewId = new Guid( Request.QueryString[ "ViewId" ] );
                SPList list = web.Lists.GetList( listId, true );
                SPView view = list.Views[ viewId ];

                RefreshFilterValues(web, list, fieldName);
                SPQuery query = new SPQuery();
                // The last two characters of the view's properties XML are cut off so the element
                // can be reopened with this query. The query keeps the view's filter and sort,
                // selects only the one column and limits the result to one row.
                query.ViewXml = view.PropertiesXml.Substring( 0, ( view.PropertiesXml.Length - 2 ) ) + "><Query>" + view.Query + "</Query><ViewFields><FieldRef Name='" + fieldName + "'/></ViewFields><RowLimit>1</RowLimit><ViewHeader><Fields><Field/></Fields></ViewHeader><ViewBody/><ViewFooter/><ViewEmpty><Fields><Field/></Fields></ViewEmpty></View>";
                responseText = list.RenderAsHtml( query );
            }
            catch( Exception )
            {
                // Ignore any exceptions
            }
            // Added even when an exception occurred, so a cached copy is never returned for a
            // later request.
            Response.AddHeader( "Cache-Control", "no-cache" );
        }

        // ---------------------------------------------------------------------
        private string responseText = "";
    } // class CysaRix.SiteColumns.FilterFollowUpPage
}

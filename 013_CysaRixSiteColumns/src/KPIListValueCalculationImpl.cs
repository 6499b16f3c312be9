/*
 * Finds the SharePoint list and views a KPI calculation reads, using identifiers from the injected
 * data object and the field's properties. GetListAndView uses the field's parent list when both
 * web and list ids are empty. Otherwise it tries a list GUID or a view URL relative to the web,
 * then falls back to the field's ViewUrl property. GetView serves both the display view and the
 * calculation view, trying a GUID, then a URL, then a named field property. Errors from URL
 * lookups are swallowed, so failures show up only as null results or, when requested, a
 * KPIException.
 */
using System;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant( false )]
    public class KPIListValueCalculationImpl
    {
        private IKPIListValueCalculationData _data;

        public KPIListValueCalculationImpl( IKPIListValueCalculationData data )
        {
            _data = data;
        }

        internal void GetListAndView( SPWeb web, bool throwException, out SPList list, out SPView view )
        {
            list = null;
            view = null;

            // This branch is taken only when both are empty; a WebId with an empty ListId matches
            // neither branch and goes straight to the ViewUrl fallback below.
            if ( string.IsNullOrEmpty( _data.WebId ) && string.IsNullOrEmpty( _data.ListId ) )
            {
                // using default list
                list = _data.Field.ParentList;
            }
            else if ( !string.IsNullOrEmpty( _data.ListId ) )
            {
                if ( ConvertUtility.IsGuid( _data.ListId ) )
                {
                    // try getting list using id
                    Guid listId = new Guid( _data.ListId );
                    list = Utility.GetListById( web.Lists, listId );
                }
                else
                {
                    // try using list view url to get value
                    string url = Microsoft.SharePoint.Utilities.SPUrlUtility.CombineUrl( web.ServerRelativeUrl, _data.ListId );

                    try
                    {
                        view = web.GetViewFromUrl( url );
                    }
                    catch
                    {
                    }

                    if ( view != null )
                    {
                        list = view.ParentList;
                    }
                }
            }

            // if not succeeded, try using view url field
            if ( list == null )
            {
                // This also runs when the default-list branch gave a null ParentList.
                var listViewUrl = _data.Field.Helper.GetPropertyValue( "ViewUrl" );
                if ( listViewUrl != null )
                {
                    var urlToList = listViewUrl.ToString();

                    if ( !string.IsNullOrEmpty( urlToList ) )
                    {
                        try
                        {
                            list = web.GetListFromUrl( urlToList );
                        }
                        catch
                        {
                        }
                    }
                }
            }

            if ( list == null )
            {
                if ( throwException )
                {
                    throw new KPIException( CysaRix_KPI.ListIsNotFounded_Error_Text );
                }
            }
            else if ( view == null )
            {
                view = GetView( list, _data.ViewId, "ViewUrl" );
                if ( view == null )
                {
                    // A missing view counts as an error only when a ViewId was configured;
                    // otherwise the out view simply stays null.
                    if (throwException && !string.IsNullOrEmpty(_data.ViewId))
                    {
                        throw new KPIException(string.Format(CysaRix_KPI.ListViewIsNotFounded_Error_Text_Format, list.Title));
                    }
                }
            }
        }

        /// <summary>
        /// Uses CalculationViewId and the CalculationViewUrl property. Unlike GetListAndView, it
        /// throws whenever nothing is found and throwException is set, even when no id was
        /// configured.
        /// </summary>
        internal SPView GetCalcualtionView( SPList list, bool throwException )
        {
            SPView view = GetView( list, _data.CalculationViewId, "CalculationViewUrl" );
            if ( view == null )
            {
                if ( throwException )
                {
                    throw new KPIException( string.Format( CysaRix_KPI.CalculationViewIsNotFounded_Error_Text_Format, list.Title ) );
                }
            }
            return view;
        }

        /// <summary>
        /// propFieldViewId names the field property read as a last resort, for example ViewUrl for
        /// the display view or CalculationViewUrl for the calculation view.
        /// </summary>
        private SPView GetView(SPList list, string viewId, string propFieldViewId)
        {
            SPView view = null;

            if ( !string.IsNullOrEmpty( viewId ) )
            {
                if ( ConvertUtility.IsGuid( viewId ) )
                {
                    // try getting view using id
                    view = Utility.GetViewById( list.Views, new Guid( viewId ) );
                }
                else
                {
                    try
                    {
                        // A non-GUID id is passed to GetViewFromUrl as it is, without combining it
                        // with the web URL the way ListId is combined above.
                        view = list.ParentWeb.GetViewFromUrl( viewId );
                    }
                    catch
                    {
                    }
                }
            }

            // if not succeeded, try using view url field
            if ( view == null )
            {
                // This fallback runs both when no id was given and when the id lookup returned
                // nothing.
                var viewUrl = _data.Field.Helper.GetPropertyValue( propFieldViewId );
                if ( viewUrl != null )
                {
                    var urlToView = viewUrl.ToString();

                    view = Utility.GetViewByUrl( list.Views, urlToView );
                }
            }
            return view;
        }
    }
}

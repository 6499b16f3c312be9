/*
 * Event data holding one SPField, fixed at construction and exposed read-only through Field. A
 * null field is passed through unchecked.
 */
namespace CysaRix.SharePoint.Common;
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using System.Web;
using Microsoft.SharePoint.Administration;


public class ConvertFieldEventArgs : EventArgs
{
    private SPField _field;

    public ConvertFieldEventArgs(SPField field)
    {
        this._field = field;
    }
        
    public SPField Field
    {
        get
        {
            return this._field;
        }
    }
}

// Stand-in for the list side of SharePoint's request context: the list, item and form mode of a
// list page, from the request (the list from the "List" parameter or the page's URL, the item from
// "ID", the mode from the form page: NewForm, EditForm, DispForm), or as the host sets them.
using System;
using System.Globalization;
using System.IO;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public sealed partial class SPContext
    {
        private SPList _list;
        private SPListItem _item;
        private SPFormContext _formContext;
        private bool _listResolved;

        private HttpRequest Request
        {
            get { HttpContext context = HttpContext.Current; return context == null ? null : context.Request; }
        }

        public SPList List
        {
            get
            {
                if (!_listResolved)
                {
                    _listResolved = true;
                    HttpRequest request = Request;
                    if (_list == null && request != null)
                    {
                        Guid id;
                        string listParam = request.QueryString["List"] ?? request.QueryString["ListId"];
                        if (!string.IsNullOrEmpty(listParam) && Guid.TryParse(listParam, out id))
                        {
                            _list = Web.Lists.GetList(id, false);
                        }
                        else
                        {
                            _list = Web.FindListByUrl(Uri.UnescapeDataString(request.Path));
                        }
                    }
                }
                return _list;
            }
        }

        public Guid ListId { get { return List == null ? Guid.Empty : List.ID; } }

        public SPFieldCollection Fields { get { return List == null ? null : List.Fields; } }

        public int ItemId
        {
            get
            {
                HttpRequest request = Request;
                int id;
                return request != null && int.TryParse(request.QueryString["ID"], NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : 0;
            }
        }

        public string ItemIdAsString { get { return ItemId.ToString(CultureInfo.InvariantCulture); } }

        /// <summary>The item of the form: the item named by "ID", or a new item on a new form.</summary>
        public SPListItem ListItem
        {
            get
            {
                if (_item == null && List != null)
                {
                    int id = ItemId;
                    if (id > 0)
                    {
                        _item = List.GetItemById(id);
                    }
                    else if (FormContext.FormMode == SPControlMode.New)
                    {
                        _item = List.AddItem();
                    }
                }
                return _item;
            }
        }

        public object Item { get { return ListItem; } }

        public SPFormContext FormContext
        {
            get
            {
                if (_formContext == null)
                {
                    SPControlMode mode = SPControlMode.Invalid;
                    HttpRequest request = Request;
                    string page = request == null ? string.Empty : Path.GetFileName(request.Url.AbsolutePath);
                    if (page.Equals("NewForm.aspx", StringComparison.OrdinalIgnoreCase) || page.Equals("Upload.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        mode = SPControlMode.New;
                    }
                    else if (page.Equals("EditForm.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        mode = SPControlMode.Edit;
                    }
                    else if (page.Equals("DispForm.aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        mode = SPControlMode.Display;
                    }
                    _formContext = new SPFormContext(mode);
                }
                return _formContext;
            }
        }

        /// <summary>True in a dialog (IsDlg=1).</summary>
        public bool IsPopUI
        {
            get { HttpRequest request = Request; return request != null && request.QueryString["IsDlg"] == "1"; }
        }

        public SPViewContext ViewContext
        {
            get
            {
                HttpRequest request = Request;
                SPView view = _contextView;
                if (view == null && List != null)
                {
                    Guid id;
                    string viewParam = request == null ? null : request.QueryString["View"];
                    view = !string.IsNullOrEmpty(viewParam) && Guid.TryParse(viewParam, out id) ? List.Views[id] : List.DefaultView;
                }
                return new SPViewContext(view);
            }
        }

        /// <summary>Stand-in only: a context for an item form, as a form page sets it.</summary>
        public static SPContext GetContext(HttpContext context, int itemId, Guid listId, SPWeb web)
        {
            SPContext itemContext = new SPContext(web.Site, web);
            itemContext._list = web.Lists[listId];
            itemContext._listResolved = true;
            itemContext._item = itemId > 0 ? itemContext._list.GetItemById(itemId) : null;
            return itemContext;
        }

        /// <summary>Stand-in only: sets the form mode of this context.</summary>
        public void SetFormMode(SPControlMode mode, SPListItem item)
        {
            FormContext.FormMode = mode;
            if (item != null)
            {
                _item = item;
                _list = item.ParentList;
                _listResolved = true;
            }
        }
    }

    public class SPViewContext
    {
        internal SPViewContext(SPView view)
        {
            View = view;
        }

        public SPView View { get; private set; }

        public Guid ViewId { get { return View == null ? Guid.Empty : View.ID; } }
    }
}

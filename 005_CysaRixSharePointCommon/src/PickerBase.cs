/*
 * Base for picker controls that render as a hidden input whose value is a serialized
 * SPObjectCollection. The selection is kept in view state under SlctDoc and deserialized lazily
 * into Data through the object collection factory, for the current site. On postback LoadPostData
 * reads the hidden input, compares it with the previous selection and replaces Data. If the two
 * differ, ASP.NET then calls RaisePostDataChangedEvent, which fires ItemsChange. Subclasses supply
 * the visible UI and client script.
 */
namespace CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Web.Script.Serialization;
using Microsoft.SharePoint;


/// <summary>
/// Base class for "Picker" classes. Renders a hidden input that holds the serialized selection.
/// </summary>
public abstract class PickerBase : WebControl, IPostBackDataHandler
{
    /// <summary>
    /// Registers common picker js library.
    /// </summary>
    public static void RegisterScriptResource(Control control)
    {
        // Registers the shared picker script, embedded in this assembly, on the page of the given
        // control.
        WebResourceManager.RegisterScriptResource(control, typeof(PickerBase), "CysaRix.SharePoint.Common.Controls.UrlPicker.Script.pickerbase.js");
    }
    
    /// <summary>
    /// Fires when value changes
    /// </summary>
    public event EventHandler ItemsChange
    {
        add { Events.AddHandler(_itemsChangeEventKey, value); }
        remove { Events.RemoveHandler(_itemsChangeEventKey, value); }
    }
    /// <summary>
    /// Key for the Events handler list; because it is an instance field, every control instance has
    /// its own key.
    /// </summary>
    private object _itemsChangeEventKey = new object();

    /// <summary>
    /// Base constructor
    /// </summary>
    public PickerBase() : base(HtmlTextWriterTag.Input)
    {
        // The control renders as an input of type hidden; OnLoad names it after UniqueID so the
        // posted value can be found again.
        Attributes.Add("type", "hidden");
    }
    

    /// <summary>
    /// Holds currently selected items
    /// </summary>
    private SPObjectCollection _items;

    private ISPObjectCollectionFactory _objectCollectionFactory;
    
    /// <summary>
    /// Stores the instance of <see cref="ISPObjectCollectionFactory"/>
    /// </summary>
    protected virtual ISPObjectCollectionFactory ObjectCollectionFactory {
        get {
            if (_objectCollectionFactory == null)
            {
                // Created on first use; subclasses can override the property to supply another
                // factory.
                _objectCollectionFactory = new SPObjectCollectionFactory();
            }
            return _objectCollectionFactory; 
        }
    }

    /// <summary>
    /// Gets or sets type of objects, user can select
    /// </summary>
    public ESPObjectType AllowChoose
    {
        // Defaults to lists, folders and files combined when nothing has been set.
        get { return (null == ViewState["AllowChoose"]) ? ESPObjectType.SPList | ESPObjectType.SPFolder | ESPObjectType.SPFile : (ESPObjectType)ViewState["AllowChoose"]; }
        set { ViewState["AllowChoose"] = value; }
    }

    /// <summary>
    /// Gets or sets type of objects, user can select
    /// </summary>
    public ESPObjectType Filter
    {
        get { return (null == ViewState["Filter"]) ? ESPObjectType.ALL : (ESPObjectType)ViewState["Filter"]; }
        set { ViewState["Filter"] = value; }
    }

    /// <summary>
    /// Gets or sets the serialize value of selected items
    /// </summary>
    protected SPObjectCollection Data {
        get {
            // Built once per request: from the serialized string in view state when present,
            // otherwise as an empty collection for the current site.
            if (_items == null)
            {
                string slctDoc = ViewState["SlctDoc"] as string;
                if (!string.IsNullOrEmpty(slctDoc))
                {
                    _items = ObjectCollectionFactory.NewInstance(SPContext.Current.Site.ID);
                    _items.Deserialize(slctDoc);
                }
                else
                {
                    _items = ObjectCollectionFactory.NewInstance(SPContext.Current.Site.ID);
                }
            }
            return _items;
        }
        set {
            _items = value;
            // Setting Data also rewrites view state, so the selection survives the next postback;
            // null clears it.
            ViewState["SlctDoc"] = (_items == null ? null : value.Serialize());
        }
    }

    /// <summary>
    /// Sets custom url of dialog page
    /// </summary>
    public string DialogUrl
    {
        set { ViewState["DlgUrl"]= value ;}
        get { return ViewState["DlgUrl"] as string ?? string.Empty; }
    }

    #region Overrides

    /// <summary>
    /// Assignes required attributes
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        // The name must equal UniqueID for the postCollection[UniqueID] lookup in LoadPostData to
        // find this input's value.
        Attributes.Add("name", UniqueID);
        base.OnLoad(e);
    }

    /// <summary>
    /// Register startup script
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        RegisterScriptResource(this);
    }


    /// <summary>
    /// Loads postback data
    /// </summary>
    public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
    {
        string frmDoc = postCollection[UniqueID];

        SPObjectCollection origds = ObjectCollectionFactory.NewInstance(SPContext.Current.Site.ID);
        origds.Deserialize(frmDoc);

        bool changed = false;

        // The selection counts as changed if the counts differ or any posted entry is missing from
        // Data. For example, posting {b,a} against {a,b} is unchanged.
        if (Data.Count != origds.Count)
        {
            changed = true;
        }
        else
        {
            foreach (string val in origds)
            {
                if (!Data.Contains(val))
                {
                    changed = true;
                    break;
                }
            }
        }

        // The posted selection always replaces Data, whether or not it changed.
        Data = origds;
        return changed;
    }
    public void RaisePostDataChangedEvent()
    {
        OnItemsChange(new EventArgs());
    }

    /// <summary>
    /// Fires ItemsChange event
    /// </summary>
    protected virtual void OnItemsChange(EventArgs args)
    {
        // All registered handlers are invoked through DynamicInvoke with this control and args.
        Delegate eh = Events[_itemsChangeEventKey];
        if (null != eh)
        {
            eh.DynamicInvoke(new object[] { this, args });
        }
    }

    #endregion
}

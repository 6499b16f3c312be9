/*
 * Edits a list of conditions, each joining a field name to a value through a logic operator and a
 * compare operator. The list travels between browser and server as JSON in a hidden input. OnInit
 * creates that input so posted data reaches it, and OnLoad turns its JSON back into Conditions.
 * OnPreRender registers the scripts, passes the filterable fields of List as operands, and writes
 * the current list back into the input. OnLoad must run before OnPreRender because it fills the
 * image URLs that the global data script serializes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using CysaRix.SharePoint.Common.Common;
using JavaScriptSerializer = System.Web.Script.Serialization.JavaScriptSerializer;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Condition entry
    /// </summary>
    [DataContract]
    public class ConditionEntry
    {
        /// <summary>
        /// Logic operator: AND/OR
        /// </summary>
        [DataMember]
        public ELogicOperator LogicOperator { get; set; }

        /// <summary>
        /// Left side operand
        /// </summary>
        [DataMember]
        public string OperandKey { get; set; }

        /// <summary>
        /// Compare operator (>, >=, =, <, <=, ...)
        /// </summary>
        [DataMember]
        public ECompareOperator CompareOperator { get; set; }

        /// <summary>
        /// Right side operand
        /// </summary>
        [DataMember]
        public string ComparisonValue { get; set; }
    }

    [DefaultProperty("Text")]
    [ToolboxData("<{0}:ConditionEditor runat=server></{0}:ConditionEditor>")]
    public class ConditionEditor : WebControl
    {
        /// <summary>
        /// Holds the condition list as JSON in both directions.
        /// </summary>
        protected HtmlInputHidden _inputHidden;
        /// <summary>
        /// Null until Conditions is read or posted JSON is deserialized. OnPreRender writes it back
        /// only when it is not null.
        /// </summary>
        private List<ConditionEntry> _conditionEntryCollection;
        private SPList _list;
        /// <summary>
        /// Set in OnLoad with the up, down and delete image URLs, in that order.
        /// </summary>
        private string[] _imagesUrls;

        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public List<ConditionEntry> Conditions {
            // Creates an empty list on first read, so callers never get null, even after a
            // deserialization that returned null.
            get
            {
                if (null == _conditionEntryCollection)
                {
                    _conditionEntryCollection = new List<ConditionEntry>();
                }
                return _conditionEntryCollection;
            }
            protected set
            {
                _conditionEntryCollection = value;
            }
        }

        /// <summary>
        /// Backed by ViewState; reads give an empty string until a value has been set.
        /// </summary>
        string Operations
        {
            get
            {
                string sOperations = string.Empty;

                object op = ViewState["Operations"];
                if (null != op)
                {
                    sOperations = (string)op;
                }
                return sOperations;
            }
            set
            {
                ViewState["Operations"] = value;
            }
        }

        /// <summary>
        /// Must be set before the first OnPreRender, because GetOperandsJSON enumerates its fields
        /// whenever no operands are cached yet.
        /// </summary>
        public SPList List
        {
            get
            {
                return _list;
            }
            set
            {
                _list = value;
            }
        }

 	    public ConditionEditor()
            : base(HtmlTextWriterTag.Div)
	    {
	    }
 
        /// <summary>
        /// Building the children here puts the hidden input in the tree before posted form data is
        /// loaded, so its Value already holds the posted JSON when OnLoad runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _inputHidden = new HtmlInputHidden();
            _inputHidden.ID = "inputHidden";

            Controls.Add(_inputHidden);

            {
                ConditionEntry ce;
                ce = new ConditionEntry();
                ce.LogicOperator = ELogicOperator.Or;
                ce.OperandKey = "Video1";
                ce.CompareOperator = ECompareOperator.Equal;
                ce.ComparisonValue = "value1";

                Conditions.Add(ce);

                ce = new ConditionEntry();
                ce.LogicOperator = ELogicOperator.And;
                ce.OperandKey = "link6";
                ce.CompareOperator = ECompareOperator.GreaterOrEqual;
                ce.ComparisonValue = "value2";

                Conditions.Add(ce);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();

            _imagesUrls = new string[]
            {
                Page.ClientScript.GetWebResourceUrl(typeof(ConditionEditor), 
                                                    "CysaRix.SharePoint.Common.Controls.ConditionEditor.Images.action_up.gif"),

                Page.ClientScript.GetWebResourceUrl(typeof(ConditionEditor), 
                                                    "CysaRix.SharePoint.Common.Controls.ConditionEditor.Images.action_down.gif"),

                Page.ClientScript.GetWebResourceUrl(typeof(ConditionEditor), 
                                                    "CysaRix.SharePoint.Common.Controls.ConditionEditor.Images.action_delete.gif")
            };
 
            
            // Posted JSON replaces the whole list, including entries added during child control
            // creation; an empty value keeps the current list.
            if (!string.IsNullOrEmpty(_inputHidden.Value))
            {
                _conditionEntryCollection = DeserializeConditionCollectionFromJSON(_inputHidden.Value);
            }

            Controls.Add(new LiteralControl("<b/><br/><br/><h1>JSON</h1>" + HttpUtility.HtmlEncode(_inputHidden.Value)));

            Controls.Add(new LiteralControl("<b/><br/><br/><h1>SERIALIZED TO JSON</h1>" + HttpUtility.HtmlEncode(SerializeConditionCollectionToJSON(this.Conditions))));
        }

        private List<ConditionEntry> DeserializeConditionCollectionFromJSON(string data)
        {
            List<ConditionEntry> ret = null;

            if (!string.IsNullOrEmpty(data))
            {
                // ret is assigned only after Deserialize succeeds, so any other outcome that
                // returns here leaves it null.
                TryCatch.Run(() =>
                {
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    List<ConditionEntry> coll = ser.Deserialize<List<ConditionEntry>>(data);
                    ret = coll;
                });
            }

            return ret;
        }

        private string SerializeConditionCollectionToJSON(List<ConditionEntry> collecton)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            return ser.Serialize(collecton);
        }

        private string ControlGlobalDataScript
        {
            get
            {
                // This is a format template. {0} becomes the JSON array of image URLs, and the
                // doubled braces come out as {} for an empty localization object. For example,
                // with URLs a, b and c the second line reads ConditionActionsUrls = ["a","b","c"];
                string ret = @"
Type.registerNamespace('CysaRix.Controls');
CysaRix.Controls.ConditionEditor.ConditionActionsUrls = {0};
CysaRix.Controls.ConditionEditor.localization = {{}};
";

                JavaScriptSerializer ser = new JavaScriptSerializer();

                string conditionActionUrlsStr = ser.Serialize(_imagesUrls);

                ret = string.Format(ret, conditionActionUrlsStr);

                return ret;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            //register the control's JavaScript
            WebResourceManager.RegisterScriptResource(this, typeof(ConditionEditor),
                "CysaRix.SharePoint.Common.Controls.ConditionEditor.Script.conditioneditor.js");

            //register the global data script for this control
            string globalDataKey = "globalData_" + this.GetType().ToString();
            // The key is built from the type name rather than ClientID, so several editors on one
            // page share a single global data script.
            WebResourceManager.RegisterStartupScript(this, typeof(ConditionEditor), globalDataKey, ControlGlobalDataScript);

            CommonScriptControlDescriptor descriptor = new CommonScriptControlDescriptor("CysaRix.Controls.ConditionEditor", this.ClientID);
            descriptor.AddScriptProperty("_operands", GetOperandsJSON);

            // Keyed by ClientID, so each editor gets its own instance script alongside the shared
            // global one.
            WebResourceManager.RegisterStartupScript(this, typeof(ConditionEditor), this.ClientID, descriptor.GetScript());

            // Writing the list back into the hidden input sends it with the next postback, where
            // OnLoad reads it again.
            if (null != _conditionEntryCollection)
            {
                _inputHidden.Value = SerializeConditionCollectionToJSON(_conditionEntryCollection);
            }
        }

        /// <summary>
        /// Builds the operand list once and caches the JSON string in ViewState under "operands".
        /// Later postbacks return the cached string and do not read List at all. Each entry is an
        /// object with internalName and displayName keys, for example
        /// [{"internalName":"Title","displayName":"Title"}].
        /// </summary>
        protected string GetOperandsJSON
        {
            get
            {
                string operands = string.Empty;

                object oOperands = ViewState["operands"];
                if (null == oOperands)
                {
                    List<Dictionary<string, string>> coll = new List<Dictionary<string, string>>();
                    foreach (SPField field in _list.Fields)
                    {
                        if (IsFilterable(field))
                        {
                            Dictionary<string, string> pair = new Dictionary<string, string>();

                            pair.Add("internalName", field.InternalName);
                            pair.Add("displayName", field.Title);

                            coll.Add(pair);
                        }
                    }

                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    operands = ser.Serialize(coll);

                    ViewState["operands"] = operands;
                }
                else
                {
                    operands = (string)oOperands;
                }

                return operands;
            }
        }

        protected bool IsFilterable(SPField field)
        {
            // By operator precedence, three cases are excluded: non-filterable fields unless they
            // are multi-line text, computed fields other than ContentType, and fields that
            // ShowField rejects.
            if (!field.Filterable && !(field is SPFieldMultiLineText) || 
                (field is SPFieldComputed && field.InternalName != "ContentType") || 
                !ShowField(field))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs its checks in order and returns at the first rejection. The conversion check reads
        /// SPContext.Current, so it needs a SharePoint request context.
        /// </summary>
        protected bool ShowField(SPField field)
        {
            //step1: hidden fields are not shown
            if (field.Hidden)
            {
                return false;
            }
            //step2: hide Attachment field if enabled
            if (_list.EnableAttachments && (SPFieldType.Attachments == field.Type))
            {
                return false;
            }
            if (field.Id == SPBuiltInFieldId.ParentLeafName || field.Id == SPBuiltInFieldId.ParentVersionString)
            {
                //step3
                //if Document conversion is disabled - hide 
                SPSite site = SPContext.Current.Site;
                if (!site.WebApplication.DocumentConversionsEnabled ||
                    0 == site.WebApplication.DocumentConverters.Count)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

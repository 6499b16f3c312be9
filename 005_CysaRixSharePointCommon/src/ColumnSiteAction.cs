/*
 * A non-visual control that, once the page has finished pre-rendering, rewrites the list schema
 * XML carried by list view web parts. It first collects itself and every following `WebControl`
 * sibling and flags them, so only one control does the work. It then visits each `ListViewWebPart`
 * and `BaseXsltListWebPart` on the page that is in database mode. `ConfigureListSchemaXml` parses
 * the schema, finds the `Field` node of each view field whose type starts with "CysaRix.", and
 * passes it by reflection to every sibling's `DatabaseImpl.ConfigureSchemaXml`. A changed schema
 * goes back into the classic web part through its private `listSchemaXML` field, or into the XSLT
 * web part's script literal as a re-encoded `ListSchema` param.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Utility = CysaRix.SharePoint.Common.Utility;
using System.Xml;
using System.Reflection;
using System.Text;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SharePoint.Common
{

    /// <summary>
    /// Subclasses supply only `CreateDataBaseImpl`. Placing several such controls side by side lets
    /// all their implementations act on the same schema in one pass.
    /// </summary>
    public abstract class ColumnSiteAction : WebControl
    {

        /// <summary>
        /// Filled by `Page_PreRenderComplete` before either manage method runs.
        /// `ConfigureListSchemaXml` reads it, so that order must hold.
        /// </summary>
        private List<WebControl> _siblingActions = null;

        protected abstract ColumnDatabaseImpl CreateDataBaseImpl();

        /// <summary>
        /// Created lazily on first access and then reused for the life of this control instance.
        /// Siblings reach it by reflection through this public property name.
        /// </summary>
        public ColumnDatabaseImpl DatabaseImpl
        {
            get
            {
                if (_databaseImpl == null)
                {
                    _databaseImpl = CreateDataBaseImpl();
                }
                return _databaseImpl;
            }
        }

        private ColumnDatabaseImpl _databaseImpl = null;

        protected override void Render(HtmlTextWriter writer)
        {
            //Don't render as we are not visual.
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The control keeps no state between requests, so view state is turned off.
            this.EnableViewState = false;
            // `PreRenderComplete` comes after every control's `PreRender`, so the web parts have
            // already built the schema and script text that are edited here.
            this.Page.PreRenderComplete += new EventHandler(Page_PreRenderComplete);
        }

        void Page_PreRenderComplete(object sender, EventArgs e)
        {
            TryCatch.Run(delegate
                {
                    // A non-empty flag means an earlier sibling's handler already processed this
                    // control's implementation as part of its own pass.
                    if (string.IsNullOrEmpty(
                        this.Attributes["IsConfiguredFieldSchemaXml"]))
                    {
                        _siblingActions = GetNextSiblingColumnActions();
                        for (int i = 0; i < _siblingActions.Count; i++)
                        {
                            // The list starts at this control's own index, so it is flagged as
                            // well. Any sibling whose handler runs afterwards sees the flag and
                            // skips, which keeps each `Field` node from being rewritten twice.
                            _siblingActions[i].Attributes["IsConfiguredFieldSchemaXml"] = "true";
                        }

                        Utility.ListView.GoToAllListViewWebPart(this.Page,
                            ManageListViewColumnsInDatabaseView);

                        Utility.ListView.GoToAllXsltListViewWebPart(this.Page,
                            ManageXsltListViewColumnsInDatabaseView);
                    }
                });
        }

        /// <summary>
        /// A column counts as one of ours when its field type starts with "CysaRix.", compared
        /// case-insensitively; null or empty types never match.
        /// </summary>
        protected virtual bool IsCysaRixColumn(string fieldType)
        {
            // For example, "cysarix.Rating" matches, while "CysaRixRating" does not, because the
            // trailing dot is required.
            bool result = (!string.IsNullOrEmpty(fieldType)
                && fieldType.StartsWith("CysaRix.",
                    System.StringComparison.InvariantCultureIgnoreCase));
            return result;
        }

        private void ManageXsltListViewColumnsInDatabaseView(
            BaseXsltListWebPart webpart, SPWeb web, SPList list, SPView view)
        {
            TryCatch.Run(delegate
            {
                if (Utility.ListView.IsInDatabaseMode(view, this.Page.Request.QueryString))
                {

                    List<Literal> ctrls = 
                        ControlUtility.GetChildControlsByType<Literal>(webpart);
                    for (int i = 0; i < ctrls.Count; i++)
                    {
                        Literal lit = ctrls[i];
                        if (null != lit)
                        {
                            string litText = lit.Text;
                            if (litText.Contains("<script>\nRenderActiveX("))
                            {
                                int nStart = litText.IndexOf(
                                        "\\u003cparam name=\\u0022ListSchema\\u0022");
                                if (0 < nStart)
                                {
                                    // The `ControlName` param that follows marks where the
                                    // `ListSchema` param ends. Everything from `nStart` up to
                                    // `nEnd` is replaced.
                                    int nEnd = litText.IndexOf(
                                        "\\u003cparam name=\\u0022ControlName\\u0022",
                                        nStart);
                                    if (0 < nEnd)
                                    {
                                        // The replacement is built from the list's own schema, not
                                        // parsed out of the literal text.
                                        string strListSchema = list.SchemaXmlInCurrentUICulture;

                                        XmlDocument xmlDoc = new XmlDocument();
                                        bool changed = 
                                            ConfigureListSchemaXml(strListSchema,
                                                list, view, xmlDoc);
                                        if (changed)
                                        {
                                            StringBuilder strB = new StringBuilder();
                                            strB.Append(
                                                litText.Substring(0, nStart));
                                            StringBuilder strBAttr = new StringBuilder();
                                            strBAttr.Append(
                                                "<param name=\"ListSchema\" value=\"");
                                            // The schema is HTML-encoded to fit the attribute
                                            // value. The whole param is then encoded as a script
                                            // string literal, so it sits inside the surrounding
                                            // script string the same way the text it replaces did.
                                            strBAttr.Append(
                                                SPHttpUtility.HtmlEncode(
                                                    xmlDoc.OuterXml));
                                            strBAttr.Append("\">");
                                            strB.Append(
                                                SPHttpUtility.EcmaScriptStringLiteralEncode(
                                                   strBAttr.ToString()));
                                            strB.Append(
                                                litText.Substring(nEnd));
                                            lit.Text = strB.ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        private void ManageListViewColumnsInDatabaseView(
            ListViewWebPart webpart, SPWeb web, SPList list, SPView view)
        {
            TryCatch.Run(delegate
            {
                // For the classic web part, database mode can be signalled either by the view
                // together with the query string or by the web part itself.
                if (Utility.ListView.IsInDatabaseMode(view, this.Page.Request.QueryString)
                    || Utility.ListView.IsInDatabaseMode(webpart))
                {
                    string xml = "";
                    FieldInfo piSchemaXML = null;
                    TryCatch.RunWithoutException(delegate
                    {
                        // The schema is read through the private instance field `listSchemaXML`.
                        // If that field is not found, `xml` stays empty and the web part is left
                        // unchanged.
                        piSchemaXML = typeof(ListViewWebPart).GetField("listSchemaXML",
                            BindingFlags.Instance | BindingFlags.NonPublic);
                        if (null != piSchemaXML)
                        {
                            xml = piSchemaXML.GetValue(webpart) as string;
                        }
                    });

                    if (!string.IsNullOrEmpty(xml))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        bool changed = ConfigureListSchemaXml(xml, list, view, xmlDoc);
                        if (changed)
                        {
                            // `piSchemaXML` is non-null here, because `xml` can only be non-empty
                            // once the field has been found and read.
                            piSchemaXML.SetValue(webpart, xmlDoc.OuterXml);
                        }
                    }
                }
            });
        }

        private bool ConfigureListSchemaXml(string xml, SPList list, SPView view,
            XmlDocument xmlDoc)
        {
            bool changed = false;
            TryCatch.RunWithoutException(delegate
            {
                // With a null resolver, `LoadXml` does not fetch external resources such as DTDs
                // that the schema text references.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xml);
                // Only the first `Fields` element anywhere in the document is used. If there is
                // none, the lookup below throws, and `RunWithoutException` ends the method with
                // `changed` still false.
                XmlNode nodeFields = xmlDoc.SelectSingleNode("//Fields");
                // Only fields in the view are considered, visited in view order. Each one is
                // matched by its `Name` attribute, which holds the internal name.
                foreach (string viewField in view.ViewFields)
                {
                    XmlNode nodeField =
                        nodeFields.SelectSingleNode(string.Format("Field[@Name='{0}']",
                            viewField));
                    if (nodeField != null)
                    {
                        string nodeFieldType = 
                            XMLUtility.GetNodeAttribute(nodeField, "Type");
                        if (IsCysaRixColumn(nodeFieldType))
                        {
                            SPField field =
                                Utility.GetFieldByInternalName(list.Fields,
                                    viewField);

                            if (null != field)
                            {
                                // Every sibling's implementation is applied to the same node in
                                // sibling order, so later implementations see the edits of earlier
                                // ones. `changed` becomes true if any of them reports a change.
                                for (int i = 0; i < _siblingActions.Count; i++)
                                {
                                    WebControl ctrl = _siblingActions[i];
                                    Type type = ctrl.GetType();
                                    // Reflection lets any sibling `WebControl` take part, provided
                                    // it exposes a public `DatabaseImpl` whose object has a
                                    // `ConfigureSchemaXml` method. Other siblings are skipped.
                                    PropertyInfo pi = type.GetProperty("DatabaseImpl");
                                    if (null != pi)
                                    {
                                        object databaseImpl = pi.GetValue(ctrl, null);
                                        if (databaseImpl != null)
                                        {
                                            MethodInfo mi = databaseImpl.GetType().GetMethod(
                                                "ConfigureSchemaXml");
                                            if (null != mi)
                                            {
                                                object objResult = mi.Invoke(
                                                   databaseImpl,
                                                    new object[] { field, nodeField });
                                                if (null != objResult
                                                    && objResult is bool
                                                    && (bool)objResult)
                                                {
                                                    changed = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });

            return changed;
        }

        /// <summary>
        /// Returns this control and every later `WebControl` in the parent's `Controls`, in order.
        /// Earlier siblings are excluded, and if this control is not found the list is empty.
        /// </summary>
        private List<WebControl> GetNextSiblingColumnActions()
        {
            List<WebControl> colSiblingActions = new List<WebControl>();
            ControlCollection parentControls = this.Parent.Controls;
            int siblingIndex = parentControls.IndexOf(this);
            if (( - 1) != siblingIndex)
            {
                for (int i = siblingIndex; i < parentControls.Count; i++)
                {
                    WebControl wctrl = parentControls[i] as WebControl;
                    if (null != wctrl)
                    {
                        colSiblingActions.Add(wctrl);
                    }
                }
            }
            return colSiblingActions;
        }
    }
}

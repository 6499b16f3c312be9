/*
 * Supplies the edit controls for a custom lookup field: a single-value control based on
 * SharePoint's LookupField and a multi-value control based on MultipleLookupField. Both fill their
 * choices from the field's DataSource rows, which have TextField and ValueField columns. The
 * single-value control finds the text box or drop-down that the base class creates and rebinds or
 * annotates it before rendering. It then hands both to EditLinkImpl, which registers client script
 * that links the selection to the lookup list's edit form. The multi-value control rebuilds its
 * picker whenever its value is set or its children are created, and both render through
 * LicenseUtility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common.Common;
using CysaRix.License;

namespace CysaRix.SharePoint.Common {
    /// <summary>
    /// Registers the edit-link client script for a single-value lookup control, which passes in
    /// whichever of its text box or drop-down it found; either may be null.
    /// </summary>
    public class EditLinkImpl {
        TextBox _text;
        DropDownList _list;
        BaseFieldControl _lookupFieldConrol;

        public EditLinkImpl(BaseFieldControl lookupField, DropDownList list, TextBox text) {
            _lookupFieldConrol = lookupField;
            _list = list;
            _text = text;
        }

        public void OnPreRender() {
            var commonLookupField = ((CommonLookupField)_lookupFieldConrol.Field);

            // Only a single-value lookup that has LookupEditItem set and does not use the picker
            // dialog gets an edit link; otherwise no script is registered.
            if (commonLookupField.LookupEditItem && !commonLookupField.AllowMultipleValues && !commonLookupField.UsePickerDialog) {
                WebControl ctrl;
                WebResourceManager.RegisterScriptResource(_lookupFieldConrol, this.GetType(), "CysaRix.SharePoint.Common.CommonLookup.Scripts.editlookup.js");
                var urlEdit = "";

                // The edit form URL is captured in the callback. If the callback never runs or
                // yields an empty URL, the whole block below is skipped.
                CommonLookupField.OpenLookupWeb(commonLookupField, (web, list, field) => {
                    urlEdit = Utility.Url.GetListFormUrl(web, list, PAGETYPE.PAGE_EDITFORM, true);
                });
                if (!string.IsNullOrEmpty(urlEdit)) {
                    ctrl = _text;
                    // The text box takes precedence and the drop-down is used only when it is
                    // absent. Any existing onchange handler on the drop-down is kept but runs
                    // after Lookup_UpdateEditLink.
                    if (ctrl == null && _list != null) {
                        ctrl = _list;
                        var onChange = ctrl.Attributes["onchange"];
                        ctrl.Attributes["onchange"] = "Lookup_UpdateEditLink(this);" + (string.IsNullOrEmpty(onChange) ? "" : onChange);
                    }
                    if (ctrl != null) {
                        // The last script argument is false only on a postback where the field
                        // control failed validation; it is true otherwise, including on first
                        // load.
                        string data = string.Format("Lookup_RegisterItemEditMode('{0}','{1}', {2});", ctrl.ClientID, urlEdit, _lookupFieldConrol.Page.IsPostBack && !_lookupFieldConrol.IsValid ? "false" : "true");
                        WebResourceManager.RegisterControlConstructionCode(ctrl, this.GetType(), data);
                    }
                    WebResourceManager.RegisterStartupScript(_lookupFieldConrol, this.GetType(), "LookupEditInDialog", "window.Lookup_OpenInDialog=true;");
                }
            }
        }
    }

    public class CommonLookupFieldControl : LookupField {
        private TextBox m_tbx;
        private DropDownList m_dropList;

        protected DropDownList DropDownList {
            get { return this.m_dropList; }
        }

        protected TextBox TextBox {
            get { return this.m_tbx; }
        }

        public override object Value {
            set {
                base.Value = value;
            }
            get {
                // With a Trial license the getter returns ItemFieldValue, the value already stored
                // on the item, so edits made in the control are not reported; otherwise the base
                // value is used.
                if (((CommonLookupField)this.Field).ProductInfo.LicenseType == LicenseType.Trial) { return this.ItemFieldValue; }
                return base.Value;
            }
        }

        /// <summary>
        /// Searches only the direct children of container, not nested ones, and returns the first
        /// control of type T, or null when none matches.
        /// </summary>
        private T FindControlByType<T>(Control container) where T : Control {
            T result = default(T);

            for (int i = 0; i < container.Controls.Count; i++) {
                Control child = container.Controls[i];
                if (child is T) {
                    result = (T)child;
                    break;
                }
            }
            return result;
        }

        protected override void OnPreRender(EventArgs e) {
            base.OnPreRender(e);
            TryCatch.Run(() => {
                CommonLookupField commonLookupField = ((CommonLookupField)this.Field);

                if (m_tbx != null) {
                    m_tbx.Attributes["choices"] = Choices;
                } else if (m_dropList != null) {
                    // The selection is saved and cleared before rebinding, then restored by value.
                    // For example, if value 5 was selected and the new data still holds 5, that
                    // item is selected again; if 5 is gone, the list keeps the selection DataBind
                    // left.
                    string oldValue = m_dropList.SelectedValue;
                    if (m_dropList.SelectedItem != null) m_dropList.SelectedItem.Selected = false;

                    m_dropList.DataSource = commonLookupField.DataSource;
                    m_dropList.DataBind();
                    if (!string.IsNullOrEmpty(oldValue)) {
                        ListItem selItem = DropDownList.Items.FindByValue(oldValue);
                        if (selItem != null && !selItem.Selected) {
                            DropDownList.SelectedItem.Selected = false;
                            selItem.Selected = true;
                        }
                    }
                }
                EditLinkImpl command = new EditLinkImpl(this, m_dropList, m_tbx);
                command.OnPreRender();
            });
        }

        protected override void CreateChildControls() {
            base.CreateChildControls();
            TryCatch.Run(() => {
                // The drop-down is looked up only when no text box is found, so at most one of
                // m_tbx and m_dropList is set. OnLoad and OnPreRender choose their branch by this.
                m_tbx = FindControlByType<TextBox>(this);

                if (m_tbx == null) {
                    m_dropList = FindControlByType<DropDownList>(this);
                }

                if (m_tbx != null) {
                    // View state is turned off on whichever input was found. The drop-down's items
                    // are rebound from DataSource in OnPreRender on every request.
                    m_tbx.EnableViewState = false;
                }
                if (m_dropList != null) {
                    m_dropList.EnableViewState = false;
                }
            });
        }


        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            TryCatch.Run(() => {
                if (Page.IsPostBack) {
                    if (m_tbx != null && m_dropList == null) {
                        // On postback the text box's display text is restored from the item id
                        // posted in the form field named UniqueID plus "$Lookup". An empty,
                        // non-numeric, zero or negative id leaves the text unchanged.
                        string val = Page.Request.Form[UniqueID + "$Lookup"];
                        int itemId = -1;
                        if (!string.IsNullOrEmpty(val) && int.TryParse(val, out itemId)) {
                            if (itemId > 0) {
                                m_tbx.Text = this.GetItemTextFromDataSource(itemId);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Serializes every DataSource row as its text, a pipe, then its value, with pipes inside
        /// the text doubled and entries also separated by pipes. Rows ("A|B", 1) and ("C", 2) give
        /// "A||B|1|C|2". Returns an empty string when DataSource is null.
        /// </summary>
        private string Choices {
            get {
                var sb = new StringBuilder();
                bool first = true;
                var dt = ((CommonLookupField)this.Field).DataSource;
                if (dt != null) {
                    DataRowCollection rows = dt.Table.Rows;

                    foreach (DataRow dr in rows) {
                        string text = dr["TextField"] as string;
                        text = text.Replace("|", "||");
                        if (!first) {
                            sb.Append("|");
                        } else {
                            first = false;
                        }
                        sb.Append(text);
                        sb.AppendFormat("|{0}", dr["ValueField"]);
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Scans every row for a ValueField equal to itemId and returns that row's TextField. If
        /// several rows match, the last one wins; if none match, the result is an empty string.
        /// ValueField is cast to int, so rows must hold integer values.
        /// </summary>
        private string GetItemTextFromDataSource(int itemId) {
            string result = "";
            var dt = ((CommonLookupField)this.Field).DataSource;

            DataRowCollection rows = dt.Table.Rows;
            foreach (DataRow dr in rows) {
                var value = dr["ValueField"];
                if (value != null) {
                    var id = (int)value;
                    if (id == itemId) {
                        result = dr["TextField"] as string;
                    }
                }
            }
            return result;
        }

        protected override void Render(HtmlTextWriter writer) {
            TryCatch.Run(() => {
                // The id attribute is queued on the writer, so it is applied to the next tag the
                // writer begins.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
                // Rendering goes through LicenseUtility.Render with OwnRender as the callback, and
                // OwnRender calls the base LookupField rendering.
                LicenseUtility.Render(((CommonLookupField)this.Field).ProductInfo, OwnRender, writer, this, false);
            });
        }
        protected virtual void OwnRender(HtmlTextWriter writer) {
            base.Render(writer);
        }
    }

    public class CommonMultipleLookupFieldControl : MultipleLookupField {
        public override object Value {
            set {
                base.Value = value;
                // Setting the value rebuilds the picker so that its selected items follow the new
                // ItemIds.
                UpdatePicker();
            }
            get {
                if (((CommonLookupField)this.Field).ProductInfo.LicenseType == LicenseType.Trial) { return this.ItemFieldValue; }
                return base.Value;
            }
        }

        protected override void CreateChildControls() {
            base.CreateChildControls();
            TryCatch.Run(() => {
                UpdatePicker();
            });
        }
        protected override void Render(HtmlTextWriter writer) {
            TryCatch.Run(() => {
                LicenseUtility.Render(((CommonLookupField)this.Field).ProductInfo, OwnRender, writer, this, false);
            });
        }

        protected virtual void OwnRender(HtmlTextWriter writer) {
            base.Render(writer);
        }

        /// <summary>
        /// Refills the control named MultiLookupPicker from DataSource; nothing happens if that
        /// control or DataSource is missing.
        /// </summary>
        protected virtual void UpdatePicker() {
            var commonLookupField = ((CommonLookupField)this.Field);
            var lookupFieldValues = commonLookupField.DataSource;
            GroupedItemPicker itemPicker = this.TemplateContainer.FindControl("MultiLookupPicker") as GroupedItemPicker;

            if (itemPicker != null && lookupFieldValues != null) {
                itemPicker.Clear();
                var selectedIds = new Dictionary<int, string>(this.ItemIds.Count);

                IEnumerator enumerator = lookupFieldValues.GetEnumerator();
                while (enumerator.MoveNext()) {
                    DataRowView dataRowView = (DataRowView)enumerator.Current;
                    var valueId = (int)dataRowView["ValueField"];

                    var itemId = valueId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    string itemText = (string)dataRowView["TextField"];
                    // Rows with empty text are neither offered nor selected, even if their id is
                    // in ItemIds.
                    if (!string.IsNullOrEmpty(itemText)) {
                        if (commonLookupField.PrependId) {
                            // With PrependId on, the display text is combined with the id through
                            // the PrependIdFormat resource string.
                            itemText = SPResource.GetString("PrependIdFormat", new object[2] { itemId, itemText });
                        }

                        itemPicker.AddItem(itemId, itemText, " ", " ");

                        if (this.ItemIds.Contains(valueId)) {
                            selectedIds[valueId] = itemText;
                        }
                    }
                }

                // Selected items are added in ItemIds order rather than data-source order. The
                // dictionary supplies their display text, and ids not among the offered rows are
                // left out.
                for (int i = 0; i < this.ItemIds.Count; i++) {
                    int itemId = this.ItemIds[i];
                    if (selectedIds.ContainsKey(itemId)) {
                        itemPicker.AddSelectedItem(itemId.ToString(System.Globalization.CultureInfo.InvariantCulture), selectedIds[itemId]);
                    }
                }
            }
        }
    }
}

/*
 * Edits a lookup field value through a CommonLookupEntityEditor picker. CreateChildControls builds
 * the editor, configures it from the field's picker data and sets single or multiple selection
 * from AllowMultipleValues. The Value getter and setter both call EnsureChildControls first so the
 * editor exists. Values move between the editor's resolved entities and SPFieldLookupValue or
 * SPFieldLookupValueCollection objects in the "id;#text" lookup format. Validate adds a
 * required-field check after the base validation, and rendering passes through LicenseUtility.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common.Common;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using CysaRix.License;
using System.Diagnostics.CodeAnalysis;

namespace CysaRix.SharePoint.Common {
    public class CommonLookupFieldWithPicker : BaseFieldControl {
        CommonLookupEntityEditor lookupEditor;

        /// <summary>
        /// Does nothing in Display mode or when the control is already invalid. For a required
        /// field, a multi-value control fails when its value is null or empty. A single-value
        /// control fails when its value is null or has a LookupId of zero or less. Both cases set
        /// the MissingRequiredField message.
        /// </summary>
        public override void Validate() {
            if (ControlMode != SPControlMode.Display) {
                if (IsValid) {
                    base.Validate();

                    if (Field.Required) {
                        if (AllowMultipleValues) {
                            SPFieldLookupValueCollection multiValue = this.Value as SPFieldLookupValueCollection;
                            if (multiValue == null || ((List<SPFieldLookupValue>)multiValue).Count == 0) {
                                ErrorMessage = SPResource.GetString("MissingRequiredField", new object[0]);
                                IsValid = false;
                            }
                        } else {
                            SPFieldLookupValue singleValue = this.Value as SPFieldLookupValue;
                            if (singleValue == null || singleValue.LookupId <= 0) {
                                ErrorMessage = SPResource.GetString("MissingRequiredField", new object[0]);
                                IsValid = false;
                            }
                        }
                    }
                }
            }
        }

        public override object Value {
            get {
                // With a Trial license the stored ItemFieldValue is returned and the editor is not
                // read.
                if (((CommonLookupField)this.Field).ProductInfo.LicenseType == LicenseType.Trial) { return ItemFieldValue; }
                object value = null;
                EnsureChildControls();
                // Returns null when the editor was never created.
                if (lookupEditor == null) return (value);

                if (AllowMultipleValues) {
                    string lstValue = "";
                    ArrayList lstAdded = lookupEditor.ResolvedEntities;
                    if (lstAdded.Count > 0) {
                        IEnumerator enumerator = lstAdded.GetEnumerator();
                        while (enumerator.MoveNext()) {
                            PickerEntity current = (PickerEntity)enumerator.Current;
                            if (lstValue.Length > 0) {
                                lstValue = lstValue + ";#";
                            }

                            // Each resolved entity contributes its Key and Description as id and
                            // text, joined with ;# separators. Entities (3, "Alpha") and (7,
                            // "Beta") give "3;#Alpha;#7;#Beta". With no entities, an empty
                            // collection is returned.
                            lstValue = lstValue + current.Key + ";#" + current.Description;
                        }
                    }
                    if (!string.IsNullOrEmpty(lstValue)) {
                        return (new SPFieldLookupValueCollection(lstValue));
                    } else {
                        return (new SPFieldLookupValueCollection());
                    }
                } else {
                    string sValue = "";
                    ArrayList lst = lookupEditor.ResolvedEntities;
                    if (lst.Count > 0) {
                        // In single-value mode only the first resolved entity counts; with none, a
                        // default SPFieldLookupValue is returned.
                        PickerEntity entity = lst[0] as PickerEntity;
                        sValue = sValue + entity.Key + ";#" + entity.Description;
                    }

                    if (!string.IsNullOrEmpty(sValue)) {
                        return new SPFieldLookupValue(sValue);
                    } else {
                        return new SPFieldLookupValue();
                    }
                }
            }

            set {
                // Child controls are ensured first so the editor exists before entities are set on
                // it.
                EnsureChildControls();
                SetFieldControlValue(value);
            }
        }

        protected override void CreateChildControls() {
            base.CreateChildControls();
            TryCatch.Run(() => {
                HtmlInputHidden hiddenValue = new HtmlInputHidden();

                hiddenValue.ID = "HiddenLookupWithPickerValue";

                Controls.Add(hiddenValue);

                lookupEditor = new CommonLookupEntityEditor();
                lookupEditor.ID = "LookupWithPickerFld";
                lookupEditor.ValidatorEnabled = true;

                Controls.Add(lookupEditor);

                // Picker data is built from the field and handed to the editor as its custom
                // property.
                CommonLookupPickerData lookupData = ((CommonLookupField)GetBaseField()).ToPickerData();
                lookupEditor.SetCustomProperty(lookupData);

                if (AllowMultipleValues) {
                    lookupEditor.MultiSelect = true;
                } else {
                    lookupEditor.MultiSelect = false;
                }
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

        private bool AllowMultipleValues {
            get {
                return ((CommonLookupField)this.Field).AllowMultipleValues;
            }
        }

        /// <summary>
        /// Replaces the editor's entities with those matching the value's lookup ids, resolved
        /// through GetEntityById; ids the editor cannot resolve are skipped. A collection always
        /// updates the editor, even with an empty list. A single value updates it only when its id
        /// resolves, so an unresolved id or any other value type leaves the editor's entities
        /// cleared.
        /// </summary>
        protected void SetFieldControlValue(object value) {
            TryCatch.Run(() => {
                if (lookupEditor != null) {
                    ArrayList lst = new ArrayList();
                    lookupEditor.Entities.Clear();

                    if (value is SPFieldLookupValueCollection) {
                        SPFieldLookupValueCollection lookupValues = (value as SPFieldLookupValueCollection);
                        foreach (SPFieldLookupValue lookupVal in lookupValues) {

                            PickerEntity pickerEntity = lookupEditor.GetEntityById(lookupVal.LookupId);
                            if (pickerEntity != null) {
                                lst.Add(pickerEntity);
                            }
                        }
                        lookupEditor.UpdateEntities(lst);
                    } else if (value is SPFieldLookupValue) {
                        SPFieldLookupValue lookupVal = (value as SPFieldLookupValue);

                        PickerEntity pickerEntity = lookupEditor.GetEntityById(lookupVal.LookupId);
                        if (pickerEntity != null) {
                            lst.Add(pickerEntity);
                            lookupEditor.UpdateEntities(lst);
                        }
                    }
                }
            });
        }

        private SPField GetBaseField() {
            return base.Field;
        }
    }
}

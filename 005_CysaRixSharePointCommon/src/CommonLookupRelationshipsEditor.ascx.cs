/*
 * User control for the relationship part of a lookup column's edit page: whether the lookup is a
 * relationship, and its referential-integrity delete behavior. InitializeWithField stores the
 * field and, on first load or after a target list change, decides which of the two parts to show.
 * Those visibility flags live in ViewState, so they survive postbacks. GetDeleteBehaviorInternal
 * gives the checkbox states, taken from fldLookup on first load and from the posted form on
 * postback. OnSaveChange reads the posted EnforceRI, ChooseRelationshipDeleteBehavior and
 * IsRelationship values and writes them to the field, but only for the parts that are visible.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;



namespace CysaRix.SharePoint.Common
{
    public class CommonLookupRelationshipsEditor : System.Web.UI.UserControl
    {
        /// <summary>
        /// The behavior stays None unless EnforceRI was posted as "on" and the posted behavior is
        /// Cascade or Restrict. Enum.Parse is reached only for those two names.
        /// </summary>
        private void GetDeleteBehaviorFromRequestForm(out SPRelationshipDeleteBehavior deleteBehavior, out bool bRIEnforced)
        {
            deleteBehavior = SPRelationshipDeleteBehavior.None;
            bRIEnforced = false;
            string riEnforcedStr = Request.Form["EnforceRI"];
            string deleteBehaviorStr = Request.Form["ChooseRelationshipDeleteBehavior"];
            if (!string.IsNullOrEmpty(riEnforcedStr) && Utility.StsCompareStrings(riEnforcedStr, "on"))
            {
                bRIEnforced = true;
            }
            if (bRIEnforced && !string.IsNullOrEmpty(deleteBehaviorStr))
            {
                if (Utility.StsCompareStrings(deleteBehaviorStr, "Cascade") || Utility.StsCompareStrings(deleteBehaviorStr, "Restrict"))
                {
                    deleteBehavior = (SPRelationshipDeleteBehavior)Enum.Parse(typeof(SPRelationshipDeleteBehavior), deleteBehaviorStr);
                }
            }
        }

        /// <summary>
        /// Client id stored by InitializeWithField and exposed as a protected field.
        /// </summary>
        protected string m_allowMultiValClientId;

        /// <summary>
        /// On first load with a Cascade field, the result is EnforceRI true, Cascade true and
        /// Restrict false. With no field, the behavior counts as None: EnforceRI is false, Restrict
        /// is checked and IsRelationship is true. Restrict is checked whenever RI is not enforced,
        /// so the choice always has a default.
        /// </summary>
        protected void GetDeleteBehaviorInternal(out bool bCascadeDeleteChecked, out bool bRestrictDeleteChecked, out bool bEnforceRI, out bool bIsRelationship)
        {
            if (!this.Page.IsPostBack)
            {
                var deleteBehavior = (fldLookup == null) ? SPRelationshipDeleteBehavior.None : fldLookup.RelationshipDeleteBehavior;
                bEnforceRI = (deleteBehavior != SPRelationshipDeleteBehavior.None);
                bCascadeDeleteChecked = deleteBehavior == SPRelationshipDeleteBehavior.Cascade;
                bRestrictDeleteChecked = (deleteBehavior == SPRelationshipDeleteBehavior.Restrict || !bEnforceRI);
                bIsRelationship = (fldLookup == null ? true : fldLookup.IsRelationship);
            }
            else
            {
                string strRIEnforced = Request.Form["EnforceRI"];
                string strDeleteBehavior = Request.Form["ChooseRelationshipDeleteBehavior"];
                bEnforceRI = (!string.IsNullOrEmpty(strRIEnforced) && Utility.StsCompareStrings(strRIEnforced, "on")) ? true : false;
                bCascadeDeleteChecked = (!string.IsNullOrEmpty(strDeleteBehavior) && Utility.StsCompareStrings(strDeleteBehavior, "Cascade")) ? true : false;
                bRestrictDeleteChecked = (!string.IsNullOrEmpty(strDeleteBehavior) && Utility.StsCompareStrings(strDeleteBehavior, "Restrict")) ? true : false;
                if (!bEnforceRI)
                {
                    bRestrictDeleteChecked = true;
                }

                string strIsRelationship = Request.Form["IsRelationship"];
                bIsRelationship = (!string.IsNullOrEmpty(strIsRelationship) && Utility.StsCompareStrings(strIsRelationship, "on")) ? true : false;
            }
        }

        public void InitializeWithField(SPFieldLookup lookupField, string allowMultiValClientId, bool bTargetListChanged)
        {
            this.fldLookup = lookupField;
            this.m_allowMultiValClientId = allowMultiValClientId;
            // On other postbacks the visibility flags already in ViewState are kept.
            if (!this.Page.IsPostBack || bTargetListChanged)
            {
                this.inputSectionLookupRelationships.Visible = true;
                this.IsRIPanelVisible = true;
                this.IsRelationshipCheckboxVisible = true;
                // A hidden control, or a request without a current list, shows neither part.
                if (this.IsHidden || SPContext.Current.List == null)
                {
                    this.IsRIPanelVisible = false;
                    this.IsRelationshipCheckboxVisible = false;
                }
                else if (lookupField != null)
                {
                    if (!SPUtility.DoesFieldSupportIsRelationship(lookupField))
                    {
                        this.IsRelationshipCheckboxVisible = false;
                        this.IsRIPanelVisible = false;
                    }
                    // The RI panel is hidden when the lookup targets another web or when the field
                    // has CountRelated set.
                    if ((lookupField.LookupWebId != SPContext.Current.Web.ID) || lookupField.CountRelated)
                    {
                        this.IsRIPanelVisible = false;
                    }
                    // A field that is already a relationship gets no checkbox, so OnSaveChange
                    // leaves its IsRelationship as it is.
                    if (lookupField.IsRelationship)
                    {
                        this.IsRelationshipCheckboxVisible = false;
                    }
                }
                else
                {
                    // With no field, only the checkbox is hidden; the RI panel can still show.
                    this.IsRelationshipCheckboxVisible = false;
                }
                // The whole section is hidden when neither part is visible.
                if (!this.IsRelationshipCheckboxVisible && !this.IsRIPanelVisible)
                {
                    this.inputSectionLookupRelationships.Visible = false;
                }
            }
        }

        public void OnSaveChange(SPFieldLookup lookupField)
        {
            // When the section is hidden, the field is not changed at all.
            if (this.inputSectionLookupRelationships.Visible)
            {
                string isRelationshipStr = Request.Form["IsRelationship"];
                bool isRelationship = true;
                SPRelationshipDeleteBehavior deleteBehavior = SPRelationshipDeleteBehavior.None;
                bool riEnforced = false;
                if (this.IsRIPanelVisible)
                {
                    this.GetDeleteBehaviorFromRequestForm(out deleteBehavior, out riEnforced);
                    // Enforcing RI needs the lookup field to be indexed. Indexed fields in the
                    // current list are counted first, and an SPException is thrown when the count
                    // has reached SPFieldIndexCollection.Capacity, before Indexed is set.
                    if (riEnforced && !lookupField.Indexed)
                    {
                        int indexedCount = 0;
                        foreach (SPField field in SPContext.Current.List.Fields)
                        {
                            if (field.Indexed)
                            {
                                indexedCount++;
                            }
                        }
                        if (indexedCount >= SPFieldIndexCollection.Capacity)
                        {
                            throw new SPException(SPResource.GetString("TooManyIndexedFieldsFromFldEdit", new object[] { SPFieldIndexCollection.Capacity }));
                        }
                        lookupField.Indexed = true;
                    }
                    // Written whenever the panel is visible, so clearing EnforceRI resets the
                    // behavior to None.
                    lookupField.RelationshipDeleteBehavior = deleteBehavior;
                }
                if (this.IsRelationshipCheckboxVisible)
                {
                    if (!string.IsNullOrEmpty(isRelationshipStr) && Utility.StsCompareStrings(isRelationshipStr, "on"))
                    {
                        isRelationship = true;
                    }
                    else
                    {
                        isRelationship = false;
                    }
                    // A delete behavior other than None forces IsRelationship to true, even when
                    // the checkbox was left clear.
                    if (deleteBehavior != SPRelationshipDeleteBehavior.None)
                    {
                        isRelationship = true;
                    }
                    lookupField.IsRelationship = isRelationship;
                }
            }
        }

        public bool IsHidden
        {
            get
            {
                // A missing ViewState key reads as false; the same holds for the two visibility
                // flags below.
                return ((ViewState["IsHidden"] != null) && (bool)ViewState["IsHidden"]);
            }
            set
            {
                ViewState["IsHidden"] = value;
            }
        }

        protected bool IsRelationshipCheckboxVisible
        {
            get
            {
                return ((ViewState["IsRelationshipCheckboxVisible"] != null) && (bool)ViewState["IsRelationshipCheckboxVisible"]);
            }
            set
            {
                ViewState["IsRelationshipCheckboxVisible"] = value;
            }
        }

        protected bool IsRIPanelVisible
        {
            get
            {
                return ((ViewState["IsRIPanelVisible"] != null) && (bool)ViewState["IsRIPanelVisible"]);
            }
            set
            {
                ViewState["IsRIPanelVisible"] = value;
            }
        }

        protected Microsoft.SharePoint.SPFieldLookup fldLookup;
        protected Microsoft.SharePoint.WebControls.InputFormSection inputSectionLookupRelationships;
    }
}

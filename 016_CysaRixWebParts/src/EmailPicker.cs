/*
 * A SharePoint people editor extended to accept plain email addresses and to turn its resolved
 * entries into a flat list of addresses. ValidateEntity resolves typed text as an external address
 * when SelectionSet contains EmailAddress, and otherwise through the base people lookup.
 * EmailAddresses expands each resolved entity by its principal type: groups become member emails,
 * distribution lists become their members or their own address depending on web settings, and
 * users become their profile email, with stored or key addresses as fallback. The address list and
 * the web email settings are cached per instance after first use. Posted data has its
 * non-breaking-space entities removed before the base parser reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.WebParts.Resources.RunTime;

namespace CysaRix.WebParts
{
    public class EmailPicker : PeopleEditor
    {
        /// <summary>
        /// Loaded once by EnsureWebEmailSettings and reused for every distribution list in the same
        /// request.
        /// </summary>
        WebEmailSettings _settings;
        /// <summary>
        /// Filled by the first EmailAddresses read; because that property passes force as false,
        /// later reads return the same list even if the entities change.
        /// </summary>
        List<string> _emails;
        /// <summary>
        /// EntityData key under which external entries store their address; it is read back for
        /// distribution lists and other entities.
        /// </summary>
        static string KEY_Email = "Email";

        public EmailPicker()
        {
            // allows unlimited number of people/email to be selected
            this.MaximumEntities = 0;
        }

        public List<string> EmailAddresses { get { return this.GetEmailAddresses(false); } }
        public bool AllowExternalEmails { get { return this.GetAllowExternalEmails(); } }

        /// <summary>
        /// Returns the keys of resolved entities only, skipping entries that are not PickerEntity
        /// or have an empty key.
        /// </summary>
        public List<string> Keys
        {
            get
            {
                List<string> keys = new List<string>();
                TryCatch.Run(delegate 
                {
                ArrayList entities = this.ResolvedEntities;
                for (int i = 0; i < entities.Count; i++)
                {
                    PickerEntity entity = entities[i] as PickerEntity;
                    if (entity != null && !string.IsNullOrEmpty(entity.Key)) { keys.Add(entity.Key); }
                }
                });
                return keys;
            }
            // Replaces all current entities with new PickerEntity objects that carry only a key; a
            // null value leaves the editor empty.
            set
            {
                TryCatch.Run(delegate 
                {
                ArrayList entities = new ArrayList();
                this.Entities.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        string key = value[i];
                        PickerEntity entity = new PickerEntity();
                        entity.Key = key;
                        entities.Add(entity);
                    }
                }
                this.UpdateEntities(entities);
                });
            }
        }

        /// <summary>
        /// validEntity starts as null and is returned unchanged if the delegate assigns nothing.
        /// </summary>
        public override PickerEntity ValidateEntity(PickerEntity entity)
        {
            PickerEntity validEntity = null;
            TryCatch.Run(delegate 
            {

            string input = entity.Key;
            if (this.AllowExternalEmails && Utility.Email.IsEmailAdress(input))
            {
                // create email entity
                validEntity = new PickerEntity { Key = input, DisplayText = input, Description = input }; ;
                validEntity.EntityData[KEY_Email] = input;
                validEntity.IsResolved = true;
                // Leaves only the delegate, skipping the base lookup for external addresses.
                return;
            }

            // create "common" sharepoint entity
            validEntity = base.ValidateEntity(entity);
            });

            return validEntity;
        }
        protected override void OnInit(EventArgs e)
        {
            // Cleared before base initialisation; while it stays empty, AllowExternalEmails
            // returns false.
            this.SelectionSet = ""; // disable any standard selection within peopleeditor
            base.OnInit(e);
            this.CssClass = "ab-emailpeopleeditor";

            this.PlaceButtonsUnderEntityEditor = false;
            this.MultiSelect = true;
            this.Style[System.Web.UI.HtmlTextWriterStyle.Width] = "100%";
        }

        /// <summary>
        /// Reads the editor's hidden span data, removes non-breaking-space entities, and passes the
        /// result to the base editor's own parser.
        /// </summary>
        public override bool LoadPostData(string postDataKey, NameValueCollection values)
        {
            this.EnsureChildControls();
            System.Web.UI.HtmlControls.HtmlInputHidden hiddenSpanData = this.FindControl("hiddenSpanData") as System.Web.UI.HtmlControls.HtmlInputHidden;
            string newValue = StrEatUpNbsp(hiddenSpanData.Value);
            // ParseSpanData is a non-public instance method of EntityEditor reached through
            // reflection; its boolean result becomes IsChanged and the postback return value.
            var method = typeof(EntityEditor).GetMethod("ParseSpanData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            object obj = method.Invoke(this, new object[] { newValue });
            this.IsChanged = (bool)obj;
            return this.IsChanged;

        }

        /// <summary>
        /// The entry box starts one row high.
        /// </summary>
        protected override int DefaultRows { get { return 1; } }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(delegate 
            {

            System.Web.UI.WebControls.Table outerTable = this.TableLayout;
            // Under SharePoint 2010 the first layout cell is widened to 99% so the input box fills
            // the row.
            if (outerTable != null && Utility.IsSharePoint2010)
            {
                var firstCell = outerTable.Rows[0].Cells[0];
                firstCell.Width = System.Web.UI.WebControls.Unit.Percentage(99); // 99%
            }
            });
        }

        /// <summary>
        /// Longer forms ending in ";" or "," are replaced before the bare "&amp;nbsp" and
        /// "&amp;#160", so no stray punctuation is left. Example: "a&amp;nbsp;b" becomes "a b", or
        /// "ab" under SharePoint 2010. Null and empty input are returned unchanged.
        /// </summary>
        private static string StrEatUpNbsp(string strIn)
        {
            string engulfer = Utility.IsSharePoint2010 ? "" : " ";
            if (!string.IsNullOrEmpty(strIn))
            {
                return strIn.Replace("&nbsp;", engulfer).Replace("&#160;", engulfer).Replace("&nbsp,", engulfer).Replace("&#160,", engulfer).Replace("&nbsp", engulfer).Replace("&#160", engulfer);
            }
            return strIn;
        }



        /// <summary>
        /// Rebuilds the cache only when it is empty or force is true; each resolved entity may add
        /// zero, one or many addresses, and duplicates are not removed.
        /// </summary>
        List<string> GetEmailAddresses(bool force)
        {
            if (this._emails == null || force)
            {
                this._emails = new List<string>();
                TryCatch.Run(delegate 
                {

                // add values from people picker
                SPWeb web = SPContext.Current.Web;
                ArrayList entities = this.ResolvedEntities;
                for (int i = 0; i < entities.Count; i++)
                {
                    PickerEntity entity = entities[i] as PickerEntity;
                    if (entity != null && !string.IsNullOrEmpty(entity.Key))
                    {
                        string key = entity.Key;
                        {
                            // PrincipalType, stored in the entity data, selects the expansion
                            // branch; a missing value falls through to the last branch.
                            string entityType = entity.EntityData["PrincipalType"] as string;
                            if (!string.IsNullOrEmpty(entityType)
                                && (entityType.Equals("SharePointGroup", StringComparison.InvariantCultureIgnoreCase))) // SharePoint groups
                            {
                                List<string> groupEmails = this.GetGroupEmailAdresses(web, key);
                                this._emails.AddRange(groupEmails);
                            }
                            else if (string.Equals(entityType, "DistributionList", StringComparison.InvariantCultureIgnoreCase)
                                    || string.Equals(entity.EntityType, "DL", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Distribution lists are matched either by PrincipalType
                                // "DistributionList" or by entity type "DL".
                                WebEmailSettings settings = this.EnsureWebEmailSettings(web, false);
                                bool emailLoaded = false;
                                // In member mode, expansion is tried first; a false success flag
                                // or an exception leaves emailLoaded false, so the list's own
                                // address is used.
                                if (settings.EmailToDL == WebEmailSettings.ESendEmailToDLMode.DlMembers)
                                {
                                    bool success;
                                    TryCatch.RunWithoutException(delegate
                                    {
                                        List<string> dlMembers = settings.GetDLMembersEmails(entity.Key, out success);
                                        if (success)
                                        {
                                            this._emails.AddRange(dlMembers);
                                            emailLoaded = true;
                                        }
                                    });
                                }

                                if (!emailLoaded) // use DL itself
                                {
                                    // The list's own address is taken from the stored Email entry,
                                    // or from the key when the key is itself an address.
                                    string eml = entity.EntityData[KEY_Email] as string;
                                    if (string.IsNullOrEmpty(eml) && Utility.Email.IsEmailAdress(entity.Key)) { eml = entity.Key; }
                                    if (!string.IsNullOrEmpty(eml)) { this._emails.Add(eml); }
                                }
                            }
                            else
                            {
                                string curEmail = "";
                                if (!string.IsNullOrEmpty(entityType)
                                    && (entityType.Equals("User", StringComparison.InvariantCultureIgnoreCase))) // users
                                {
                                    curEmail = GetUserEmailAdress(web, key);
                                }
                                if (string.IsNullOrEmpty(curEmail)) { curEmail = entity.EntityData[KEY_Email] as string; } // from entity

                                if (string.IsNullOrEmpty(curEmail) && Utility.Email.IsEmailAdress(entity.Key)) { curEmail = entity.Key; }
                                if (!string.IsNullOrEmpty(curEmail)) { this._emails.Add(curEmail); }
                            }
                        }
                    }
                }

                });
            }

            return this._emails;
        } // GetEmailAddresses(force)


        /// <summary>
        /// Any exception during the lookup is caught, leaving the result as an empty string.
        /// </summary>
        string GetUserEmailAdress(SPWeb web, string userLogin)
        {
            string email = "";
            SPUser user = null;

            try
            {
                user = web.AllUsers[userLogin];
            }
            catch { }
            // email
            if (user != null) { email = user.Email; }

            return email;
        }

        List<string> GetGroupEmailAdresses(SPWeb web, string groupName)
        {
            List<string> emails = new List<string>();

            SPGroup group = CysaRix.SharePoint.Common.Utility.GetGroupByName(web, groupName);
            if (group != null)
            {
                // When the current user cannot view the membership, the group is looked up again
                // by name inside an elevated web and read there. If it is missing there, the
                // result stays empty.
                if (group.CanCurrentUserViewMembership)
                {
                    emails = this.GetGroupEmailAdresses(group);
                }
                else
                {
                    SecurityUtility.RunWithElevatedPrivileges(web, (SPWeb _web) =>
                    {
                        SPGroup grp2 = CysaRix.SharePoint.Common.Utility.GetGroupByName(_web, groupName);
                        if (grp2 != null)
                        {
                            emails = this.GetGroupEmailAdresses(grp2);
                        }
                    });
                }
            } // if

            return emails;

        } // GetGroupEmailAdresses

        /// <summary>
        /// Returns only the users that have a non-empty email, in collection order.
        /// </summary>
        List<string> GetGroupEmailAdresses(SPGroup group)
        {
            List<string> emails = new List<string>();

            // parse users
            SPUserCollection users = group.Users;
            for (int j = 0; j < users.Count; j++)
            {
                SPUser user = users[j];


                string email = user.Email;
                if (!string.IsNullOrEmpty(email))
                {
                    emails.Add(email);
                }

            } // foreach(users)

            return emails;
        }

        /// <summary>
        /// Splits SelectionSet on commas and compares each part case-insensitively without
        /// trimming. "User,SPGroup,DL,EmailAddress" gives true, but "User, EmailAddress" gives
        /// false because of the leading space.
        /// </summary>
        bool GetAllowExternalEmails()
        {
            bool res = false;
            TryCatch.Run(delegate { 
            string selection = this.SelectionSet;
            if (!string.IsNullOrEmpty(selection))
            {
                foreach (string selKey in this.SelectionSet.Split(','))
                {
                    if (!string.IsNullOrEmpty(selKey) && selKey.Equals("EmailAddress", StringComparison.InvariantCultureIgnoreCase))
                    {
                        res = true;
                        break;
                    }
                }
            }
            });

            return res;
        }

        /// <summary>
        /// Returns the cached settings unless none are loaded yet or force is true.
        /// </summary>
        WebEmailSettings EnsureWebEmailSettings(SPWeb web, bool force)
        {
            if (this._settings == null || force)
            {
                this._settings = WebEmailSettings.GetCurrent(web);
            }

            return this._settings;
        }

    } // class
}

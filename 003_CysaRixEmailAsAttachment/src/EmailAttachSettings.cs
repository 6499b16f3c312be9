/*
 * Stores one list's settings for the email-as-attachment actions and saves them as a single named
 * property set on that list through ListPropertySaver. LoadSettings reads the stored object or
 * falls back to defaults, and binds the list in both cases so Save writes back to the same list.
 */
using System.Collections.Generic;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using CysaRix.EmailAsAttachment;

namespace CysaRix.EmailAsAttachment
{
    public class EmailAttachSettings
    {
        private List<string> _senderAccounts;
        private SPList _list;

        /// <summary>
        /// Null means the check has not run yet; EnsureEmailPermissions fills it once, and later
        /// calls reuse it unless force is passed.
        /// </summary>
        private bool? _doesUserHavePermissions = null;

        public EmailAttachSettings()
        {
            // The feature starts off, but all six display switches start on, so enabling it on a
            // list shows every action until an admin turns some off.
            Enabled = false;
            ShowOnItemEditMenu = true;
            ShowOnListViewRibbon = true;
            ShowZipOnItemEditMenu = true;
            ShowZipOnListViewRibbon = true;
            ShowZipDownloadOnItemEditMenu = true;
            ShowZipDownloadOnListViewRibbon = true;
        }

        public EmailAttachSettings(SPList list)
            : this()
        {
            _list = list;
        }

        public bool Enabled { get; set; }

        public bool ShowOnItemEditMenu { get; set; }


        public bool ShowOnListViewRibbon { get; set; }

        public bool ShowZipOnItemEditMenu { get; set; }

        public bool ShowZipOnListViewRibbon { get; set; }

        public bool ShowZipDownloadOnItemEditMenu { get; set; }

        public bool ShowZipDownloadOnListViewRibbon { get; set; }

        public void Save()
        {
            // The key and the flag must match the ones in LoadSettings, or saved settings would
            // not be found again.
            ListPropertySaver.SaveSettings(this, typeof(EmailAttachSettings), this._list, "emailattachmentsettings", false);
        }

        public static EmailAttachSettings LoadSettings(SPList list)
        {
            EmailAttachSettings settings = ListPropertySaver.LoadSettings<EmailAttachSettings>(list, typeof(EmailAttachSettings), "emailattachmentsettings", false);

            if (settings != null)
            {
                // Save depends on _list, so the loaded instance is bound to the list it was read
                // from.
                settings._list = list;
            }
            else
            {
                settings = new EmailAttachSettings(list);
            }

            return settings;
        }

        public bool DoesUserHavePermissionsToSendEmail()
        {
            return DoesUserHavePermissionsToSendEmail(false);
        }

        public bool DoesUserHavePermissionsToSendEmail(bool force)
        {
            EnsureEmailPermissions(force);
            return _doesUserHavePermissions.Value;
        }

        private void EnsureEmailPermissions(bool force)
        {
            if (force || !_doesUserHavePermissions.HasValue)
            {
                // With this code the cached answer is always true, whether or not force is passed.
                _doesUserHavePermissions = true;
            }
        }
    }
}

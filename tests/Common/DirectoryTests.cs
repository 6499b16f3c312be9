/*
 * Tests password expiry, user and group membership, distribution-list expansion and an encrypted
 * stored admin password against a directory read from an XML file. Each test instance copies
 * Common/directory.xml to its own temporary file, sets the maximum password age, backdates kim's
 * password by just under 40 days, and points the process-wide DirectoryFile variable at the copy.
 * SignIn replaces the current HTTP user, which the expiry and membership helpers read. Dispose
 * restores the variable's earlier value, deletes the copy and disposes the farm, and that order
 * lets the next test start from the same state.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.AD;
using CysaRix.Tests.Helpers;
using Microsoft.SharePoint;
using Xunit;

namespace CysaRix.Tests.Common
{
    /// <summary>005's Active Directory jobs on the directory stand-in, with the directory of Common/directory.xml.</summary>
    public class DirectoryTests : IDisposable
    {
        private const string Admin = "TESTDOM\\dcadmin";
        private const string AdminPassword = "Adm1n!pass";

        private readonly TestFarm _farm = new TestFarm();
        /// <summary>
        /// Saved so Dispose can put the variable back, since changing it affects the whole process.
        /// </summary>
        private readonly string _previousFile = Environment.GetEnvironmentVariable("DirectoryFile");
        /// <summary>
        /// A fresh GUID per instance keeps each test's copy apart from every other's.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "cysarix-directory-" + Guid.NewGuid().ToString("N") + ".xml");

        public DirectoryTests()
        {
            // With 42 days allowed and kim's password about 40 days old, kim has 2 days left.
            UseDirectory("42");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DirectoryFile", _previousFile);
            File.Delete(_file);
            _farm.Dispose();
        }

        /// <summary>The test directory with this maximum password age (days), kim's password set 40 days ago.</summary>
        private void UseDirectory(string maxPwdAge)
        {
            XDocument directory = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Common", "directory.xml"));
            directory.Root.SetAttributeValue("MaxPwdAge", maxPwdAge);
            // A few minutes short of 40 days: days left are whole days, so exactly 40 would read 1.
            DateTime set = DateTime.UtcNow.AddDays(-40).AddMinutes(5);
            foreach (XElement user in directory.Root.Elements("User"))
            {
                if ((string)user.Attribute("Account") == "TESTDOM\\kim")
                {
                    // Written as UTC in XML date form, the format the directory file's other dates
                    // use.
                    user.SetAttributeValue("PasswordLastSet", XmlConvert.ToString(set, XmlDateTimeSerializationMode.Utc));
                }
            }
            directory.Save(_file);
            // Set only after Save, so the variable never points at a file that is still being
            // written.
            Environment.SetEnvironmentVariable("DirectoryFile", _file);
        }

        private static void SignIn(string login)
        {
            // The identity has no roles, so membership can only come from the groups being tested.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(login, "CysaRix"), new string[0]);
        }

        public class StoredAccount : WebCustomSettings<StoredAccount>
        {
            protected override string KEY { get { return "_Test_Directory_"; } }

            protected override Dictionary<string, string> DefaultValues
            {
                get { return new Dictionary<string, string> { { "AdminName", "" }, { "AdminPassword", "" } }; }
            }

            public string AdminName
            {
                get { return GetPropertyValue("AdminName"); }
                set { SetPropertyValue("AdminName", value); }
            }

            /// <summary>Kept encrypted, as 016's and 017's settings keep theirs.</summary>
            public string AdminPassword
            {
                get
                {
                    string pass = GetPropertyValue("AdminPassword");
                    // An empty or null value is returned as it is, so the empty default never
                    // reaches Decrypt.
                    return string.IsNullOrEmpty(pass) ? pass : ADSecureString.Decrypt(pass);
                }
                set { SetPropertyValue("AdminPassword", string.IsNullOrEmpty(value) ? value : ADSecureString.Encrypt(value)); }
            }
        }

        [Fact]
        public void PasswordExpiryOfTheSignedInUserFollowsTheDomainPolicy()
        {
            SignIn("TESTDOM\\kim");
            // Expiry is set date + 42 days = now + 2 days + 5 minutes, and whole days left gives
            // 2. The NetBIOS name here and the DNS name below both reach the same domain.
            Assert.Equal(2, ADHelper.GetPasswordExpirationDaysLeft("TESTDOM", Admin, AdminPassword));
            DateTime? expires = ADHelper.GetPasswordExpirationDate("testdom.example", Admin, AdminPassword);
            // The same arithmetic without rounding: 2 days plus up to 5 minutes from now.
            Assert.InRange(expires.Value, DateTime.UtcNow.AddDays(2), DateTime.UtcNow.AddDays(2).AddMinutes(5));
            // A wrong password and an unknown domain both give null instead of throwing.
            Assert.Null(ADHelper.GetPasswordExpirationDaysLeft("TESTDOM", Admin, "wrong"));
            Assert.Null(ADHelper.GetPasswordExpirationDaysLeft("OTHERDOM", Admin, AdminPassword));

            SignIn("TESTDOM\\lee");
            Assert.Null(ADHelper.GetPasswordExpirationDaysLeft("TESTDOM", Admin, AdminPassword));
            SignIn("TESTDOM\\nobody");
            // A login that is not in the directory also gives null.
            Assert.Null(ADHelper.GetPasswordExpirationDaysLeft("TESTDOM", Admin, AdminPassword));

            // With a maximum age of 0 no count is returned, even for kim.
            UseDirectory("0");
            SignIn("TESTDOM\\kim");
            Assert.Null(ADHelper.GetPasswordExpirationDaysLeft("TESTDOM", Admin, AdminPassword));
        }

        [Fact]
        public void UsersBelongToSharePointAndDirectoryGroupsAndDistributionListsExpandToTheirMembersAddresses()
        {
            // Mono's GAC holds a System.DirectoryServices of its own (signed); the stand-in's is not signed.
            Assert.Empty(typeof(DirectoryEntry).Assembly.GetName().GetPublicKeyToken());
            SPWeb web = _farm.Web;
            SignIn("TESTDOM\\kim");
            // Only kim is added to the new Reviewers group.
            web.SiteGroups.Add("Reviewers", web.CurrentUser, web.EnsureUser("TESTDOM\\kim"), "");

            Assert.Equal(UserIncludedType.InGroup, Utility.User.GetUserIncludedType("TESTDOM\\kim", new List<string> { "Reviewers" }, web));
            Assert.Equal(UserIncludedType.InGroup, Utility.User.GetUserIncludedType("TESTDOM\\kim", new List<string> { "TESTDOM\\Engineers" }, web));
            // One matching group is enough: lee is not in Reviewers, so this result rests on
            // Support.
            Assert.Equal(UserIncludedType.InGroup, Utility.User.GetUserIncludedType("TESTDOM\\lee", new List<string> { "Reviewers", "Support" }, web));
            Assert.Equal(UserIncludedType.None, Utility.User.GetUserIncludedType("TESTDOM\\lee", new List<string> { "Reviewers", "TESTDOM\\Engineers" }, web));
            // It differs from kim's Engineers call above only by the false argument, and the
            // result drops to None.
            Assert.Equal(UserIncludedType.None, Utility.User.GetUserIncludedType("TESTDOM\\kim", new List<string> { "TESTDOM\\Engineers" }, web, false));

            // What 016's e-mail picker does with a distribution list: its members' addresses, nested groups included.
            List<string> addresses = new List<string>();
            // The context is disposed at the end of the block, after the members have been read.
            using (PrincipalContext context = ADHelper.CreateAdminPrincipal("TESTDOM", Admin, AdminPassword))
            {
                Assert.True(ADHelper.ValidatePrincipal(context));
                GroupPrincipal list = GroupPrincipal.FindByIdentity(context, "TESTDOM\\Newsletter");
                // Passing true expands nested groups, so members of groups inside the list are
                // included.
                foreach (Principal member in list.GetMembers(true))
                {
                    addresses.Add(((UserPrincipal)member).EmailAddress);
                }
            }
            // Sorted because the order of returned members is not fixed.
            addresses.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { "kim@testdom.example", "lee@testdom.example" }, addresses);
        }

        [Fact]
        public void AStoredAdminPasswordIsKeptEncryptedAndReadBackDecrypted()
        {
            StoredAccount settings = StoredAccount.GetCurrent(_farm.Web);
            settings.AdminName = Admin;
            settings.AdminPassword = AdminPassword;
            // Saved as a site manager's page would; the test's request has no signed-in user, so elevated.
            SPSecurity.RunWithElevatedPrivileges(() => settings.Save(_farm.Web));

            _farm.Restart();
            // The raw value sits under KEY plus the property name,
            // "_Test_Directory_AdminPassword".
            string stored = _farm.Web.Properties["_Test_Directory_AdminPassword"];
            Assert.NotEqual(AdminPassword, stored);
            StoredAccount loaded = StoredAccount.GetCurrent(_farm.Web);
            Assert.Equal(AdminPassword, loaded.AdminPassword);
            // The decrypted value still signs in, so the round trip kept the password intact.
            using (PrincipalContext context = ADHelper.CreateAdminPrincipal("TESTDOM", loaded.AdminName, loaded.AdminPassword))
            {
                Assert.True(ADHelper.ValidatePrincipal(context));
            }
        }
    }
}

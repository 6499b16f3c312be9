// Stand-in for a web application's settings: outgoing e-mail (kept in its property bag), blocked
// file extensions, web.config modifications and the IIS site (the host's site folder).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    public partial class SPWebApplication
    {
        private readonly Collection<SPWebConfigModification> _webConfigModifications = new Collection<SPWebConfigModification>();
        private readonly Collection<string> _blockedFileExtensions = new Collection<string> { "exe", "bat", "cmd", "com", "dll", "vbs", "ps1", "msi", "asmx", "ashx" };

        public SPPersistedObject Parent { get { return _service; } }

        /// <summary>The outgoing mail server, from the property bag (set with UpdateMailSettings).</summary>
        public SPOutboundMailServiceInstance OutboundMailServiceInstance
        {
            get
            {
                string server = Properties["OutboundMailServer"] as string;
                return string.IsNullOrEmpty(server) ? null : new SPOutboundMailServiceInstance(server);
            }
        }

        public string OutboundMailSenderAddress { get { return Properties["OutboundMailSenderAddress"] as string; } }

        public string OutboundMailReplyToAddress { get { return Properties["OutboundMailReplyToAddress"] as string; } }

        public int OutboundMailCodePage
        {
            get { object codePage = Properties["OutboundMailCodePage"]; return codePage == null ? 65001 : Convert.ToInt32(codePage, CultureInfo.InvariantCulture); }
        }

        public void UpdateMailSettings(string smtpServer, string fromAddress, string replyToAddress, int codePage)
        {
            Properties["OutboundMailServer"] = smtpServer;
            Properties["OutboundMailSenderAddress"] = fromAddress;
            Properties["OutboundMailReplyToAddress"] = replyToAddress;
            Properties["OutboundMailCodePage"] = codePage;
            Update();
        }

        public Collection<string> BlockedFileExtensions { get { return _blockedFileExtensions; } }

        /// <summary>
        /// This is always false and has no setter in this stub. In SharePoint it is a settable
        /// property that holds the web application's configured value.
        /// </summary>
        public bool DocumentConversionsEnabled { get { return false; } }

        /// <summary>
        /// This stub returns a new empty list on every call, so anything added to it is lost.
        /// </summary>
        public ICollection<object> DocumentConverters { get { return new List<object>(); } }

        public Collection<SPWebConfigModification> WebConfigModifications { get { return _webConfigModifications; } }

        /// <summary>Stand-in only: the folder of the site the host serves for this web application.</summary>
        public static string SiteFolder { get; set; }

        public Dictionary<SPUrlZone, SPIisSettings> IisSettings
        {
            get
            {
                Dictionary<SPUrlZone, SPIisSettings> settings = new Dictionary<SPUrlZone, SPIisSettings>();
                if (!string.IsNullOrEmpty(SiteFolder))
                {
                    settings[SPUrlZone.Default] = new SPIisSettings(new DirectoryInfo(SiteFolder));
                }
                return settings;
            }
        }

        /// <summary>
        /// This stub returns null for any zone that has no settings of its own. SharePoint instead
        /// falls back to the Default zone's settings.
        /// </summary>
        public SPIisSettings GetIisSettingsWithFallback(SPUrlZone zone)
        {
            SPIisSettings settings;
            return IisSettings.TryGetValue(zone, out settings) ? settings : null;
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        internal SPAdministrationWebApplication(SPWebService service, string name, Uri url, Guid id) : base(service, name, url, id)
        {
        }

        /// <summary>Central Administration's web application.</summary>
        public static SPAdministrationWebApplication Local
        {
            get
            {
                foreach (SPWebApplication app in SPWebService.AdministrationService.WebApplications)
                {
                    return (SPAdministrationWebApplication)app;
                }
                return null;
            }
        }
    }

    public class SPServer : SPPersistedObject
    {
        private static readonly SPServer s_local = new SPServer(Environment.MachineName, new Guid("0b5f4d1e-8a3c-4f2e-9d6b-7c1a2e3f4a5b"));

        internal SPServer(string address, Guid id) : base(address, id)
        {
            Address = address;
        }

        public static SPServer Local { get { return s_local; } }

        public string Address { get; private set; }
    }

    public class SPOutboundMailServiceInstance
    {
        internal SPOutboundMailServiceInstance(string server)
        {
            Server = new SPServer(server, Guid.Empty);
        }

        public SPServer Server { get; private set; }
    }

    public partial class SPIisSettings
    {
        internal SPIisSettings(DirectoryInfo path)
        {
            Path = path;
        }

        public DirectoryInfo Path { get; private set; }

        /// <summary>
        /// This is always false in this stub. In SharePoint, this and UseClaimsAuthentication
        /// reflect the zone's configured authentication.
        /// </summary>
        public bool UseFormsClaimsAuthenticationProvider { get { return false; } }

        public bool UseClaimsAuthentication { get { return false; } }
    }

    public sealed class SPWebConfigModification
    {
        public enum SPWebConfigModificationType { EnsureChildNode = 0, EnsureAttribute = 1, EnsureSection = 2 }

        public SPWebConfigModification()
        {
        }

        public SPWebConfigModification(string name, string xpath)
        {
            Name = name;
            Path = xpath;
        }

        public string Name { get; set; }

        public string Path { get; set; }

        public string Owner { get; set; }

        public uint Sequence { get; set; }

        public SPWebConfigModificationType Type { get; set; }

        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            SPWebConfigModification other = obj as SPWebConfigModification;
            return other != null && other.Name == Name && other.Path == Path && other.Owner == Owner && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ (Path ?? string.Empty).GetHashCode();
        }
    }

}

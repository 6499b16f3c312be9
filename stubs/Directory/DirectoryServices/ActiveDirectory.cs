// Stand-in for System.DirectoryServices.ActiveDirectory's DirectoryContext and Domain (which Mono
// declares but does not implement), on the directory file (DirectoryStore.cs): GetDomain binds to
// the domain of the context's account (else the machine's) with the context's credentials, and
// the domain's entry is the LDAP entry of its root, bound with the same credentials.
using System.Runtime.InteropServices;
using System.Security.Authentication;

namespace System.DirectoryServices.ActiveDirectory
{
    public enum DirectoryContextType
    {
        Domain = 0,
        Forest = 1,
        DirectoryServer = 2,
        ConfigurationSet = 3,
        ApplicationPartition = 4
    }

    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType, string username, string password)
        {
            ContextType = contextType;
            UserName = username;
            Password = password;
        }

        internal DirectoryContextType ContextType { get; private set; }

        internal string UserName { get; private set; }

        internal string Password { get; private set; }
    }

    public class Domain : IDisposable
    {
        private readonly string _dnsName;
        private readonly string _rootDn;
        private readonly string _username;
        private readonly string _password;

        private Domain(DirectoryStore store, DirectoryContext context)
        {
            _dnsName = store.DnsName;
            _rootDn = store.Root.DistinguishedName;
            _username = context.UserName;
            _password = context.Password;
        }

        public static Domain GetDomain(DirectoryContext context)
        {
            if (context.ContextType != DirectoryContextType.Domain)
            {
                throw new NotSupportedException("The stand-in finds domains only.");
            }
            try
            {
                // The context names no domain: the account's ("DOMAIN\account"), else the machine's.
                string user = context.UserName;
                string name = user != null && user.IndexOf('\\') > 0 ? user.Substring(0, user.IndexOf('\\')) : null;
                return new Domain(DirectoryStore.Bind(name, context.UserName, context.Password), context);
            }
            catch (COMException e)
            {
                if (e.ErrorCode == DirectoryStore.LogonFailure)
                {
                    throw new AuthenticationException(e.Message, e);
                }
                throw new ActiveDirectoryObjectNotFoundException("The specified domain does not exist or cannot be contacted.", e);
            }
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry("LDAP://" + _dnsName + "/" + _rootDn, _username, _password);
        }

        public void Dispose()
        {
        }
    }

    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

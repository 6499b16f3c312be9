// Stand-in for System.DirectoryServices.AccountManagement's PrincipalContext (Mono has no such
// assembly), on the directory stand-in: a domain context binds to the domain named (null: the
// account's, else the machine's) with the context's account (null: the process's own) each time
// it is used, as a fresh LDAP bind would; an unknown domain gives PrincipalServerDownException,
// wrong or refused credentials an AuthenticationException. A container limits the principals
// found to the objects under that distinguished name.
using System.Runtime.InteropServices;
using System.Security.Authentication;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2
    }

    [Flags]
    public enum ContextOptions
    {
        Negotiate = 1,
        SimpleBind = 2,
        SecureSocketLayer = 4,
        Signing = 8,
        Sealing = 16,
        ServerBind = 32
    }

    public class PrincipalContext : IDisposable
    {
        private readonly string _name;
        private readonly string _container;
        private bool _disposed;

        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options)
            : this(contextType, name, container, options, null, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
        {
            if (contextType != ContextType.Domain)
            {
                throw new NotSupportedException("The stand-in has domain contexts only.");
            }
            _name = name;
            _container = container;
            UserName = userName;
            Password = password;
        }

        internal string UserName { get; private set; }

        internal string Password { get; private set; }

        /// <summary>The server bound to: the domain's DNS name, which its controller answers for.</summary>
        public string ConnectedServer
        {
            get { return Bind().DnsName; }
        }

        internal DirectoryStore Bind()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            string domain = _name;
            if (domain == null && UserName != null && UserName.IndexOf('\\') > 0)
            {
                domain = UserName.Substring(0, UserName.IndexOf('\\'));
            }
            try
            {
                return DirectoryStore.Bind(domain, UserName, Password);
            }
            catch (COMException e)
            {
                if (e.ErrorCode == DirectoryStore.LogonFailure)
                {
                    throw new AuthenticationException(e.Message, e);
                }
                throw new PrincipalServerDownException("The server could not be contacted.", e);
            }
        }

        /// <summary>The user or group an identity names in this context's container; null if none.</summary>
        internal DirectoryNode Find(string identityValue, string objectClass)
        {
            DirectoryNode node = Bind().FindAccount(identityValue, objectClass);
            bool inContainer = node != null && (_container == null
                || node.DistinguishedName.EndsWith("," + _container.Replace(", ", ","), StringComparison.OrdinalIgnoreCase));
            return inContainer ? node : null;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

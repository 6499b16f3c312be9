// Stand-in for SharePoint's code access permission and its attribute (declarations only: Mono does
// not enforce code access security).
using System;
using System.Security;
using System.Security.Permissions;

namespace Microsoft.SharePoint.Security
{
    [Serializable]
    public sealed class SharePointPermission : CodeAccessPermission, IUnrestrictedPermission
    {
        private readonly PermissionState _state;

        public SharePointPermission(PermissionState state)
        {
            _state = state;
        }

        public bool ObjectModel { get; set; }

        public bool Impersonate { get; set; }

        public bool UnsafeSaveOnGet { get; set; }

        public bool IsUnrestricted()
        {
            return _state == PermissionState.Unrestricted;
        }

        public override IPermission Copy()
        {
            return new SharePointPermission(_state) { ObjectModel = ObjectModel, Impersonate = Impersonate, UnsafeSaveOnGet = UnsafeSaveOnGet };
        }

        public override IPermission Intersect(IPermission target)
        {
            return target == null ? null : Copy();
        }

        /// <summary>
        /// Always true here, whatever the states and flags of either side; SharePoint's class
        /// compares them.
        /// </summary>
        public override bool IsSubsetOf(IPermission target)
        {
            return true;
        }

        /// <summary>
        /// Nothing is read, and ToXml writes only class and version, so the state and the three
        /// flags are lost through XML; SharePoint's class keeps them.
        /// </summary>
        public override void FromXml(SecurityElement elem)
        {
        }

        public override SecurityElement ToXml()
        {
            SecurityElement element = new SecurityElement("IPermission");
            element.AddAttribute("class", GetType().AssemblyQualifiedName);
            element.AddAttribute("version", "1");
            return element;
        }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public sealed class SharePointPermissionAttribute : CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(SecurityAction action) : base(action)
        {
        }

        public bool ObjectModel { get; set; }

        public bool Impersonate { get; set; }

        public bool UnsafeSaveOnGet { get; set; }

        public override IPermission CreatePermission()
        {
            return new SharePointPermission(Unrestricted ? PermissionState.Unrestricted : PermissionState.None)
            {
                ObjectModel = ObjectModel,
                Impersonate = Impersonate,
                UnsafeSaveOnGet = UnsafeSaveOnGet
            };
        }
    }
}

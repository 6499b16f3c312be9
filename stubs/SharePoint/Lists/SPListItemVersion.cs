// Stand-in for SharePoint's item versions: with the list's versioning on, each Update (and
// SystemUpdate(true)) keeps the item's values as a new version; SystemUpdate() and
// SystemUpdate(false) overwrite the current one. Versions[0] is the current version, the last the
// first; an item of a list without versioning has its current version only.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    internal sealed partial class SPItemData
    {
        /// <summary>The values of each version kept, the first version first (none while the list has no versioning).</summary>
        internal List<Dictionary<string, string>> Versions = new List<Dictionary<string, string>>();
    }

    public partial class SPListItem
    {
        private bool _incrementVersion;

        public SPListItemVersionCollection Versions
        {
            get
            {
                List<Dictionary<string, string>> kept = _data == null ? new List<Dictionary<string, string>>() : _data.Versions;
                if (kept.Count == 0)
                {
                    kept = new List<Dictionary<string, string>> { _data == null ? new Dictionary<string, string>() : _data.Values };
                }
                return new SPListItemVersionCollection(this, kept);
            }
        }

        /// <summary>Called as the item's values are saved: a new version, or the current one overwritten.</summary>
        private void KeepVersion(bool isNew, bool stamp)
        {
            bool increment = _incrementVersion;
            _incrementVersion = false;
            List<Dictionary<string, string>> versions = _data.Versions;
            Dictionary<string, string> current = new Dictionary<string, string>(_values);
            if (_list.EnableVersioning && (isNew || stamp || increment))
            {
                if (versions.Count == 0 && !isNew)
                {
                    // The version the item had before its list kept versions.
                    versions.Add(new Dictionary<string, string>(_data.Values));
                }
                versions.Add(current);
            }
            else if (versions.Count > 0)
            {
                versions[versions.Count - 1] = current;
            }
        }
    }

    public class SPListItemVersionCollection
    {
        private readonly SPListItem _item;
        private readonly List<Dictionary<string, string>> _versions;

        internal SPListItemVersionCollection(SPListItem item, List<Dictionary<string, string>> versions)
        {
            _item = item;
            _versions = versions;
        }

        public int Count { get { return _versions.Count; } }

        /// <summary>The version at this index: 0 is the current version.</summary>
        public SPListItemVersion this[int index]
        {
            get { return new SPListItemVersion(_item, _versions[_versions.Count - 1 - index]); }
        }
    }

    public class SPListItemVersion
    {
        private readonly SPListItem _item;

        internal SPListItemVersion(SPListItem item, Dictionary<string, string> values)
        {
            SPItemData data = new SPItemData
            {
                Id = item.ID,
                UniqueId = item.UniqueId,
                FolderUrl = item.Data == null ? item.ParentList.RootFolderUrl : item.Data.FolderUrl,
                LeafName = item.Data == null ? null : item.Data.LeafName,
                Values = new Dictionary<string, string>(values)
            };
            _item = new SPListItem(item.ParentList, data);
        }

        /// <summary>A value of the version, typed as the item gives it.</summary>
        public object this[string fieldName]
        {
            get { return _item[fieldName]; }
        }
    }
}

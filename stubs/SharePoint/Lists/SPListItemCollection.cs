// Stand-in for SharePoint's item collections (a list's items or a query's result).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The stub implements the generic IEnumerable&lt;SPListItem&gt;, so LINQ and typed foreach
    /// work on it directly. SharePoint's SPListItemCollection is enumerable only through the
    /// non-generic IEnumerable, so code written against this stub may need Cast&lt;SPListItem&gt;()
    /// to build against SharePoint.
    /// </summary>
    public class SPListItemCollection : IEnumerable<SPListItem>, IEnumerable
    {
        private readonly SPList _list;
        private readonly List<SPListItem> _items;

        internal SPListItemCollection(SPList list, List<SPListItem> items)
        {
            _list = list;
            _items = items;
        }

        public SPList List { get { return _list; } }

        public SPFieldCollection Fields { get { return _list.Fields; } }

        public int Count { get { return _items.Count; } }

        public SPListItem this[int index] { get { return _items[index]; } }

        public SPListItem this[Guid uniqueId]
        {
            get
            {
                SPListItem item = _items.Find(i => i.UniqueId == uniqueId);
                if (item == null)
                {
                    throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
                }
                return item;
            }
        }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; internal set; }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = _items.Find(i => i.ID == id);
            if (item == null)
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }
            return item;
        }

        public SPListItem Add()
        {
            return _list.AddItem();
        }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType)
        {
            return _list.AddItem(folderUrl, underlyingObjectType, null);
        }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            return _list.AddItem(folderUrl, underlyingObjectType, leafName);
        }

        public void Delete(int index)
        {
            _items[index].Delete();
            _items.RemoveAt(index);
        }

        public void DeleteItemById(int id)
        {
            GetItemById(id).Delete();
            _items.RemoveAll(i => i.ID == id);
        }

        /// <summary>The items as a table: a column per field (internal name), the values as text.</summary>
        public DataTable GetDataTable()
        {
            if (_items.Count == 0)
            {
                return null;
            }
            DataTable table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            List<SPField> fields = new List<SPField>(_list.Fields);
            foreach (SPField field in fields)
            {
                if (!table.Columns.Contains(field.InternalName))
                {
                    table.Columns.Add(field.InternalName, field.Type == SPFieldType.Counter || field.Type == SPFieldType.Integer ? typeof(int) : typeof(string));
                }
            }
            foreach (string builtIn in new[] { "ID", "FileLeafRef", "FileRef", "FSObjType" })
            {
                if (!table.Columns.Contains(builtIn))
                {
                    table.Columns.Add(builtIn, builtIn == "ID" ? typeof(int) : typeof(string));
                }
            }
            foreach (SPListItem item in _items)
            {
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    string stored = item.GetStored(column.ColumnName);
                    if (stored != null)
                    {
                        row[column] = column.DataType == typeof(int) ? (object)int.Parse(stored, CultureInfo.InvariantCulture) : stored;
                    }
                }
                table.Rows.Add(row);
            }
            return table;
        }

        public IEnumerator<SPListItem> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string pagingInfo)
        {
            PagingInfo = pagingInfo;
        }

        public string PagingInfo { get; private set; }
    }
}

// Stand-in for SharePoint's list views: a CAML query, the columns shown, a row limit and a scope.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Microsoft.SharePoint
{
    public partial class SPView
    {
        private readonly SPList _list;
        private readonly SPViewFieldCollection _viewFields;

        internal SPView(SPList list, Guid id, string title)
        {
            _list = list;
            ID = id;
            Title = title;
            Query = string.Empty;
            _viewFields = new SPViewFieldCollection(this);
            Type = "HTML";
            RowLimit = 30;
            Paged = true;
        }

        public Guid ID { get; private set; }

        public string Title { get; set; }

        public string Query { get; set; }

        public SPViewFieldCollection ViewFields { get { return _viewFields; } }

        public uint RowLimit { get; set; }

        public bool Paged { get; set; }

        public bool DefaultView { get; set; }

        public bool Hidden { get; set; }

        /// <summary>
        /// Always false in this stub, unlike SharePoint, where a view made as a personal view gives
        /// true.
        /// </summary>
        public bool PersonalView { get { return false; } }

        public SPViewScope Scope { get; set; }

        public string ViewData { get; set; }

        public string Aggregations { get; set; }

        public string Type { get; internal set; }

        /// <summary>
        /// Always 1 here, unlike SharePoint, which gives the id of the base view the view was made
        /// from.
        /// </summary>
        public int BaseViewID { get { return 1; } }

        public SPList ParentList { get { return _list; } }

        public string Url
        {
            get
            {
                string web = _list.ParentWeb.ServerRelativeUrl.TrimEnd('/');
                return ServerRelativeUrl.Substring(web.Length).TrimStart('/');
            }
        }

        public string ServerRelativeUrl
        {
            get
            {
                string folder = _list.BaseType == SPBaseType.DocumentLibrary ? _list.RootFolderUrl + "/Forms" : _list.RootFolderUrl;
                return folder + "/" + FileName;
            }
        }

        internal string FileName { get; set; }

        public string SchemaXml
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "<View Name=\"{0}\" DisplayName=\"{1}\" Type=\"{2}\" DefaultView=\"{3}\" Url=\"{4}\" Scope=\"{5}\">{6}<Query>{7}</Query><RowLimit Paged=\"{8}\">{9}</RowLimit></View>",
                    ID.ToString("B").ToUpperInvariant(), System.Security.SecurityElement.Escape(Title), Type, DefaultView ? "TRUE" : "FALSE",
                    System.Security.SecurityElement.Escape(Url), Scope, _viewFields.SchemaXml, Query, Paged ? "TRUE" : "FALSE", RowLimit);
            }
        }

        /// <summary>
        /// Gives the same XML as SchemaXml in this stub, unlike SharePoint, whose HTML schema also
        /// carries the view's rendering markup.
        /// </summary>
        public string HtmlSchemaXml { get { return SchemaXml; } }

        public void Update()
        {
            if (DefaultView)
            {
                foreach (SPView other in _list.Views)
                {
                    if (other != this)
                    {
                        other.DefaultView = false;
                    }
                }
            }
            Administration.SPFarm.Local.Save();
        }

        public void Delete()
        {
            _list.Views.Delete(ID);
        }
    }

    public class SPViewFieldCollection : IEnumerable
    {
        private readonly SPView _view;
        private readonly List<string> _names = new List<string>();

        internal SPViewFieldCollection(SPView view)
        {
            _view = view;
        }

        public SPView View { get { return _view; } }

        public int Count { get { return _names.Count; } }

        public string this[int index] { get { return _names[index]; } }

        public string SchemaXml
        {
            get
            {
                StringBuilder xml = new StringBuilder("<ViewFields>");
                foreach (string name in _names)
                {
                    xml.Append("<FieldRef Name=\"").Append(System.Security.SecurityElement.Escape(name)).Append("\" />");
                }
                return xml.Append("</ViewFields>").ToString();
            }
        }

        public void Add(SPField field)
        {
            Add(field.InternalName);
        }

        public void Add(string strField)
        {
            if (!_names.Contains(strField))
            {
                _names.Add(strField);
            }
        }

        public bool Exists(string strName)
        {
            return _names.Contains(strName);
        }

        public void Delete(string strField)
        {
            _names.Remove(strField);
        }

        public void Delete(SPField field)
        {
            _names.Remove(field.InternalName);
        }

        public void DeleteAll()
        {
            _names.Clear();
        }

        public void MoveFieldTo(string strField, int index)
        {
            if (_names.Remove(strField))
            {
                _names.Insert(Math.Min(index, _names.Count), strField);
            }
        }

        public StringCollection ToStringCollection()
        {
            StringCollection names = new StringCollection();
            names.AddRange(_names.ToArray());
            return names;
        }

        public IEnumerator GetEnumerator() { return _names.GetEnumerator(); }
    }

    public partial class SPViewCollection : IEnumerable<SPView>, IEnumerable
    {
        private readonly SPList _list;
        private readonly List<SPView> _views = new List<SPView>();

        internal SPViewCollection(SPList list)
        {
            _list = list;
        }

        public SPList List { get { return _list; } }

        public int Count { get { return _views.Count; } }

        internal SPView Default { get { return _views.Find(v => v.DefaultView) ?? (_views.Count > 0 ? _views[0] : null); } }

        public SPView this[int index] { get { return _views[index]; } }

        public SPView this[Guid guid]
        {
            get
            {
                SPView view = _views.Find(v => v.ID == guid);
                if (view == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return view;
            }
        }

        public SPView this[string strViewName]
        {
            get
            {
                SPView view = _views.Find(v => string.Equals(v.Title, strViewName, StringComparison.OrdinalIgnoreCase));
                if (view == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return view;
            }
        }

        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            return Add(strViewName, strCollViewFields, strQuery, iRowLimit, bPaged, bMakeViewDefault, Guid.NewGuid(), null);
        }

        /// <summary>
        /// bPersonalView is ignored, so the view is always public, unlike SharePoint, which makes a
        /// personal view when it is true.
        /// </summary>
        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault, SPViewCollection.SPViewType type, bool bPersonalView)
        {
            SPView view = Add(strViewName, strCollViewFields, strQuery, iRowLimit, bPaged, bMakeViewDefault, Guid.NewGuid(), null);
            view.Type = type.ToString().ToUpperInvariant();
            return view;
        }

        internal SPView Add(string title, StringCollection fields, string query, uint rowLimit, bool paged, bool makeDefault, Guid id, string fileName)
        {
            SPView view = new SPView(_list, id, title);
            if (fields != null)
            {
                foreach (string field in fields)
                {
                    view.ViewFields.Add(field);
                }
            }
            view.Query = query ?? string.Empty;
            view.RowLimit = rowLimit;
            view.Paged = paged;
            view.FileName = fileName ?? (_views.Count == 0 ? "AllItems.aspx" : UniqueFileName(title));
            _views.Add(view);
            if (makeDefault || _views.Count == 1)
            {
                view.DefaultView = true;
            }
            view.Update();
            return view;
        }

        private string UniqueFileName(string title)
        {
            StringBuilder name = new StringBuilder();
            foreach (char c in title)
            {
                if (char.IsLetterOrDigit(c))
                {
                    name.Append(c);
                }
            }
            string baseName = name.Length == 0 ? "View" : name.ToString();
            string unique = baseName + ".aspx";
            for (int i = 1; _views.Exists(v => string.Equals(v.FileName, unique, StringComparison.OrdinalIgnoreCase)); i++)
            {
                unique = baseName + i + ".aspx";
            }
            return unique;
        }

        public void Delete(Guid viewGuid)
        {
            _views.Remove(this[viewGuid]);
            Administration.SPFarm.Local.Save();
        }

        public IEnumerator<SPView> GetEnumerator() { return new List<SPView>(_views).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public enum SPViewType { Html = 0, Grid = 1, Calendar = 2, Recurrence = 3, Chart = 4, Gantt = 5 }
    }
}

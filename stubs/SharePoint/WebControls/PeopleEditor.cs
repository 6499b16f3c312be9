// Stand-in for SharePoint's people picker: the user types account names, e-mail addresses or group
// names separated by ';' into one text input (posted as "hiddenSpanData"); on validation each entry
// is resolved against the site's users and groups. An entry shows by its display text; posted back
// unchanged, it keeps its own key (the entries' texts and keys kept in order in a hidden input, where
// the picker dialog adds the row picked). Not enabled, the input is read-only, without Browse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class PickerEntity
    {
        private readonly Hashtable _entityData = new Hashtable();

        public string Key { get; set; }

        public string DisplayText { get; set; }

        public string Description { get; set; }

        public bool IsResolved { get; set; }

        public string EntityType { get; set; }

        public string EntityGroupName { get; set; }

        public Hashtable EntityData { get { return _entityData; } }

        public ArrayList MultipleMatches { get; set; }
    }

    public abstract class EntityEditor : WebControl, INamingContainer, IPostBackDataHandler, IValidator
    {
        private readonly ArrayList _entities = new ArrayList();
        private SpanDataInput _spanData;
        private Table _table;

        protected EntityEditor()
        {
            IsValid = true;
            ValidatorEnabled = true;
            AllowEmpty = true;
        }

        /// <summary>The text input holding the entries, rendered visible so that entries can be typed (read-only when the editor is not enabled).</summary>
        private sealed class SpanDataInput : HtmlInputHidden
        {
            internal bool ReadOnly { get; set; }

            protected override void Render(HtmlTextWriter writer)
            {
                writer.Write("<input type=\"text\" class=\"ms-input\" style=\"width:100%" + (ReadOnly ? ";background-color:#f0f0f0;color:#666" : string.Empty) + "\" name=\"" + UniqueID + "\" id=\"" + ClientID
                    + "\" value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(Value) + "\"" + (ReadOnly ? " readonly=\"readonly\"" : string.Empty) + " />");
            }
        }

        public ArrayList Entities { get { return _entities; } }

        public ArrayList ResolvedEntities
        {
            get
            {
                ArrayList resolved = new ArrayList();
                foreach (PickerEntity entity in _entities)
                {
                    if (entity.IsResolved)
                    {
                        resolved.Add(entity);
                    }
                }
                return resolved;
            }
        }

        public bool MultiSelect { get; set; }

        public int MaximumEntities { get; set; }

        public int Rows { get; set; }

        protected virtual int DefaultRows { get { return 3; } }

        public bool PlaceButtonsUnderEntityEditor { get; set; }

        protected virtual bool DefaultPlaceButtonsUnderEntityEditor { get { return true; } }

        public bool ValidatorEnabled { get; set; }

        public bool AllowEmpty { get; set; }

        public bool AllowTypeIn { get; set; }

        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsChanged { get; set; }

        protected Table TableLayout { get { EnsureChildControls(); return _table; } }

        public string CommaSeparatedAccounts
        {
            get
            {
                ArrayList keys = new ArrayList();
                foreach (PickerEntity entity in ResolvedEntities)
                {
                    keys.Add(entity.Key);
                }
                return string.Join(",", (string[])keys.ToArray(typeof(string)));
            }
            set
            {
                ArrayList entities = new ArrayList();
                foreach (string key in (value ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    entities.Add(new PickerEntity { Key = key.Trim() });
                }
                UpdateEntities(entities);
            }
        }

        /// <summary>Replaces the entries with these, resolving each.</summary>
        public void UpdateEntities(ArrayList entities)
        {
            _entities.Clear();
            foreach (PickerEntity entity in entities)
            {
                PickerEntity validated = entity.IsResolved ? entity : (ValidateEntity(entity) ?? entity);
                _entities.Add(validated);
            }
            if (_spanData != null)
            {
                _spanData.Value = EntriesText();
            }
        }

        private string EntriesText()
        {
            ArrayList keys = new ArrayList();
            foreach (PickerEntity entity in _entities)
            {
                keys.Add(entity.DisplayText ?? entity.Key);
            }
            return string.Join("; ", (string[])keys.ToArray(typeof(string)));
        }

        /// <summary>Resolves one entry; an unresolved entity comes back with IsResolved false.</summary>
        public virtual PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            return needsValidation;
        }

        /// <summary>The entities that match a text that did not resolve (none by default).</summary>
        protected virtual PickerEntity[] ResolveErrorBySearch(string unresolvedText)
        {
            return new PickerEntity[0];
        }

        /// <summary>Reads the typed entries (';'-separated) into Entities, each taking the first key posted with its text not yet taken; true when they changed.</summary>
        protected bool ParseSpanData(string spanData)
        {
            string before = EntriesText();
            List<string[]> shown = new List<string[]>();
            foreach (string pair in (Page.Request.Form[UniqueID + IdSeparator + "hiddenEntityKeys"] ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                shown.Add(new[] { Uri.UnescapeDataString(parts[0]), Uri.UnescapeDataString(parts[parts.Length - 1]) });
            }
            ArrayList entities = new ArrayList();
            foreach (string key in (spanData ?? string.Empty).Split(new[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (key.Trim().Length > 0)
                {
                    string[] pair = shown.Find(p => p[0] == key.Trim());
                    shown.Remove(pair);
                    entities.Add(new PickerEntity { Key = pair == null ? key.Trim() : pair[1], DisplayText = key.Trim() });
                }
            }
            _entities.Clear();
            _entities.AddRange(entities);
            return before != EntriesText();
        }

        public virtual void Validate()
        {
            IsValid = true;
            ErrorMessage = null;
            ArrayList entities = new ArrayList(_entities);
            _entities.Clear();
            foreach (PickerEntity entity in entities)
            {
                PickerEntity validated = ValidateEntity(entity) ?? entity;
                if (!validated.IsResolved)
                {
                    PickerEntity[] matches = ResolveErrorBySearch(entity.Key) ?? new PickerEntity[0];
                    if (matches.Length == 1 && matches[0].IsResolved)
                    {
                        validated = matches[0];
                    }
                    else
                    {
                        validated.MultipleMatches = new ArrayList(matches);
                    }
                }
                _entities.Add(validated);
                if (!validated.IsResolved)
                {
                    IsValid = false;
                    ErrorMessage = "No exact match was found for " + entity.Key + ".";
                }
            }
            if (!MultiSelect && _entities.Count > 1)
            {
                IsValid = false;
                ErrorMessage = "You are only allowed to enter one item.";
            }
            if (MaximumEntities > 0 && _entities.Count > MaximumEntities)
            {
                IsValid = false;
                ErrorMessage = "You are only allowed to enter " + MaximumEntities + " items.";
            }
            if (!AllowEmpty && _entities.Count == 0)
            {
                IsValid = false;
                ErrorMessage = "You must specify a value for this required field.";
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
                if (ValidatorEnabled)
                {
                    Page.Validators.Add(this);
                }
            }
        }

        protected override void CreateChildControls()
        {
            _table = new Table { CellPadding = 0, CellSpacing = 0 };
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            _spanData = new SpanDataInput { ID = "hiddenSpanData", Value = EntriesText() };
            cell.Controls.Add(_spanData);
            row.Cells.Add(cell);
            _table.Rows.Add(row);
            Controls.Add(_table);
        }

        public virtual bool LoadPostData(string postDataKey, NameValueCollection values)
        {
            EnsureChildControls();
            string posted = values[_spanData.UniqueID];
            if (posted != null)
            {
                _spanData.Value = posted;
            }
            IsChanged = ParseSpanData(_spanData.Value);
            return IsChanged;
        }

        public virtual void RaisePostDataChangedEvent()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            _spanData.Value = EntriesText();
            _spanData.ReadOnly = !IsEnabled;
            base.Render(writer);
            List<string> keys = new List<string>();
            foreach (PickerEntity entity in ResolvedEntities)
            {
                keys.Add(Uri.EscapeDataString(entity.DisplayText ?? entity.Key) + "=" + Uri.EscapeDataString(entity.Key));
            }
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + IdSeparator + "hiddenEntityKeys\" id=\"" + ClientID + "_hiddenEntityKeys\" value=\""
                + System.Web.HttpUtility.HtmlAttributeEncode(string.Join("&", keys)) + "\" />");
            if (!IsValid && !string.IsNullOrEmpty(ErrorMessage))
            {
                writer.Write("<span class=\"ms-formvalidation\">" + System.Web.HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
            }
        }
    }

    public class EntityEditorWithPicker : EntityEditor
    {
        /// <summary>The entity editor's input, with a Browse link to the picker dialog page when it has a dialog.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // This stub renders no Check Names button beside Browse, so typed entries resolve only
            // when the page validates on postback. SharePoint's picker also offers Check Names to
            // resolve them on the spot.
            base.Render(writer);
            if (PickerDialogType != null && Page != null && IsEnabled)
            {
                string url = "/_layouts/Picker.aspx?MultiSelect=" + (MultiSelect ? "true" : "false")
                    + "&PickerDialogType=" + System.Web.HttpUtility.UrlEncode(PickerDialogType.AssemblyQualifiedName)
                    + "&CustomProperty=" + System.Web.HttpUtility.UrlEncode(CustomProperty ?? string.Empty);
                SPContext context = SPContext.Current;
                if (context != null)
                {
                    url = context.Web.ServerRelativeUrl.TrimEnd('/') + url;
                }
                writer.Write(" <a href=\"#\" onclick=\"return EntityEditorBrowse('" + FindControl("hiddenSpanData").ClientID + "', '"
                    + System.Web.HttpUtility.HtmlAttributeEncode(url) + "');\">Browse</a>");
            }
        }

        public Type PickerDialogType { get; set; }

        public string CustomProperty { get; set; }

        public string DialogTitle { get; set; }

        public string DialogWidth { get; set; }

        public string DialogHeight { get; set; }
    }

    public partial class PeopleEditor : EntityEditorWithPicker
    {
        public PeopleEditor()
        {
            SelectionSet = "User";
            MultiSelect = true;
        }

        /// <summary>Which principals resolve: User, SecGroup, DL, SPGroup, EmailAddress (comma-separated).</summary>
        public string SelectionSet { get; set; }

        public string PrincipalSource { get; set; }

        public string SharePointGroup { get; set; }

        public string Accounts { get { return CommaSeparatedAccounts; } }

        private bool Allows(string kind)
        {
            return string.IsNullOrEmpty(SelectionSet) || Array.Exists(SelectionSet.Split(','), s => string.Equals(s.Trim(), kind, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Resolves an entry to a site user (by login, name or e-mail) or a site group.</summary>
        public override PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            // This stub resolves an entry only against the current web's SiteUsers and SiteGroups,
            // then the directory file. SharePoint's people picker also finds directory accounts
            // that are not yet users of the site.
            SPWeb web = SPContext.Current == null ? null : SPContext.Current.Web;
            string key = (needsValidation.Key ?? string.Empty).Trim();
            if (web != null && Allows("User"))
            {
                foreach (SPUser user in web.SiteUsers)
                {
                    if (string.Equals(user.LoginName, key, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(user.Name, key, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(user.Email, key, StringComparison.OrdinalIgnoreCase))
                    {
                        PickerEntity entity = new PickerEntity { Key = user.LoginName, DisplayText = user.Name, Description = user.LoginName, EntityType = "User", IsResolved = true };
                        entity.EntityData["Email"] = user.Email;
                        entity.EntityData["SPUserID"] = user.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        entity.EntityData["PrincipalType"] = "User";
                        return entity;
                    }
                }
            }
            if (web != null && Allows("SPGroup"))
            {
                foreach (SPGroup group in web.SiteGroups)
                {
                    if (string.Equals(group.Name, key, StringComparison.OrdinalIgnoreCase))
                    {
                        PickerEntity entity = new PickerEntity { Key = group.Name, DisplayText = group.Name, Description = group.Name, EntityType = "SPGroup", IsResolved = true };
                        entity.EntityData["SPGroupID"] = group.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        entity.EntityData["PrincipalType"] = "SharePointGroup";
                        return entity;
                    }
                }
            }
            return ResolveDirectoryGroup(key) ?? new PickerEntity { Key = key, DisplayText = key, IsResolved = false };
        }
    }
}

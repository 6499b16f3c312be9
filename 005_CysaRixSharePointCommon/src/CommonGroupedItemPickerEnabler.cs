/*
 * Connects the client-side grouped item picker script to HtmlSelect and HtmlButton controls that
 * live elsewhere on the page and are named by the ID properties. Server code fills the picker
 * through AddItem, AddItemHtml and AddSelectedItem. Render turns those lists into pipe-separated
 * token strings in three hidden inputs, with the choices sorted by the comparer. OnPreRender finds
 * the named controls, registers groupeditempicker.js with an initialization call and attaches the
 * client handlers. On postback, LoadPostData reads the hidden inputs back into m_current, m_data
 * and m_initial, and those strings are rendered in place of the lists until Clear resets them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SharePoint.Common
{
    public class CommonGroupedItemPickerEnabler: Control, IPostBackDataHandler
    {
        #region Fields

        private string m_addButtonId;
        private string m_candidateControlId;
        /// <summary>
        /// Created lazily by Choices or AddItemHtml. Clear sets it back to null, so the next Render
        /// writes no candidates unless items are added again.
        /// </summary>
        private List<CommonPickerItem> m_choices = null;
        /// <summary>
        /// The value of the hidden input named UniqueID as posted back. SelectedIds and
        /// SelectedTokens parse it, and Render writes it back unchanged.
        /// </summary>
        private string m_current;
        /// <summary>
        /// Cached token strings for the candidate and initial-selection inputs. While null, they
        /// are built from the lists at Render. Once LoadPostData has set them, even to an empty
        /// string, the posted text is rendered instead, and later AddItem or AddSelectedItem calls
        /// do not change it until Clear runs.
        /// </summary>
        private string m_data;
        private string m_descriptionControlId;
        private string m_groupControlId;
        private string m_initial;
        private List<CommonPickerItem> m_initialSelection;
        private int m_minimumWidth = 0;
        /// <summary>
        /// A counter shared by choices and initial selections, so every item added to this instance
        /// gets a distinct, increasing order number.
        /// </summary>
        private int m_order;
        private string m_removeButtonId;
        private string m_resultControlId;
        /// <summary>
        /// Set by AddSelectedItem and Clear. It makes OnPreRender pass true as the last
        /// GipInitializeGroup argument even on a postback.
        /// </summary>
        private bool m_updateSelectedItems;

        #endregion

        #region Properties

        /// <summary>
        /// Each control ID setter rejects null. The IDs are resolved only in OnPreRender, so they
        /// must be set before then.
        /// </summary>
        public string AddButtonId
        {
            get { return m_addButtonId; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                m_addButtonId = value;
            }
        }

        /// <summary>
        /// Reads as true whatever is assigned, because the setter discards the value.
        /// </summary>
        public bool AlwaysAllowRemove
        {
            get { return true; }
            set { }
        }

        public string CandidateControlId
        {
            get { return m_candidateControlId; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                m_candidateControlId = value;
            }
        }

        public string DescriptionControlId
        {
            get { return m_descriptionControlId; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                m_descriptionControlId = value;
            }
        }

        /// <summary>
        /// Optional. Unlike the other ID properties it accepts null; when it is null or empty, no
        /// group select is looked up and an empty string is passed in its place.
        /// </summary>
        public string GroupControlId
        {
            get { return m_groupControlId; }
            set { m_groupControlId = value; }
        }

        /// <summary>
        /// Must be zero or more. It is passed as the minimum width argument of GipInitializeGroup.
        /// </summary>
        public int MinimumWidth
        {
            get { return m_minimumWidth; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                m_minimumWidth = value;
            }
        }

        public string RemoveButtonId
        {
            get { return m_removeButtonId; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                m_removeButtonId = value;
            }
        }

        public string ResultControlId
        {
            get { return m_resultControlId; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                m_resultControlId = value;
            }
        }

        /// <summary>
        /// Posted tokens come in id, name pairs, so the ids sit at even indexes: 5|tAlpha|t7|tBeta
        /// yields 5 and 7. An odd trailing token is still taken as an id.
        /// </summary>
        public List<string> SelectedIds
        {
            get
            {
                string[] tokens = TokenWriter.GetTokens(m_current);
                List<string> ids = new List<string>();
                for (int ii = 0; ii < tokens.Length; ii += 2)
                {
                    ids.Add(tokens[ii]);
                }
                return ids;
            }
        }

        public string[] SelectedTokens
        {
            get { return TokenWriter.GetTokens(m_current); }
        }

        /// <summary>
        /// Created on first read. Items added straight to this list skip the checks, defaults and
        /// order numbering of AddItemHtml.
        /// </summary>
        public List<CommonPickerItem> Choices
        {
            get
            {
                if (m_choices == null)
                {
                    m_choices = new List<CommonPickerItem>();
                }
                return m_choices;
            }
        }

        #endregion

        #region Methods

        #region AddChoice

        public void AddChoice(string id, string name, string description, string group)
        {
            AddItem(id, name, description, group);
        }

        public void AddInitialSelection(string id, string name)
        {
            AddSelectedItem(id, name);
        }

        /// <summary>
        /// A null description becomes empty, and the text is encoded by
        /// SPHttpUtility.HtmlEncodeAllowSimpleTextFormatting before storage. AddItemHtml takes
        /// markup as is.
        /// </summary>
        public void AddItem(string id, string name, string description, string group)
        {
            if (description == null)
            {
                description = string.Empty;
            }
            AddItemHtml(
                id,
                name,
                SPHttpUtility.HtmlEncodeAllowSimpleTextFormatting(description),
                group);
        }

        /// <summary>
        /// A null or empty id or name throws. A null description or group becomes an empty string,
        /// because TokenWriter.Write and ChoiceComparer both call methods on these values.
        /// </summary>
        public void AddItemHtml(string id, string name, string descriptionHtml, string group)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            if (id.Length == 0)
            {
                throw new ArgumentOutOfRangeException("id");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentOutOfRangeException("name");
            }
            if (descriptionHtml == null)
            {
                descriptionHtml = string.Empty;
            }
            if (group == null)
            {
                group = string.Empty;
            }
            if (m_choices == null)
            {
                m_choices = new List<CommonPickerItem>();
            }
            m_choices.Add(new CommonPickerItem(m_order++, id, name, descriptionHtml, group));
        }

        #endregion

        #region AddSelectedItem

        public void AddSelectedItem(string id, string name)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            if (id.Length == 0)
            {
                throw new ArgumentOutOfRangeException("id");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentOutOfRangeException("name");
            }
            if (m_initialSelection == null)
            {
                m_initialSelection = new List<CommonPickerItem>();
            }
            // Initial selections carry no description or group and are kept apart from the
            // choices. They take the next order number from the same counter.
            m_initialSelection.Add(new CommonPickerItem(m_order++, id, name, "", ""));
            m_updateSelectedItems = true;
        }

        #endregion

        #region Clear

        /// <summary>
        /// Unselects all the items
        /// </summary>
        public void Clear()
        {
            // Dropping the cached strings makes the next Render rebuild both hidden inputs from
            // whatever lists are filled after this call.
            m_choices = null;
            m_data = null;
            m_initial = null;
            m_initialSelection = null;
            m_updateSelectedItems = true;
        }

        #endregion

        #region OnPreRender

        protected override void OnPreRender(EventArgs e)
        {
            TryCatch.Run(delegate
            {
                HtmlSelect groupControl = null;
                if (!string.IsNullOrEmpty(GroupControlId))
                {
                    groupControl = (HtmlSelect)FindControlByWalking(this, GroupControlId);
                }
                // The candidate, result, add and remove controls are required. An ID that resolves
                // to nothing fails when its ClientID is read, and one that resolves to a control
                // of another type fails at the cast.
                HtmlSelect candidateControl = (HtmlSelect)FindControlByWalking(
                    this, CandidateControlId);
                HtmlSelect resultControl = (HtmlSelect)FindControlByWalking(
                    this, ResultControlId);
                HtmlButton addButton = (HtmlButton)FindControlByWalking(
                    this, AddButtonId);
                HtmlButton removeButton = (HtmlButton)FindControlByWalking(
                    this, RemoveButtonId);
                HtmlGenericControl descriptionControl = null;
                if (!String.IsNullOrEmpty(DescriptionControlId))
                {
                    descriptionControl = (HtmlGenericControl)FindControlByWalking(
                        this, DescriptionControlId);
                    // A description control is accepted only if it has some inner text; the
                    // message asks for at least a space.
                    if (descriptionControl.InnerText.Length == 0)
                    {
                        throw new SPException("descriptionControl must have non-empty text. Use a space at least");
                    }
                }

                // Update options
                ScriptLink.Register(this.Page, "groupeditempicker.js", false);
                // Each instance gets its own global script object named from ClientID. A ClientID
                // of ctl00_Picker gives ctl00_Picker_m, which every handler below passes to the
                // Gip functions.
                string variableName = ClientID + "_m";
                string script = "<script language=\"JavaScript\">\n" + "var " + variableName + " = new Object();\n" + "</script>";
                // Registered under the GroupedItemPicker type and a per-instance key, so the block
                // is emitted once per control even if PreRender registers it again.
                Page.ClientScript.RegisterClientScriptBlock(typeof(GroupedItemPicker), ClientID + "_cs", script);

                StringBuilder builder = new StringBuilder();
                // Arguments in order: the state object, the group select id or empty, candidate,
                // result, the description id or empty, add and remove button ids, the data,
                // initial and current hidden input ids written by Render, the minimum width, a
                // constant true, and the update flag.
                builder.Append("GipInitializeGroup(");
                builder.Append(variableName);
                builder.Append(",\"");
                if (groupControl != null)
                {
                    builder.Append(groupControl.ClientID);
                }
                builder.Append("\",\"");
                builder.Append(candidateControl.ClientID);
                builder.Append("\",\"");
                builder.Append(resultControl.ClientID);
                builder.Append("\",\"");
                if (descriptionControl != null)
                {
                    builder.Append(descriptionControl.ClientID);
                }
                builder.Append("\",\"");
                builder.Append(addButton.ClientID);
                builder.Append("\",\"");
                builder.Append(removeButton.ClientID);
                builder.Append("\",\"");

                builder.Append(ClientID + "_data");
                builder.Append("\",\"");
                builder.Append(ClientID + "_initial");
                builder.Append("\",\"");
                builder.Append(ClientID);
                builder.Append("\",");
                builder.Append(m_minimumWidth);
                builder.Append(",");
                builder.Append("true");
                builder.Append(",");
                // True on a first request, or on a postback after AddSelectedItem or Clear.
                builder.Append(((Page.IsPostBack == false) || (m_updateSelectedItems == true)) ? "true" : "false");
                builder.Append(");");

                CysaRix.SharePoint.Common.Common.WebResourceManager.RegisterStartupScript(this, typeof(CommonGroupedItemPickerEnabler), ClientID + "_startup", builder.ToString());

                if (groupControl != null)
                {
                    script = "GipRefreshGroup(" + variableName + ");";
                    groupControl.Attributes["onchange"] = script;
                }
                script = "GipSelectCandidateItems(" + variableName + ");";
                candidateControl.Attributes["onchange"] = script;
                // The add button and a double-click on the candidate list run the same script, as
                // do the remove button and a double-click on the result list. The trailing return
                // false stops the button's default browser action.
                script = "GipAddSelectedItems(" + variableName + "); return false";
                addButton.Attributes["onclick"] = script;
                candidateControl.Attributes["ondblclick"] = script;
                script = "GipSelectResultItems(" + variableName + ");";
                resultControl.Attributes["onchange"] = script;
                script = "GipRemoveSelectedItems(" + variableName + "); return false";
                removeButton.Attributes["onclick"] = script;
                resultControl.Attributes["ondblclick"] = script;
            });
        }

        #endregion

        #region Render

        protected override void Render(HtmlTextWriter writer)
        {
            TryCatch.Run(delegate
            {
                StringBuilder sb = new StringBuilder();

                // Write current value
                writer.WriteBeginTag("input");
                // The ids written here match the ones passed to GipInitializeGroup. The names
                // match the keys LoadPostData reads: UniqueID, UniqueID$data and UniqueID$initial.
                writer.WriteAttribute("id", ClientID);
                writer.WriteAttribute("name", UniqueID);
                writer.WriteAttribute("type", "hidden");
                writer.WriteAttribute("value", Context.Server.HtmlEncode(m_current));
                writer.Write('>');
                writer.WriteEndTag("input");

                // Write data
                writer.WriteBeginTag("input");
                writer.WriteAttribute("id", ClientID + "_data");
                writer.WriteAttribute("name", UniqueID + "$data");
                writer.WriteAttribute("type", "hidden");
                // GetDataString and GetInitialSelectionString share sb, and each TokenWriter
                // clears it first. This works because each result is copied out with ToString
                // before the next call clears the builder.
                writer.WriteAttribute("value", Context.Server.HtmlEncode(GetDataString(sb)));
                writer.Write('>');
                writer.WriteEndTag("input");

                // Write initial selection
                writer.WriteBeginTag("input");
                writer.WriteAttribute("id", ClientID + "_initial");
                writer.WriteAttribute("name", UniqueID + "$initial");
                writer.WriteAttribute("type", "hidden");
                writer.WriteAttribute("value", Context.Server.HtmlEncode(GetInitialSelectionString(sb)));
                writer.Write('>');
                writer.WriteEndTag("input");
            });
            // Child controls render after the three hidden inputs, outside the delegate.
            base.Render(writer);
        }

        #endregion

        #region GetDataString

        /// <summary>
        /// Returns the cached m_data when it is set. Otherwise, if there are choices, it sorts them
        /// in place, writes four tokens per enabled choice, and caches and returns the result. The
        /// while body runs at most once because it returns. No choices gives an empty string that
        /// is not cached.
        /// </summary>
        private string GetDataString(StringBuilder sb)
        {
            if (m_data == null)
            {
                if (m_choices != null)
                {
                    while (m_choices.Count != 0)
                    {
                        TokenWriter writer = new TokenWriter(sb);
                        // Sorting in place also reorders Choices as callers see it.
                        m_choices.Sort(comparer);
                        foreach (CommonPickerItem choice in m_choices)
                        {
                            if (choice.Enabled == true)
                            {
                                writer.Write(choice.Id);
                                writer.Write(choice.Name);
                                writer.Write(choice.DescriptionHtml);
                                writer.Write(choice.Group);
                            }
                        }
                        m_data = writer.ToString();
                        return m_data;
                    }
                }
            }
            else
            {
                return m_data;
            }
            return "";
        }

        #endregion

        #region GetInitialSelectionString

        /// <summary>
        /// Uses the same caching as GetDataString, but the selections are not sorted and each
        /// enabled one adds two tokens, id then name.
        /// </summary>
        private string GetInitialSelectionString(StringBuilder sb)
        {
            if (m_initial == null)
            {
                if (m_initialSelection != null)
                {
                    while (m_initialSelection.Count != 0)
                    {
                        TokenWriter writer1 = new TokenWriter(sb);
                        foreach (CommonPickerItem initial in m_initialSelection)
                        {
                            if (initial.Enabled == true)
                            {
                                writer1.Write(initial.Id);
                                writer1.Write(initial.Name);
                            }
                        }
                        m_initial = writer1.ToString();
                        return m_initial;
                    }
                }
            }
            else
            {
                return m_initial;
            }
            return "";
        }

        #endregion

        #region FindControlByWalking

        /// <summary>
        /// Looks the id up in this control's naming container first, then walks the whole page, so
        /// controls inside other naming containers are found too.
        /// </summary>
        private static Control FindControlByWalking(Control namingContainer, string id)
        {
            Control control1 = namingContainer.FindControl(id);
            if (control1 == null)
            {
                return FindControlByWalkingInner(namingContainer.Page, id);
            }
            return control1;
        }


        internal static Control FindControlByWalkingInner(Control rootControl, string id)
        {
            // IDs match case-insensitively under the invariant culture. The walk is depth-first,
            // checks a control before its children and returns the first match; null means no
            // control in the subtree has the id.
            if (string.Compare(rootControl.ID, id, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
            {
                IEnumerator enumerator1 = rootControl.Controls.GetEnumerator();
                Control control1;
                do
                {
                    if (!enumerator1.MoveNext())
                    {
                        return null;
                    }
                    Control control2 = (Control)enumerator1.Current;
                    control1 = FindControlByWalkingInner(control2, id);
                }
                while (control1 == null);
                return control1;
            }
            return rootControl;
        }

        #endregion

        #endregion

        #region Candidate and Result Item Comparison

        /// <summary>
        /// Gets or sets the comparer that is used to order the candidate items.
        /// </summary>
        public IComparer<CommonPickerItem> Comparer
        {
            get { return comparer; }
            set
            {
                if (comparer == null)
                {
                    throw new ArgumentNullException();
                }
                comparer = value;
            }
        }

        /// <summary>
        /// Defaults to ChoiceComparer, which orders candidates by group, then name, then id.
        /// </summary>
        private IComparer<CommonPickerItem> comparer = new ChoiceComparer();

        #endregion

        #region TokenWriter

        /// <summary>
        /// Joins strings into one value with |t between them and every | inside a value doubled, so
        /// GetTokens can split on |t and undo the doubling. For example, Write("a|b") then
        /// Write("c") gives a||b|tc.
        /// </summary>
        internal class TokenWriter
        {
            private readonly StringBuilder m_sb;

            #region Constructor

            /// <summary>
            /// Creates a new TokenWriter and sets its StringBuilder to an empty StringBuilder.
            /// </summary>
            public TokenWriter()
            {
                m_sb = new StringBuilder();
            }

            /// <summary>
            /// Creates a new TokenWriter by using the specified StringBuilder.
            /// </summary>
            /// <param name="sb"></param>
            public TokenWriter(StringBuilder sb)
            {
                // Clears the borrowed builder so a writer never continues earlier text. Write
                // relies on it starting empty to decide whether a separator is needed.
                m_sb = sb;
                Reset();
            }

            #endregion

            /// <summary>
            /// Gets the length of the token.
            /// </summary>
            public int Length
            {
                get { return m_sb.Length; }
            }

            #region GetTokens
            /// <summary>
            /// Gets the collection of tokens that are contained in the specified string.
            /// </summary>
            /// <param name="s">String value (token) to parse.</param>
            /// <returns>An array of string that contains all tokens that are contained in s.</returns>
            public static string[] GetTokens(string s)
            {
                // Scans for | followed by t: each hit closes a token, start marks the separator,
                // and ii skips its t. For a||b|tc, the separator at index 4 yields a||b, unescaped
                // to a|b, and the rest yields c. Null or empty input gives an empty array.
                ArrayList tokenList = new ArrayList();
                if (!string.IsNullOrEmpty(s))
                {
                    int start = -2;
                    for (int ii = 0; ; ii++)
                    {
                        if (ii < s.Length - 1)
                        {
                            if (s[ii] == '|' && s[ii + 1] == 't')
                            {
                                tokenList.Add(s.Substring(start + 2, ii - (start + 2)).Replace("||", "|"));
                                start = ii;
                                ii++;
                            }
                        }
                        else
                        {
                            // Reached at the last character. Any text after the last separator
                            // becomes the final token, but an empty remainder is dropped, so a|t
                            // yields only a.
                            if (start + 2 >= s.Length)
                            {
                                break;
                            }
                            tokenList.Add(s.Substring(start + 2, s.Length - (start + 2)).Replace("||", "|"));
                            break;
                        }
                    }
                }
                return (string[])tokenList.ToArray(typeof(string));
            }

            /// <summary>
            /// Removes all characters from StringBuilder, token is set to an empty string ("").
            /// </summary>
            public void Reset()
            {
                m_sb.Remove(0, m_sb.Length);
            }

            #endregion

            #region Override ToString

            /// <summary>
            /// Returns the token as a string.
            /// </summary>
            /// <returns>The token as a string.</returns>
            public override string ToString()
            {
                return m_sb.ToString();
            }

            #endregion

            #region Write
            /// <summary>
            /// Writes the string argument as part of the token.
            /// </summary>
            /// <param name="s">String for writing.</param>
            public void Write(string s)
            {
                // The separator goes before every value after the first. s must not be null, since
                // IndexOf is called on it.
                if (m_sb.Length != 0)
                {
                    m_sb.Append("|t");
                }
                if (s.IndexOf("|") < 0)
                {
                    m_sb.Append(s);
                }
                else
                {
                    m_sb.Append(s.Replace("|", "||"));
                }
            }
            #endregion
        }

        #endregion

        #region CandidateAndResultItemComparison.cs

        internal class ChoiceComparer : IComparer<CommonPickerItem>
        {
            public int Compare(CommonPickerItem c1, CommonPickerItem c2)
            {
                if (c1 != c2)
                {
                    // Orders by Group, then Name, then Id, using culture-sensitive
                    // string.CompareTo. All three must be non-null, which AddItemHtml ensures.
                    int r = c1.Group.CompareTo(c2.Group);
                    if (r == 0)
                    {
                        r = c1.Name.CompareTo(c2.Name);
                        if (r == 0)
                        {
                            r = c1.Id.CompareTo(c2.Id);
                            if (r == 0)
                            {
                                return 0;
                            }
                            else
                            {
                                return r;
                            }
                        }
                        else
                        {
                            return r;
                        }
                    }
                    else
                    {
                        return r;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }

        #endregion

        #region IPostBackDataHandler Members

        /// <summary>
        /// ASP.NET calls this because the hidden input named UniqueID is posted. Each missing field
        /// becomes an empty string, so after any postback m_data and m_initial are non-null, and
        /// Render returns the posted text instead of rebuilding it.
        /// </summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection values)
        {
            TryCatch.Run(
                delegate
                {
                    string text = values[UniqueID];
                    if (text == null)
                    {
                        text = "";
                    }
                    m_current = text;
                    text = values[UniqueID + "$data"];
                    if (text == null)
                    {
                        text = "";
                    }
                    m_data = text;
                    text = values[UniqueID + "$initial"];
                    if (text == null)
                    {
                        text = "";
                    }
                    m_initial = text;
                });
            // Returning false means ASP.NET never calls RaisePostDataChangedEvent for this
            // control.
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {

        }

        #endregion
    }
}

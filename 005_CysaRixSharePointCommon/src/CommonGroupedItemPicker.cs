/*
 * Provides a two-list picker: a candidate multi-select, Add and Remove buttons, and a result
 * multi-select, laid out in one five-cell table row. The picking behaviour is handled by a
 * CommonGroupedItemPickerEnabler child, which receives the IDs of the two lists and the two
 * buttons. Each public member first ensures the child controls exist, so the enabler is created
 * before any property or method reaches it. Most calls run inside TryCatch.Run.
 */
namespace CysaRix.SharePoint.Common
{
    using CysaRix.SharePoint.Common.Common;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    public class CommonGroupedItemPicker : Control
    {
        /// <summary>
        /// Created in CreateChildControls. Every property and method here reads or writes through
        /// it.
        /// </summary>
        private CommonGroupedItemPickerEnabler _pickerEnabler;

        public int MinimumWidth
        {
            get
            {
                base.EnsureChildControls();
                return this._pickerEnabler.MinimumWidth;
            }
            set
            {
                base.EnsureChildControls();
                this._pickerEnabler.MinimumWidth = value;
            }
        }

        public List<string> SelectedIds
        {
            get
            {
                base.EnsureChildControls();
                return this._pickerEnabler.SelectedIds;
            }
        }

        public string[] SelectedTokens
        {
            get
            {
                base.EnsureChildControls();
                return this._pickerEnabler.SelectedTokens;
            }
        }

        public IComparer<CommonPickerItem> Comparer
        {
            get
            {
                base.EnsureChildControls();
                return this._pickerEnabler.Comparer;
            }
            set
            {
                base.EnsureChildControls();
                this._pickerEnabler.Comparer = value;
            }
        }

        public List<CommonPickerItem> Choices
        {
            get
            {
                base.EnsureChildControls();
                return this._pickerEnabler.Choices;
            }
        }

        /// <summary>
        /// Choices and selected items are held by the enabler, not by this control.
        /// </summary>
        public void AddChoice(string id, string name, string description, string group)
        {
            TryCatch.Run(delegate {
                base.EnsureChildControls();
                this._pickerEnabler.AddChoice(id, name, description, group);
            });
        }

        public void AddSelectedItem(string id, string name)
        {
            TryCatch.Run(delegate {
                base.EnsureChildControls();
                this._pickerEnabler.AddSelectedItem(id, name);
            });
        }

        public void Clear()
        {
            TryCatch.Run(delegate {
                base.EnsureChildControls();
                this._pickerEnabler.Clear();
            });
        }

        public CommonPickerItem FindByKey(string key)
        {
            CommonPickerItem result = null;
            TryCatch.Run(delegate {
                // A null or empty key returns null without searching.
                if (!string.IsNullOrEmpty(key))
                {
                    List<CommonPickerItem> choices = this.Choices;
                    for (int i = 0; i < choices.Count; i++)
                    {
                        CommonPickerItem item = choices[i];
                        // Ids are compared ignoring case under invariant culture rules, and the
                        // first match wins.
                        if (key.Equals(item.Id, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = item;
                            // This return leaves only the anonymous method, which ends the search.
                            // The match is passed out through the captured result variable.
                            return;
                        }
                    }
                }
            });
            return result;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Children are built at Init so the enabler exists before view state and postback data
            // are loaded.
            TryCatch.Run(delegate {
                base.EnsureChildControls();
            });
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate {
                // The enabler is added to the control tree before the table.
                this._pickerEnabler = new CommonGroupedItemPickerEnabler();
                this._pickerEnabler.ID = "MultiLookupPicker";
                base.Controls.Add(this._pickerEnabler);
                // One row with five cells: candidate list, spacer, buttons, spacer and result
                // list.
                HtmlTableEx table = new HtmlTableEx(1, 5);
                table.Attributes["class"] = "ms-long";
                table.Border = 0;
                this.BuildSelectElement(table.Rows[0].Cells[0], "SelectCandidate");
                table.Rows[0].Cells[1].Style["padding-left"] = "10px";
                HtmlButton addButton = new HtmlButton();
                addButton.Attributes["class"] = "ms-ButtonHeightWidth";
                addButton.ID = "AddButton";
                // Button captions come from resource strings.
                addButton.InnerText = ResourceUtility.GetResourceString("multipages_gip_add");
                table.Rows[0].Cells[2].Controls.Add(addButton);
                table.Rows[0].Cells[2].Controls.Add(new LiteralControl("<br/>"));
                table.Rows[0].Cells[2].Controls.Add(new LiteralControl("<br/>"));
                HtmlButton removeButton = new HtmlButton();
                removeButton.Attributes["class"] = "ms-ButtonHeightWidth";
                removeButton.ID = "RemoveButton";
                removeButton.InnerText = ResourceUtility.GetResourceString("multipages_gip_remove");
                table.Rows[0].Cells[2].Controls.Add(removeButton);
                table.Rows[0].Cells[3].Style["padding-left"] = "10px";
                this.BuildSelectElement(table.Rows[0].Cells[4], "SelectResult");
                base.Controls.Add(table);
                // These IDs must match the IDs given to the selects and buttons above.
                this._pickerEnabler.CandidateControlId = "SelectCandidate";
                this._pickerEnabler.ResultControlId = "SelectResult";
                this._pickerEnabler.AddButtonId = "AddButton";
                this._pickerEnabler.RemoveButtonId = "RemoveButton";
            });
        }

        public override void Focus()
        {
            TryCatch.Run(delegate {
                base.EnsureChildControls();
                // Finds the candidate list by its ID and focuses it only if it is found.
                HtmlSelect select = (HtmlSelect) this.FindControl("SelectCandidate");
                if (select != null)
                {
                    select.Focus();
                }
            });
        }

        private void BuildSelectElement(HtmlTableCell cell, string selectId)
        {
            cell.Attributes["class"] = "ms-input";
            SPHtmlSelect select = new SPHtmlSelect();
            select.ID = selectId;
            // Fixed width and height. Multiple allows several entries to be chosen at once.
            select.Width = 0x8f;
            select.Height = 0x7d;
            select.Multiple = true;
            cell.Controls.Add(select);
        }
    }
}

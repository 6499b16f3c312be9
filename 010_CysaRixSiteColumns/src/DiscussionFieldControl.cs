/*
 * Shows and edits a discussion thread kept in a list item field. The thread's records are held in
 * view state as XML. BuildDiscussionRecords turns them into controls, and each comment's
 * Edit/Delete/Update/Cancel links post back through __doPostBack to RaisePostBackEvent. That
 * method changes the record list, writes it back to view state and rebuilds the controls. The
 * index of the comment open for editing is carried between postbacks in a hidden form field, which
 * OnPreRender writes and OnInit reads. On save, UpdateFieldValueInItem keeps any open edit,
 * appends the newly typed comment and stores both the XML and the rendered HTML as the field
 * value.
 */
namespace CysaRix.SiteColumns
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;

    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using CysaRix.SharePoint.Common;
    using CysaRix.SharePoint.Common.Common;
using CysaRix.SiteColumns.Resources.RunTime;

[System.CLSCompliant(false)]
    public class DiscussionFieldControl : RichTextField, IPostBackEventHandler
    {
        /// <summary>
        /// The numeric values index IMAGES_CommentCommand and STRINGS_CommentCommand and form the
        /// first part of the postback argument, so their order must match both arrays.
        /// </summary>
        internal enum CommentCommand
        {
            Edit = 0, Delete = 1, Update = 2, Cancel = 3
        }
        /// <summary>
        /// Image file names, indexed by (int)CommentCommand; RenderCommentComandButton appends them
        /// to the layouts image folder.
        /// </summary>
        internal static readonly string[] IMAGES_CommentCommand = new string[4] {
            /*Edit  */ "EDIT.GIF", 
            /*Delete*/ "DELETE.GIF", 
            /*Update*/ "SAVE.GIF", 
            /*Cancel*/ "CANCEL.GIF", 
          
        };
        /// <summary>
        /// Localized captions in the same index order, used both as link text and as image alt
        /// text.
        /// </summary>
        internal string[] STRINGS_CommentCommand = new string[4] {  
            /*Edit*/  CysaRix_Discussion.txt_Comment_Edit, 
            /*Delete*/ CysaRix_Discussion.txt_Comment_Delete,
            /*Update*/ CysaRix_Discussion.txt_Comment_Update,
            /*Cancel*/ CysaRix_Discussion.txt_Comment_Cancel
          
        };


        /// <summary>
        /// Index, in stored order rather than display order, of the record whose editor is open; -1
        /// means no record is being edited.
        /// </summary>
        private int _editRecordIndex = -1;
        /// <summary>
        /// Backing store for Value; UpdateFieldValueInItem puts the DiscussionValue built on save
        /// here.
        /// </summary>
        private object _value = "";
        private Control _recordsContainer;
        private InputFormTextBox _commentEditor;

        public int EditRecordID
        {
            get { return this._editRecordIndex; }
            set { this._editRecordIndex = value; }
        }

        public string XML
        {
            // The first read seeds view state from the item's stored XML, so later postbacks work
            // on the edited copy instead of the item value; the result is never null.
            get
            {
                if (ViewState["XML"] == null)
                {
                    string val = this.ItemFieldXmlValue;
                    this.ViewState["XML"] = String.IsNullOrEmpty(val) ? "" : val;
                }
                return (string)(this.ViewState["XML"] ?? "");
            }
            set
            {
                this.ViewState["XML"] = value;
            }
        }

        internal DiscussionValue ItemFieldMCValue
        {
            get { return this.ItemFieldValue as DiscussionValue; }
        }

        public string ItemFieldHtmlValue
        {
            get { return this.ItemFieldMCValue != null ? this.ItemFieldMCValue.Html : ""; }
        }

        public string ItemFieldXmlValue
        {
            get { return this.ItemFieldMCValue != null ? this.ItemFieldMCValue.XML : ""; }
        }

        public override object Value
        {
            get
            {
                // Returns only the object last assigned here, initially an empty string, so the
                // DiscussionValue set in UpdateFieldValueInItem is what this getter yields.
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The edit index is restored only on edit-mode postbacks, early in the lifecycle, so
            // that records built later can open the editor for that record.
            if (!this.DesignMode && this.ControlMode == SPControlMode.Edit && this.Page.IsPostBack)
            {
                string editRecordIndex = this.Page.Request.Form[this.UniqueID + "EditRowIndex"];
                if (!string.IsNullOrEmpty(editRecordIndex))
                {
                    int index = -1;
                    // An unparsable value leaves the index at -1, so no editor opens.
                    if (int.TryParse(editRecordIndex, out index))
                    {
                        this._editRecordIndex = index;
                    }
                }
            }
        }

        public override void UpdateFieldValueInItem()
        {
            // The open edit is stored into the records before the new comment is appended, so both
            // changes land in one saved value; a null record from CreateNewDiscussionRecord adds
            // nothing.
            TryCatch.Run(() =>
            {
                string text = base.Text;

                DiscussionValue value = this.ItemFieldMCValue;
                // Built from the view-state copy, so deletions and edits made by earlier postbacks
                // are included.
                DiscussionRecordColection recods = new DiscussionRecordColection(this.XML);

                if (this.ControlMode == SPControlMode.Edit && 0 <= this.EditRecordID)
                {
                    this.SaveCommentChanges(recods, this.EditRecordID);

                }

                DiscussionRecord record = DiscussionField.CreateNewDiscussionRecord(text, this.Web);
                if (record != null)
                {
                    recods.Add(record);
                }
                DiscussionField dcField = (DiscussionField)this.Field;
                // Stores both forms: XML in stored order, and HTML ordered by the field's
                // ChronologicalOrder setting.
                value = recods.ToMultiColumnValue(dcField.ShowUserLogin, dcField.DateMode, dcField.ChronologicalOrder, dcField.SignaturePosition, this.Web);
                this.Value = value;
                base.UpdateFieldValueInItem();
            });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);


            // Re-emits the hidden field on each postback so the open edit survives the next round
            // trip.
            if (this.Page.IsPostBack && -1 != this._editRecordIndex)
            {
                this.Page.ClientScript.RegisterHiddenField(this.UniqueID + "EditRowIndex", this._editRecordIndex.ToString());
            }
        }
        protected override void RenderFieldForDisplay(HtmlTextWriter output)
        {
            TryCatch.Run(() =>
            {
                DiscussionField dcField = this.Field as DiscussionField;
                // Display mode uses the field's HTML rendering; empty output is replaced by the
                // localized "no entries" text.
                string text = dcField != null ? dcField.GetFieldValueAsHtml(this.ItemFieldValue) : "";
                if (string.IsNullOrEmpty(text))
                {
                    text = CysaRix_Discussion.txt_NoExistingEntries;
                }
                output.Write(text);
            });
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(() =>
            {
                DiscussionField dcField = (DiscussionField)this.Field;
                // The records are built only in edit mode when the item already has a value.
                if (dcField != null && this.ControlMode == SPControlMode.Edit && this.ItemFieldValue != null )
                {
                    this._recordsContainer = new HtmlGenericControl("div");

                    this.BuildDiscussionRecords();
                    // Reverse order lists the newest record first and places the records after the
                    // base rich-text editor; otherwise the records go before the editor, so the
                    // newest record sits next to it.
                    if (dcField.ChronologicalOrder == DiscussionChronologicalOrder.ReverseChronological)
                    {
                        this.Controls.Add(this._recordsContainer);
                    }
                    else
                    {
                        this.Controls.AddAt(0, this._recordsContainer);   
                    }
                }
            });
        }

        /// <summary>
        /// The loop runs in display order, but index is the stored position, so the buttons, the
        /// EditRecordID check and postback arguments all use stored indexes. For example, with 3
        /// records in reverse order, i=0 maps to index 2.
        /// </summary>
        private void BuildDiscussionRecords()
        {
            DiscussionField dcField = (DiscussionField)this.Field;
            DiscussionRecordColection recods = new DiscussionRecordColection(this.XML);
            int count = recods.Count;
            for (int i = 0; i < count; i++)
            {
                int index = dcField.ChronologicalOrder == DiscussionChronologicalOrder.ReverseChronological ? count - i - 1 : i;
                DiscussionRecord record = recods[index];

                // Rights are checked per record against that record's author.
                bool canUserEditComment = this.DoesUserHaveRightToEditComments(record.UserID);
                string signatureHTML = record.GetSignatureHTML(dcField.ShowUserLogin, dcField.DateMode, dcField.SignaturePosition, this.Web);

                if (canUserEditComment)
                {
                    string commentSelectionHTML = this.RenderCommentsButton(index);

                    // Wraps the signature and the button toolbar in one table; for UnderComment
                    // the margin is on top and the cell aligns to bottom, otherwise the margin is
                    // at the bottom and it aligns to top.
                    signatureHTML = string.Format(@"
<table cellpadding='0' cellspacing='0' width='100%' style='margin-{2}:5px'>
<tr>
    <td class='ms-formbody' style='border-width:0px;margin: 0px;padding:0px;vertical-align:{3};'>
        {0}
    </td>
    <td align='right'>
        {1}
    </td>
</tr>
</table>", string.IsNullOrEmpty(signatureHTML) ? "&nbsp;" : signatureHTML, commentSelectionHTML
                    , dcField.SignaturePosition == DiscussionSignaturePosition.UnderComment ? "top" : "bottom"
                    , dcField.SignaturePosition == DiscussionSignaturePosition.UnderComment ? "bottom" : "top"
                    );
                }

                // Only the record matching EditRecordID gets an editor, so at most one
                // InputFormTextBox exists and its fixed ID keeps the posted text mapped to it
                // across postbacks.
                if (this.EditRecordID == index && canUserEditComment != false)
                {
                    LiteralControl css = new LiteralControl();
                    css.Text = signatureHTML;
                  
                    var commentExitor = new HtmlGenericControl("div");
                    this._commentEditor = new InputFormTextBox();
                    this._commentEditor.ID = "CommentEditor" ;
                    this._commentEditor.RichText = true;
                    this._commentEditor.RichTextMode = SPRichTextMode.FullHtml;  
                    this._commentEditor.Text = record.HTML;
                    this._commentEditor.CssClass = "ms-long";
                    this._commentEditor.TextMode = TextBoxMode.MultiLine;
                    this._commentEditor.Rows = 4;
                    commentExitor.Controls.Add(this._commentEditor);

                    // With UnderComment the signature comes before the editor, matching the record
                    // layout in DiscussionRecord.ToHTML; otherwise it follows.
                    if (dcField.SignaturePosition == DiscussionSignaturePosition.UnderComment)
                    {

                        this._recordsContainer.Controls.Add(css);
                        this._recordsContainer.Controls.Add(commentExitor);
                     }
                    else
                    {
                        this._recordsContainer.Controls.Add(commentExitor);
                        this._recordsContainer.Controls.Add(css);
                    }

                }
                else
                {
                    // Read-only records reuse the signature built above, including its toolbar
                    // when the user may edit.
                    LiteralControl html = new LiteralControl();
                    html.Text = record.ToHTML(dcField.ShowUserLogin, dcField.DateMode, dcField.SignaturePosition, this.Web, signatureHTML);
                    this._recordsContainer.Controls.Add(html);

                }

            }

           
        }

        private string RenderCommentsButton( int commentIndex)
        {
            // Off SharePoint 2010 the toolbar has three cells with a "|" separator in the middle;
            // on 2010 it has two cells and no separator.
            bool use12HivePath = !Utility.IsSharePoint2010;
            int countInRow = use12HivePath ? 3 : 2;
            HtmlTableEx hTable = new HtmlTableEx(1, countInRow);

            if (!Utility.IsSharePoint2010)
            {
                hTable.Attributes["class"] = "ms-toolbar";
            }

            hTable.CellPadding = 2;
            var tdEdit = hTable.Rows[0].Cells[0];
            var tdDelete = hTable.Rows[0].Cells[use12HivePath ? 2 : 1];

            tdEdit.Attributes["class"] = "ms-toolbar";
            if (use12HivePath)
            {
                var tdSepatator = hTable.Rows[0].Cells[1];
                tdSepatator.Attributes["class"] = "ms-separator";
                tdSepatator.InnerHtml = "|";
            }
            tdDelete.Attributes["class"] = "ms-toolbar";

            // The record being edited shows Update/Cancel; other records show Edit/Delete, and
            // Delete gets a confirmation prompt.
            if (this.EditRecordID == commentIndex)
            {
                this.RenderCommentComandButton(tdEdit, DiscussionFieldControl.CommentCommand.Update, commentIndex, "");
                this.RenderCommentComandButton(tdDelete, DiscussionFieldControl.CommentCommand.Cancel, commentIndex, "");

            }
            else
            {
                this.RenderCommentComandButton(tdEdit, DiscussionFieldControl.CommentCommand.Edit, commentIndex, "");
                this.RenderCommentComandButton(tdDelete, DiscussionFieldControl.CommentCommand.Delete, commentIndex, CysaRix_Discussion.txt_ConfirmDeleteMessage);
            }
            // Returned as an HTML string, so these controls never join the page's control tree;
            // the links act only through their onclick script.
            return ControlUtility.GetControlHTML(hTable);
        }

        private void RenderCommentComandButton(Control parent, DiscussionFieldControl.CommentCommand commandType, int CommentID, string clientScript)
        {
            // The image link and the text link trigger the same postback; their IDs embed the
            // command number and the record index.
            var imageLink = this.RenderLinkButton(commandType, clientScript, CommentID, string.Format("CommentCommandImg_{0}_{1}", (int)commandType, CommentID));
            var textLink = this.RenderLinkButton(commandType, clientScript, CommentID, string.Format("CommentCommand_{0}_{1}", (int)commandType, CommentID));
            textLink.InnerHtml = STRINGS_CommentCommand[(int)commandType];

            var table = new HtmlTableEx(1, 2);
            table.CellPadding = 0;
            var leftCell = table.Rows[0].Cells[0];
            var rightCell = table.Rows[0].Cells[1];
            leftCell.Attributes["class"] = "ms-toolbar";
            rightCell.Attributes["class"] = "ms-toolbar";
            rightCell.Style[HtmlTextWriterStyle.PaddingLeft] = "1px";
            rightCell.Style[HtmlTextWriterStyle.PaddingRight] = "1px";
            leftCell.Style[HtmlTextWriterStyle.PaddingLeft] = "1px";
            leftCell.Style[HtmlTextWriterStyle.PaddingRight] = "1px";
            // Edit gets wider padding on its text cell than the other commands.
            if (commandType == CommentCommand.Edit)
            {
                rightCell.Style[HtmlTextWriterStyle.PaddingLeft] = "3px";
                rightCell.Style[HtmlTextWriterStyle.PaddingRight] = "5px";
            }
            

            HtmlImage img = new HtmlImage();
            img.Alt = STRINGS_CommentCommand[(int)commandType];
            img.Src = string.Format("~/_layouts/images/CysaRix.SiteColumns/Discussion/{0}", IMAGES_CommentCommand[(int)commandType]);
            img.Border = 0;
            imageLink.Controls.Add(img);
            leftCell.Controls.Add(imageLink);
            rightCell.Controls.Add(textLink);
            parent.Controls.Add(table);
        }

        private HtmlAnchor RenderLinkButton(DiscussionFieldControl.CommentCommand commandType, string confirmMessage, int CommentID, string id)
        {
            var result = new HtmlAnchor();
            result.Attributes["href"] = "#";
            // The postback argument is "command_index"; for example, Delete on stored record 2
            // gives "1_2". return false keeps the "#" href from navigating.
            string clientScript = string.Format("__doPostBack('{0}','{1}_{2}');return false;",
                this.UniqueID,
                ((int)commandType).ToString(),
                CommentID.ToString());                
            // Wrapping the call in confirm means that dismissing the dialog skips the postback.
            result.Attributes["onclick"] = string.IsNullOrEmpty(confirmMessage) ? clientScript : string.Format("if( confirm ('{0}') ) {1}", confirmMessage, clientScript);
            return result;
        }

        private bool DoesUserHaveRightToEditComments(int userCommentAuthorID)
        {
            bool canUserEditComment = false;

            var dcField = (DiscussionField)this.Field;
            DiscussionEditComments dcCommentsEditPermissions = dcField.CommentsEditPermissions;
            SPUser currUser = this.Web.CurrentUser;
            // Users with ID 0 or below get no rights; the final author check cannot grant them any
            // either, because it requires a positive author ID that equals the current ID.
            if (currUser.ID <= 0)
            {
                canUserEditComment = false;
            }
            else if ((dcCommentsEditPermissions & DiscussionEditComments.SiteAdmin) != 0 && currUser.IsSiteAdmin)
            {
                canUserEditComment = true;
            }else if( (dcCommentsEditPermissions & DiscussionEditComments.ListOwner) != 0 )
            {
                // ListOwner is judged by whether the current user is the list's author.
                if (this.List.Author.ID.Equals(currUser.ID))
                {
                    canUserEditComment = true;
                }
            } 
            // Records with UserID 0 never pass the author check, so only users granted rights by
            // the site-admin or list-owner rules can edit them.
            if(!canUserEditComment && ( dcCommentsEditPermissions & DiscussionEditComments.Users) != 0 && 0 < userCommentAuthorID
                &&  userCommentAuthorID.Equals(currUser.ID))
            {
                canUserEditComment = true;
            }
            return canUserEditComment;
        }

        private void SaveCommentChanges(DiscussionRecordColection records, int recordId)
        {
            // Does nothing when no editor was built or the index falls outside the list; it
            // changes only the in-memory record, and callers persist it through XML.
            if (this._commentEditor != null && 0 <= recordId && recordId < records.Count)
            {
                DiscussionRecord record = records[recordId];
                 record.HTML =  this._commentEditor.Text;
            }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            if (!string.IsNullOrEmpty(eventArgument))
            {
                // Arguments that do not split into exactly two parts are ignored.
                string[] tempArgs = eventArgument.Split('_');
                if (2 == tempArgs.Length)
                {
                    DiscussionFieldControl.CommentCommand commandType = (DiscussionFieldControl.CommentCommand)int.Parse(tempArgs[0]);
                    int commentIndex = int.Parse(tempArgs[1]);
                    DiscussionRecordColection records = new DiscussionRecordColection(this.XML);
                    // The rights check runs against the view-state records as they stand before
                    // this command is applied.
                    bool canChangeComment = 0 <= commentIndex && commentIndex < records.Count
                        && this.DoesUserHaveRightToEditComments(records[commentIndex].UserID);

                    switch (commandType)
                    {

                            case DiscussionFieldControl.CommentCommand.Delete:
                            if (canChangeComment)
                            {
                                // An open edit is saved before the list changes so its typed text
                                // is not lost on rebuild. EditRecordID then shifts with the
                                // removal; for example, editing 3 and deleting 1 leaves the edit
                                // on 2.
                                if (-1 != this.EditRecordID)
                                {
                                    this.SaveCommentChanges(records, this.EditRecordID);
                                }
                                records.RemoveAt(commentIndex);
                                if (this.EditRecordID == commentIndex)
                                {
                                    this.EditRecordID = -1;
                                }
                                else if (this.EditRecordID > commentIndex)
                                {
                                    this.EditRecordID--;
                                }
                            }
                            break;
                        case DiscussionFieldControl.CommentCommand.Edit:
                            if (canChangeComment)
                            {
                                // Switching to another record first keeps the text typed into the
                                // one currently open.
                                if (-1 != this.EditRecordID)
                                {
                                    this.SaveCommentChanges(records, this.EditRecordID);
                                }
                                this.EditRecordID = commentIndex;
                            }
                            break;
                        case DiscussionFieldControl.CommentCommand.Update:
                            this.SaveCommentChanges(records, this.EditRecordID);
                            this.EditRecordID = -1;
                            break;
                        case DiscussionFieldControl.CommentCommand.Cancel:
                            // Cancel only closes the editor; its text is never copied into the
                            // records, so it is discarded.
                            this.EditRecordID = -1;
                            break;
                    }

                    // Persists the changed list to view state and rebuilds the record controls,
                    // which relies on the container created in CreateChildControls.
                    this.XML = records.ToXML(); 
                    this._recordsContainer.Controls.Clear();
                    this.BuildDiscussionRecords();
                }
            }
        }
    }
}

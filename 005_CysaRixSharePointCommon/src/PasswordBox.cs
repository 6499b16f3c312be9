/*
 * A password text box that keeps its value across postbacks in encrypted view state and displays a
 * mask of up to eight asterisks instead of the real text. On postback, OnLoad decides whether the
 * posted text is a new password, a cleared box or the unchanged mask sent back.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Text;

namespace CysaRix.SharePoint.Common
{
    public class PasswordBox : TextBox
    {
        public PasswordBox() 
        {
            TextMode = TextBoxMode.Password;
            CssClass = "ms-input";
        }

        public string Password
        {
            get
            {
                return (string)( ViewState["Password"] ?? "");
            }
            set
            {
                ViewState["Password"] = value;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Registered before the page loads its view state, which then holds the password
            // encrypted.
            Page.RegisterRequiresViewStateEncryption();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (Page.IsPostBack && Visible)
            {
                if (string.IsNullOrEmpty(Text))
                {
                    Password = "";
                }
                else
                {
                    // Posted text equal to the mask for its own length means the box was left
                    // untouched, so the stored password is kept.
                    if (Text != GetPasswordStars(Text.Length))
                    {
                        Password = Text;
                    }
                }
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.AutoComplete, "off");

            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Password))
            {
                // For example, a nine-character password renders as eight asterisks, because
                // GetPasswordStars caps the count at eight.
                Attributes["value"] = GetPasswordStars(Password.Length);
            }

            base.Render(writer);
        }

        private string GetPasswordStars(int length)
        {
            StringBuilder sb = new StringBuilder();
            int count = Math.Min(length, 8);
            for (int i = 0; i < count; i++)
            {
                sb.Append("*");
            }
            return sb.ToString();
        }
    }
}

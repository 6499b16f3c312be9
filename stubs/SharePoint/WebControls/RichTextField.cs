// Stand-in for the text of SharePoint's rich text field control (RichTextField.Text): the HTML in
// its editor (here the multi-line text box of the note field it derives from).
namespace Microsoft.SharePoint.WebControls
{
    public partial class RichTextField
    {
        public string Text
        {
            get
            {
                EnsureChildControls();
                return textBox == null ? null : textBox.Text;
            }
            set
            {
                EnsureChildControls();
                if (textBox != null)
                {
                    textBox.Text = value;
                }
            }
        }
    }
}

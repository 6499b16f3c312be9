/*
 * Named option sets for a category field: view and edit formats, alignment, look and tooltip
 * style. The field controls pass CategoryLook's number into client script.
 */
namespace CysaRix.SiteColumns
{
    public enum CategoreViewFormatType
    {
        Image = 0,
        ImageAndText = 1,
        Text = 2,
        AsInListView = 3
    }

    public enum CategoryAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public enum CategoryEditFormatType
    {
        DropDown = 0,
        RadioButtons = 1,
        CheckBoxes = 2
    }

    public enum CategoryLook
    {
        Simple = 0,
        Advanced = 1
    }

    public enum ToolTipStyle
    {
        SharePointTheme = 0,
        Simple = 1
    }
}

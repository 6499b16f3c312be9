/*
 * Declares two enumerations: three email display states and four recipient selection kinds.
 */
namespace CysaRix.WebParts
{
    public enum EmailDisplayMode
    {
        Preview,
        NewEmail,
        EmailSent
    }

    public enum EmailSelectionType
    {
        User,
        SPGroup,
        DL,
        EmailAddress
    }
}

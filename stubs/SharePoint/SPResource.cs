// Stand-in for SharePoint's own UI text resources: plain English texts for the names the suite asks
// for, with their {0}-style arguments; any other name is returned as it is.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public static class SPResource
    {
        private static readonly Dictionary<string, string> s_texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "InvalidQueryString", "The query string parameter {0} is not valid." },
            { "MissingRequiredField", "You must specify a value for this required field." },
            { "LookupFieldNoneOption", "(None)" },
            { "PrependIdFormat", "{0} ({1})" },
            { "DependentLookupsNotDeleted", "The dependent columns could not be deleted." },
            { "InvalidPrimaryLookup", "The primary lookup column is not valid." },
            { "CannotCreateFieldOfGivenType", "A column of this type cannot be created." },
            { "TooManyIndexedFieldsFromFldEdit", "This list has too many indexed columns." },
            { "CalendariconAltText", "Select a date from the calendar." },
            { "DatePickerPreviousMonth", "Previous month" },
            { "DatePickerNextMonth", "Next month" },
            { "TitlePrefixForDeletedException", "Deleted: " },
            { "TodayDate", "Today is {0}" },
            { "FailedToSaveWebConfig", "The web.config file {0} could not be saved." },
            { "WebConfigModificationError", "The web.config file {0} could not be changed." },
            { "WebConfigModNodeNotFound", "In {0}, the node {1} was not found." },
            { "WebConfigEmptyChildNodeValue", "The change {0} has no value." },
            { "DropDownChoiceDropDownToolTip", "Choose an option" },
            { "DropDownChoiceButtonToolTip", "Specify your own value" },
            { "ErrorMessageValidatorRange", "The value must be between {0} and {1}." },
            { "InputLengthGreaterThanMaxLength", "The value may not contain more than {0} characters." }
        };

        public static string GetString(string strId, params object[] values)
        {
            string text;
            if (!s_texts.TryGetValue(strId, out text))
            {
                return strId;
            }
            return values == null || values.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, values);
        }

        /// <summary>
        /// The culture is ignored in this stub, unlike SharePoint, which picks the text of that
        /// culture.
        /// </summary>
        public static string GetString(CultureInfo culture, string strId, params object[] values)
        {
            return GetString(strId, values);
        }
    }
}

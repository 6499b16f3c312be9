// Stand-in for SharePoint's custom action registrations: an action with RegistrationType "List"
// shows only for lists made from the template its RegistrationId names (101: document libraries).
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal static partial class SPCustomActions
    {
        private static bool Registered(SPWeb web, XElement action, Guid listId)
        {
            if (!string.Equals((string)action.Attribute("RegistrationType"), "List", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            SPList list = listId == Guid.Empty ? null : web.Lists.GetList(listId, false);
            return list != null && ((int)list.BaseTemplate).ToString(CultureInfo.InvariantCulture) == (string)action.Attribute("RegistrationId");
        }
    }
}

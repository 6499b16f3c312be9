/*
 * A ScriptControlDescriptor that ties a client type to an element ID. The control-based
 * constructor also sends the control's UniqueID as "name", and GetScript is made public.
 */
using System;
using System.Web.UI;

namespace CysaRix.WebParts
{
    public class CommonScriptControlDescriptor : ScriptControlDescriptor
    {
        public CommonScriptControlDescriptor(string type, Control ctrlHost)
            : base(type, ctrlHost.ClientID)
        {
            AddProperty("name", ctrlHost.UniqueID);
        }

        public CommonScriptControlDescriptor(String type, String sClientID)
            : base(type, sClientID)
        {
        }

        public new string GetScript()
        {
            return base.GetScript();
        }
    }
}

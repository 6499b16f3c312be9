using System.Web.UI;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Descriptor for client components.
    /// </summary>
    public class CommonScriptControlDescriptor : ScriptControlDescriptor
    {
        public CommonScriptControlDescriptor(string type, string elementId) : 
            base(type, elementId)
        {
        }

        /// <summary>
        /// Public acces to protected method GetScript().
        /// </summary>
        /// <returns></returns>
        public string GetScript()
        {
            return base.GetScript();
        }
    }
}

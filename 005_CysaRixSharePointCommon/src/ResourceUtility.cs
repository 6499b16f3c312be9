using System;
using System.Globalization;
using System.Web;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// A utility class to retrieve String Table resources.
    /// </summary>
    /// <remarks>
    /// Based on the MOSS "Windows SharePoint Service" local string
    /// resource table "wss.resx" (located in the "12\Resources" folder).
    /// </remarks>
    /// <example>
    /// You can use the WSS ID strings like "{wss:SPFieldFolderScriptNewItem}"
    /// <code>
    /// string text = ResourceUtility.GetResourceString("SPFieldFolderScriptNewItem");
    /// </code>
    /// </example>
    /// <seealso cref="http://msdn2.microsoft.com/en-us/library/system.web.httpcontext.getlocalresourceobject(http://msdn2.microsoft.com/en-us/library/system.web.httpcontext.getlocalresourceobject(VS.80).aspx)"/>
    /// <seealso cref="http://msdn2.microsoft.com/en-us/library/system.web.httpcontext.getglobalresourceobject(http://msdn2.microsoft.com/en-us/library/system.web.httpcontext.getglobalresourceobject(VS.80).aspx)"/>
    public class ResourceUtility
    {
        /// <summary>
        /// Returns an object value of the specified resource identifier.
        /// The method uses default <em>Current UI Culture</em> to retrieve a resource.
        /// </summary>
        /// <param name="strId">A resource key identifier.</param>
        /// <returns>Corresponding string value of the resource.</returns>
        /// <example>
        /// You can use the WSS resource ID strings like "{wss:SPFieldFolderScriptNewItem}"
        /// <code>
        /// string text = ResourceUtility.GetResourceString("SPFieldFolderScriptNewItem");
        /// </code>
        /// </example>
        public static string GetResourceString(string strId)
        {
            // An empty argument array leaves the resource text unchanged.
            return GetResourceString(strId, new object[]{});
        }

        /// <summary>
        /// Returns an object value of the specified resource identifier
        /// using specified arguments.
        /// The method uses default <em>Current UI Culture</em> to retrieve a resource.
        /// </summary>
        /// <param name="strId">A resource key identifier.</param>
        /// <param name="values">Variable number of value objects assigned to substitute varaibles (%1, %2, etc.)
        /// from the resource value.</param>
        /// <returns>Corresponding string value of the resource.</returns>
        /// <example>
        /// You can use the WSS string table resources like {wss:SPDiffCurrent}
        /// <code>
        /// Current: %1[ by %2], Previous: %3[ by %4]
        /// </code>
        /// <code>
        /// var text = ResourceUtility.GetResourceString("SPDiffCurrent", true, "2/4/2008", null /*original author by*/, "1/28/2008", "Bob");
        /// var text = ResourceUtility.GetResourceString("SPDiffCurrent", true, "2/4/2008", "John", "1/28/2008", "Bob");
        /// </code>
        /// </example>
        public static string GetResourceString(string strId, params object[] values)
        {
            // Looks up the "wss" global resource file in the current UI culture.
            var format = HttpContext.GetGlobalResourceObject("wss", strId, CultureInfo.CurrentUICulture) as string;
            return SubstituteArgumentValues(format, values);
        }

        /// <summary>
        /// Replaces %1, %2 and so on with the values in order; a null value becomes an empty
        /// string.
        /// </summary>
        internal static string SubstituteArgumentValues(string format, params object[] values)
        {
            // Tags are replaced in ascending order, so "%1" also matches the start of "%10" when
            // ten or more values are given.
            for (var i = 0; i < values.Length; ++i)
            {
                var tag = "%" + (i + 1).ToString(CultureInfo.InvariantCulture);
                // A missing resource yields a null format, and Replace then throws when values is
                // non-empty.
                format = format.Replace(tag, values[i] == null ? "" : values[i].ToString());
            }
            return format;
        }
    }
}

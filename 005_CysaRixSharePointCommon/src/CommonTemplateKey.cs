using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// A generic template keys processor.
    /// </summary>
    public abstract class CommonTemplateKey
    {
        private Dictionary<string, string> _keys;
        private SPWeb _web;

        /// <summary>
        /// Builds the string-string dictionary for template keys.
        /// </summary>
        /// <returns>Dictionary of string/string objects, where key is the template keyword, and a value is its respective value.</returns>
        public abstract Dictionary<string, string> BuildKeys();

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTemplateKey"/> class.
        /// </summary>
        /// <remarks>
        /// The current SharePoint context site shall be used.
        /// </remarks>
        public CommonTemplateKey()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTemplateKey"/> class.
        /// </summary>
        /// <param name="web">The SPWeb object.</param>
        public CommonTemplateKey( SPWeb web )
        {
            _web = web;
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public Dictionary<string, string> Keys
        {
            get
            {
                // The keys are built once, on first access, and cached for the lifetime of this
                // instance; later changes to the source data are not picked up.
                if( null == _keys )
                    _keys = BuildKeys();
                return _keys;
            }
        }

        /// <summary>
        /// Gets the site the current context is in, or the site passed in constructor.
        /// </summary>
        /// <value>The site the current context is in.</value>
        public SPWeb Web
        {
            get
            {
                if( null == _web )
                {
                    // When no web was passed to the constructor, the current context web is
                    // captured on first use. This throws outside a SharePoint request.
                    _web = SPContext.Current.Web;
                }

                return _web;
            }
        }

        /// <summary>
        /// Converts the keys to a display text
        /// </summary>
        /// <returns>Display text (keys separated by comma).</returns>
        public string ToDisplayString()
        {
            StringBuilder text = new StringBuilder();
            if( null != Keys && 0 < Keys.Count )
            {
                string key;
                foreach( KeyValuePair<string, string> keyValue in Keys )
                {
                    key = keyValue.Key;

                    // The separator goes between entries only, so a single key yields just its
                    // name and no keys yields an empty string.
                    if( 0 != text.Length ) text.Append( ", " );
                    text.Append( key );
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Replaces the keys in the specified template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns>Template with all keys (if any) replaced with the respective contents.</returns>
        public virtual string ReplaceKeys( string template )
        {            
            string newTemplate = template;
            // Keys are replaced one after another in dictionary order, so text inserted for one
            // key can be replaced again by a later key whose name it contains.
            foreach( KeyValuePair<string, string> keyValue in Keys )
            {
                newTemplate = ReplaceKey( newTemplate, keyValue.Key, keyValue.Value );
            }

            return newTemplate;
        }

        private string ReplaceKey( string template, string key, string html )
        {
            string newTemplate = template;
            // String.Replace is case-sensitive and ordinal, so a keyword must match exactly. A
            // null template throws here unless the dictionary is empty.
            newTemplate = newTemplate.Replace( key, html );

            return newTemplate;
        }
    }
}

/*
 * Models an HTML tag as a dictionary of attributes with uppercase keys. It parses the dictionary
 * from anchor and image markup and writes it back out either as HTML or as a packed `name=value&`
 * string. The tag kind matters: `Img` has no closing tag, uses the image attribute whitelist and
 * the simple parse pattern, while every other tag uses the anchor whitelist and the complex
 * pattern. `PopulateValuesFromPackedAttributeHtml` parses an outer tag, then an image inside it,
 * into two holders, one of which is this instance. It then copies `Src`, `Href` and `Target`
 * across so that this instance knows all three. `Serializer` converts between the dictionary and
 * the URL-encoded packed string, and `RegExConst` holds the parse patterns.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Globalization;
using Microsoft.SharePoint.Utilities;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using Microsoft.SharePoint.Security;
using System.Security.Permissions;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Represents a HtmlTagTypeValue value 
    /// </summary>
    [SharePointPermission(SecurityAction.LinkDemand, ObjectModel=true)]
    [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel=true)]
    public class HtmlTagColumnValue
    {
        #region Constants
        /// <summary>
        /// `HSpace` and `VSpace` are stored like ordinary attributes. When parsing, they can also
        /// be filled from a CSS `margin` inside a `style` attribute.
        /// </summary>
        internal const string ConstHSpaceKey = "HSpace";
        internal const string ConstMargin = "MARGIN";
        internal const string ConstTargetNewWindow = "_blank";
        /// <summary>
        /// The tag's inner content is stored in the same dictionary under this key. It is therefore
        /// packed along with the attributes, but it is never emitted as an attribute, because it is
        /// in neither whitelist.
        /// </summary>
        internal const string ConstTextKey = "HtmlTagText";
        internal const string ConstUseDefaultIconKey = "UseDefaultIcon";
        internal const string ConstVSpaceKey = "VSpace";

        /// <summary>
        /// Whitelist and output order of attributes for every tag other than `Img`. Keys outside
        /// this list are kept but not rendered.
        /// </summary>
        private static readonly string[] ConstAnchorKeyAttributes = new string[]
            {
                HtmlTextWriterAttribute.Href.ToString(),
                HtmlTextWriterAttribute.Target.ToString(),
                HtmlTextWriterAttribute.Title.ToString(),
                HtmlTextWriterAttribute.Class.ToString()
            };

        /// <summary>
        /// Whitelist and output order for `Img`. `Alt` comes before `Src`, so it is emitted before
        /// `Src` whenever both appear.
        /// </summary>
        private static readonly string[] ConstImageKeyAttributes = new string[]
            {
                HtmlTextWriterAttribute.Align.ToString(),
                HtmlTextWriterAttribute.Alt.ToString(),
                HtmlTextWriterAttribute.Border.ToString(),
                HtmlTextWriterAttribute.Height.ToString(),
                ConstHSpaceKey,
                HtmlTextWriterAttribute.Src.ToString(),
                ConstVSpaceKey,
                HtmlTextWriterAttribute.Width.ToString(),
                HtmlTextWriterAttribute.Style.ToString(),
                HtmlTextWriterAttribute.Class.ToString()
            }; 
        /// <summary>
        /// Finds the first pixel number anywhere in the value. For example, "1px solid" gives "1".
        /// </summary>
        private static Regex styleValueOnePx =
            new Regex(@"(\d+)px",RegexOptions.IgnoreCase | RegexOptions.Compiled);
        
        /// <summary>
        /// Requires two pixel values at the start. For example, "4px 8px" gives "4" and "8", while
        /// "0 8px" fails because "0" has no "px".
        /// </summary>
        private static Regex styleValueTwoPx =
            new Regex(@"^[\s]*(\d+)px[\s]*(\d+)px",RegexOptions.IgnoreCase | RegexOptions.Compiled);
        
        #endregion

        /// <summary>
        /// Keys are uppercased by every writer: the indexer, the parser and `Serializer`. Lookups
        /// through the indexer are therefore case-insensitive.
        /// </summary>
        private Dictionary<string, string> packedAttributesDictionary;
        /// <summary>
        /// The text after the opening tag from the last successful parse. The outer parse stores it
        /// here so that the inner image parse can run on it.
        /// </summary>
        private string parsedAdditionalHtmlContent;
        private HtmlTextWriterTag tagName;
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HtmlTagColumnValue()
        {
            this.packedAttributesDictionary = new Dictionary<string, string>();
            this.tagName = HtmlTextWriterTag.Span;
            this.parsedAdditionalHtmlContent = string.Empty;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="htmlTagName">Name of html tag which value is to be produced.</param>
        public HtmlTagColumnValue(HtmlTextWriterTag htmlTagName)
        {
            this.packedAttributesDictionary = new Dictionary<string, string>();
            this.tagName = HtmlTextWriterTag.Span;
            this.parsedAdditionalHtmlContent = string.Empty;
            this.tagName = htmlTagName;
        }

        /// <summary>
        /// Html packed attribute string literal constructor.
        /// </summary>
        /// <param name="htmlString">Value to parse.</param>
        /// <param name="tagName">Tag name expected in htmlString parameter. (must not be null)</param>
        public HtmlTagColumnValue(string htmlString, HtmlTextWriterTag tagName)
            :this(tagName)
        {
            // `this(tagName)` has already created the dictionary and set the tag, and both are
            // needed before parsing.
            this.PopulateValuesFromPackedAttributeHtml(htmlString);
        }

        internal bool IsComplexTag
        {
            // Every tag except `Img` is treated as having a closing tag and inner content.
            get { return HtmlTextWriterTag.Img != this.tagName; }
        }

        /// <summary>
        /// Gets simple html attribute value with specified name in custom attribute dictionary.
        /// </summary>
        /// <param name="propertyName">Attribute name.</param>
        /// <returns>Value for attribute with specified name.</returns>
        public string this[string propertyName]
        {
            get 
            {
                // A missing key or an empty name yields `string.Empty` rather than a lookup
                // failure.
                if (!string.IsNullOrEmpty(propertyName))
                {
                    string allUppperName = propertyName.ToUpperInvariant();
                    if (this.packedAttributesDictionary.ContainsKey(allUppperName))
                    {
                        return this.packedAttributesDictionary[allUppperName];
                    }
                }
                return string.Empty; 
            }
            set
            {
                if (!string.IsNullOrEmpty(propertyName))
                {
                    // Null or empty names are ignored, and an existing key is overwritten. A null
                    // value is stored as given.
                    this.packedAttributesDictionary[propertyName.ToUpperInvariant()] = value;
                }
            }
        }

        /// <summary>
        /// Gets simple html attribute value with specified name in custom attribute dictionary.
        /// </summary>
        /// <param name="htmlAttribute">HTML attribute.</param>
        /// <returns>Value for attribute with specified name.</returns>
        public string this[HtmlTextWriterAttribute htmlAttribute]
        {
            // The enum name is used as the key. For example, `Href` becomes "Href" and then the
            // key "HREF".
            get { return this[htmlAttribute.ToString()]; }
            set { this[htmlAttribute.ToString()] = value; }
        }

        internal string PackedAttributeString
        {
            get 
            {
                return Serializer.SerializePackedAttributeHashTable(this.packedAttributesDictionary); 
            }
            set
            {
                // Merges into the existing dictionary: pairs in the string add or overwrite keys,
                // and keys not in the string keep their values.
                Serializer.DeserializePackedAttributeString(value, ref this.packedAttributesDictionary);
            }
        }

        /// <summary>
        /// Gets html Tag name.
        /// </summary>
        internal HtmlTextWriterTag TagName
        {
            get { return this.tagName; }
        }

        private string TagNameString
        {
            // For example, `Img` gives "img" and `A` gives "a".
            get { return this.tagName.ToString().ToLowerInvariant(); }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/>
        /// that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> 
        /// that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        [SharePointPermission(SecurityAction.Demand, ObjectModel=true)]
        public override string ToString()
        {
            // The inner text comes from the `HtmlTagText` entry, not from a separate field.
            return this.ToStringInternal(this[ConstTextKey]);
        }

        /// <summary>
        /// Generates html output start tag.
        /// </summary>
        /// <returns>Generated html start  tag string.</returns>
        protected virtual string GenerateHtmlAttributesString()
        {
            // An empty dictionary renders no attributes at all, not even the empty `alt` below.
            if (0 == this.packedAttributesDictionary.Count)
            {
                return string.Empty;
            }

            StringBuilder returnStringBuilder = new StringBuilder();

            string[] attributeKeys = ConstAnchorKeyAttributes;
            if (HtmlTextWriterTag.Img == this.tagName)
            {
                attributeKeys = ConstImageKeyAttributes;
            }

            string altKey = HtmlTextWriterAttribute.Alt.ToString();

            // Only whitelisted keys are written, in whitelist order, with HTML-encoded values.
            // `Alt` is written even when empty. For example, an `Img` with only `SRC`=a.png gives
            // ` alt="" src="a.png"`.
            foreach (string key in attributeKeys)
            {
                string encodedValue =
                    SPEncode.HtmlEncode(this[key.ToUpperInvariant()]);
                bool isValidResult = !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(encodedValue);
                bool isEmptyValidAltTag = altKey.Equals(key, StringComparison.OrdinalIgnoreCase);
                
                if (isValidResult || isEmptyValidAltTag)
                {
                    returnStringBuilder.AppendFormat(
                        CultureInfo.InvariantCulture, 
                        " {0}=\"{1}\"",
                        key.ToLowerInvariant(),
                        encodedValue);
                }
            }

            return returnStringBuilder.ToString();
        }

        /// <summary>
        /// Enumerates the raw uppercase keys, including the `HtmlTagText` entry.
        /// </summary>
        internal Dictionary<string, string>.Enumerator  GetEnumerator()
        {
            return this.packedAttributesDictionary.GetEnumerator();
        }

        internal virtual HtmlControl getHtmlControl()
        {
            HtmlControl result = new HtmlGenericControl(this.tagName.ToString());
            // The inner text is added as a literal control without encoding.
            result.Controls.Add(new LiteralControl(this[ConstTextKey]));
            
            string[] attributeKeys = ConstAnchorKeyAttributes;
            if (HtmlTextWriterTag.Img == this.tagName)
            {
                attributeKeys = ConstImageKeyAttributes;
            }

            string altKey = HtmlTextWriterAttribute.Alt.ToString();
            foreach (string key in attributeKeys)
            {
                // Unlike `GenerateHtmlAttributesString`, the value is taken as stored and is not
                // HTML-encoded here.
                string encodedValue
                    = this[key.ToUpperInvariant()];
                bool isValidResult = !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(encodedValue);
                bool isEmptyValidAltTag = altKey.Equals(key, StringComparison.OrdinalIgnoreCase);
                
                if (isValidResult || isEmptyValidAltTag)
                {
                    // The key keeps its whitelist casing here, such as "Href", rather than being
                    // lowercased.
                    result.Attributes[key] = encodedValue;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns true when at least one name/value pair matched, even if nothing was stored
        /// because of it.
        /// </summary>
        private static bool PopulateTagValueAttributesFromHtmlAttributesString(
            string htmlAttributesString, HtmlTagColumnValue valueToPopulate)
        {
            if (null == valueToPopulate || string.IsNullOrEmpty(htmlAttributesString))
            {
                return false;
            }

            if (null == valueToPopulate.packedAttributesDictionary)
            {
                valueToPopulate.packedAttributesDictionary = new Dictionary<string, string>();
            }

            // Pairs may use single quotes, double quotes or bare values. Each value is
            // HTML-decoded before it is stored.
            MatchCollection matchCollection = RegExConst.regexAttribValue.Matches(htmlAttributesString);
            foreach (Match attributeValuePair in matchCollection)
            {
                string attributeName = attributeValuePair.Groups[RegExConst.AttributeNameGroupName].Value;
                string attributeValue = SPHttpUtility.HtmlDecode(attributeValuePair.Groups[RegExConst.AttributeValueGroupName].Value);

                // A `style` attribute is not stored as a whole; only its `margin` and `border`
                // pieces are kept. For example, `style="margin: 4px 8px; border: 1px solid"`
                // yields `VSPACE`=4, `HSPACE`=8 and `BORDER`=1.
                if (HtmlTextWriterAttribute.Style.ToString().Equals(attributeName, StringComparison.OrdinalIgnoreCase))
                {
                    MatchCollection styleAttribValuesCollection = RegExConst.regexStyleAttribValue.Matches(attributeValue);
                    foreach (Match pair in styleAttribValuesCollection)
                    {
                        string styleAttributeName = pair.Groups[RegExConst.AttributeNameGroupName].Value;
                        string styleAttributeValue = pair.Groups[RegExConst.AttributeValueGroupName].Value;
                        if (styleAttributeName.ToUpperInvariant() == ConstMargin.ToUpperInvariant())
                        {
                            Match match2 = styleValueTwoPx.Match(styleAttributeValue);
                            if (match2.Success)
                            {
                                valueToPopulate.packedAttributesDictionary[ConstVSpaceKey.ToUpperInvariant()] = match2.Groups[1].Value;
                                valueToPopulate.packedAttributesDictionary[ConstHSpaceKey.ToUpperInvariant()] = match2.Groups[2].Value;
                            }
                            else
                            {
                                // A single pixel value applies to both axes. For example, "margin:
                                // 6px" sets `VSPACE` and `HSPACE` to 6.
                                Match match = styleValueOnePx.Match(styleAttributeValue);
                                if (match.Success)
                                {
                                    valueToPopulate.packedAttributesDictionary[ConstVSpaceKey.ToUpperInvariant()] = match.Groups[1].Value;
                                    valueToPopulate.packedAttributesDictionary[ConstHSpaceKey.ToUpperInvariant()] = match.Groups[1].Value;
                                }
                            }
                        }
                        else if (styleAttributeName.ToUpperInvariant() == HtmlTextWriterAttribute.Border.ToString().ToUpperInvariant())
                        {
                            Match match3 = styleValueOnePx.Match(styleAttributeValue);
                            if (match3.Success)
                            {
                                valueToPopulate.packedAttributesDictionary[styleAttributeName.ToUpperInvariant()] = match3.Groups[1].Value;
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(attributeName))
                {
                    // Any other named attribute is stored as is, and a repeated name keeps the
                    // last value.
                    valueToPopulate.packedAttributesDictionary[attributeName.ToUpperInvariant()] 
                        = attributeValue;
                }
            }
            return matchCollection.Count > 0;
        }

        private static bool PopulateTagValueFromPackedAttributeHtml(string packedHtmlString, HtmlTagColumnValue valueToPopulate)
        {
            if (null == valueToPopulate || string.IsNullOrEmpty(packedHtmlString))
            {
                return false;
            }

            // The simple pattern used for `Img` takes everything after the first `>` as content.
            // The complex pattern needs a matching closing tag and greedily captures up to the
            // last one.
            string regExPattern = RegExConst.RegExPatternSimpleTag;
            if (valueToPopulate.IsComplexTag)
            {
                regExPattern = RegExConst.RegExPatternComplexTag;
            }
            
            // The lowercase tag name fills `{0}`. The match is case-insensitive, is not anchored,
            // and needs a space after the tag name, so a tag with no attributes does not match.
            regExPattern = string.Format(CultureInfo.InvariantCulture, 
                regExPattern, valueToPopulate.TagNameString);

            Match match = Regex.Match(packedHtmlString, regExPattern);

            if (match.Success)
            {
                PopulateTagValueAttributesFromHtmlAttributesString(
                    match.Groups[RegExConst.AllAtribValuesGroupName].Value,
                    valueToPopulate);
                // Saved so that `PopulateValuesFromPackedAttributeHtml` can parse an image inside
                // this content.
                valueToPopulate.parsedAdditionalHtmlContent =
                    match.Groups[RegExConst.HtmlContentGroupName].Value;
            }

            return match.Success;
        }
        
        internal void PopulateValuesFromPackedAttributeHtml(string packedHtmlString)
        {
            HtmlTagColumnValue valueHolderForLinkInfo;
            HtmlTagColumnValue valueHolderForImageInfoInfo;
            // A non-image instance acts as the outer link holder, with a temporary image holder.
            // An image instance acts as the image holder, with a temporary `A` holder.
            if (this.IsComplexTag)
            {
                //this value is not available, lets populate from packed html string.
                valueHolderForLinkInfo = this;
                valueHolderForImageInfoInfo = 
                    new HtmlTagColumnValue(HtmlTextWriterTag.Img);
            }
            else
            {
                //this value is not available, lets populate from packed html string.
                valueHolderForLinkInfo = new HtmlTagColumnValue(HtmlTextWriterTag.A);
                valueHolderForImageInfoInfo = this;
            }

            // Example with this as `A`, parsing `<a href="x"><img src="y">Hi</a>`. The outer match
            // gives `HREF`=x and the content `<img src="y">Hi`. The inner match gives `SRC`=y and
            // the content "Hi", so the text becomes "Hi".
            if (PopulateTagValueFromPackedAttributeHtml(
                packedHtmlString, valueHolderForLinkInfo))
            {
                if (PopulateTagValueFromPackedAttributeHtml(
                    valueHolderForLinkInfo.parsedAdditionalHtmlContent, 
                    valueHolderForImageInfoInfo))
                {
                    this[ConstTextKey] = valueHolderForImageInfoInfo.parsedAdditionalHtmlContent;
                }
                else
                {
                    this[ConstTextKey] = valueHolderForLinkInfo.parsedAdditionalHtmlContent;
                }
            }
            else if (PopulateTagValueFromPackedAttributeHtml(
                packedHtmlString, valueHolderForImageInfoInfo))
            {
                this[ConstTextKey] = valueHolderForImageInfoInfo.parsedAdditionalHtmlContent;
            }

            // Each holder receives the other's values. Because one holder is this instance, it
            // ends up with all three, and the copied keys are stored even as empty strings.
            valueHolderForLinkInfo[HtmlTextWriterAttribute.Src] = 
                valueHolderForImageInfoInfo[HtmlTextWriterAttribute.Src];

            valueHolderForImageInfoInfo[HtmlTextWriterAttribute.Href] 
                = valueHolderForLinkInfo[HtmlTextWriterAttribute.Href];

            valueHolderForImageInfoInfo[HtmlTextWriterAttribute.Target] 
                = valueHolderForLinkInfo[HtmlTextWriterAttribute.Target];
        }

        [SuppressMessage("Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "1", Justification = "Parameter is not beeing passwerdto outside world, as only string comes from program then printing it, null is not acceptable.")]
        protected internal string ToStringInternal(string innerText)
        {
            // `Img` gets no closing tag, and the inner text follows the opening tag unencoded. For
            // example, this gives `<img alt="" src="a.png">Hi`.
            string leftRightDelimiters = "<{0}{1}>{2}";
            if (this.IsComplexTag)
            {
                leftRightDelimiters = "<{0}{1}>{2}</{0}>";
            }

            return string.Format(
                CultureInfo.InvariantCulture, 
                leftRightDelimiters, 
                this.TagNameString,
                this.GenerateHtmlAttributesString(), 
                innerText);
        }

        internal class Serializer
        {
            #region constants
            private static readonly char[] ConstNameAndValueDelimiters = new char[] { '=' };
            private static readonly char[] ConstNameValuePairDelimiters = new char[] { '&' };
            #endregion

            [SuppressMessage("Microsoft.Design",
                "CA1061:DoNotHideBaseClassMethods",
                Justification = "Internal static class.")]
            internal static void DeserializePackedAttributeString(
                string packedAttributeString, 
                ref Dictionary<string, string> packedAttributesDictionary)
            {
                if (packedAttributesDictionary == null)
                {
                    packedAttributesDictionary = new Dictionary<string, string>();
                }
                
                if (!string.IsNullOrEmpty(packedAttributeString))
                {
                    string[] splitNameValuePairs = 
                        packedAttributeString.Split(ConstNameValuePairDelimiters);
                    int splitNameValuePairsLenght = 0;

                    foreach (string nameValuePair in splitNameValuePairs)
                    {
                        splitNameValuePairsLenght++;
                        // A pair is kept only if splitting on `=` gives exactly two parts with a
                        // non-empty name. For example, "SRC=a.png" is kept, while "X" and "A=b=c"
                        // are dropped, as is the empty piece after the trailing `&`.
                        string[] nameAndValue = nameValuePair.Split(ConstNameAndValueDelimiters);
                        if (2 == nameAndValue.Length && !string.IsNullOrEmpty(nameAndValue[0]))
                        {
                            // The name is uppercased to match the indexer. The value is
                            // URL-decoded, which reverses the encoding applied by
                            // `SerializePackedAttributeHashTable`.
                            packedAttributesDictionary[nameAndValue[0].ToUpperInvariant()] =
                                HttpUtility.UrlDecode(nameAndValue[1]);
                        }
                    }
                }
            }

            [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.TryParse(System.String,System.Int32@)",
                Justification = "Ignore result on purpose.")]
            public static int Int32FromString(string attributeValue)
            {
                int value = 0;

                // Null or non-numeric input gives 0. For example, "12px" gives 0.
                if (!int.TryParse(attributeValue, out value))
                {
                    value = 0;
                }

                return value;
            }

            public static string Int32ToString(int value, int minimumValue)
            {
                string result = string.Empty;
                // Values below the minimum give an empty string. For example, (5, 0) gives "5" and
                // (-1, 0) gives "".
                if (value >= minimumValue)
                {
                    result = value.ToString(CultureInfo.InvariantCulture);
                }

                return result;
            }

            internal static string SerializePackedAttributeHashTable(
                Dictionary<string, string> packedAttributes)
            {
                Dictionary<string, string>.Enumerator iterator
                    = packedAttributes.GetEnumerator();
                StringBuilder allSerializedPairsStringBuilder = new StringBuilder(string.Empty);

                // Every pair, including the last, ends with `&`, for example "SRC=a.png&HREF=x&".
                // Pairs follow the dictionary's enumeration order, and pairs with empty keys are
                // skipped.
                while (iterator.MoveNext())
                {
                    if (!string.IsNullOrEmpty(iterator.Current.Key))
                    {
                        string encodedValue =
                            SPEncode.UrlEncode(iterator.Current.Value);
                        allSerializedPairsStringBuilder.AppendFormat(
                            CultureInfo.InvariantCulture,
                            "{0}{1}{2}{3}",
                            iterator.Current.Key,
                            ConstNameAndValueDelimiters[0],
                            encodedValue,
                            ConstNameValuePairDelimiters[0]);
                    }
                }

                return allSerializedPairsStringBuilder.ToString() ?? string.Empty;
            }
        }

        internal class RegExConst
        {
            #region Constants
            /// <summary>
            /// The options `i` and `n` make the match case-insensitive and capture only the named
            /// groups. The content group is greedy and ends at the last closing tag of that name.
            /// </summary>
            internal const string RegExPatternComplexTag 
                = @"(?in:<{0} (?'AllAttributeValues'[^>]*)>(?'HtmlContent'[\S\s]*)</{0}>)";
            internal const string RegExPatternSimpleTag 
                = @"(?in:<{0} (?'AllAttributeValues'[^>]*)>(?'HtmlContent'[\S\s]*))";
            /// <summary>
            /// A name stops at `=` or a space. A value is single-quoted, double-quoted or a run of
            /// non-space characters, and the bare form may be empty, so `name=` stores an empty
            /// value.
            /// </summary>
            internal const string RegExPatternAtribValues
                = @"(?in:(?'AttibuteNameValuePair'( )?"
                + @"(?'AttributeName'[^= ]*)(( )?=( )?)"
                + @"('(?'AttributeValue'[^']*)'"
                + @"|""(?'AttributeValue'[^""]*)"""
                + @"|(?'AttributeValue'[^ ]+)?)))";
            /// <summary>
            /// Style names stop at `:`, `=` or a space, and each value runs up to the next `;`.
            /// </summary>
            internal const string RegExPatternStyleAtribValues
                = @"(?in:(?'AttibuteNameValuePair'( )?"
                + @"(?'AttributeName'[^:= ]*)(( )?[:=]( )?)"
                + @"(?'AttributeValue'[^;]+)?)"
                + @"(( )?[;]*( )?))";
            internal const string AllAtribValuesGroupName = "AllAttributeValues";
            internal const string AttributeNameGroupName = "AttributeName";
            internal const string AttributeValueGroupName = "AttributeValue";
            internal const string HtmlContentGroupName = "HtmlContent";
            internal const string OutputFormatSimpleTag 
                = "<{0}{1}>{2}";
            internal const string OutputFormatComplexTag 
                = "<{0}{1}>{2}</{0}>";
            internal const string OutputAttributeNameValuePairFormat = " {0}=\"{1}\"";
            /// <summary>
            /// The patterns are compiled once and shared by every instance.
            /// </summary>
            internal static Regex regexAttribValue = 
                new Regex(RegExPatternAtribValues, RegexOptions.Compiled);
            internal static Regex regexStyleAttribValue = 
                new Regex(RegExPatternStyleAtribValues, RegexOptions.Compiled);
            #endregion
        }
    }
}

using System;
using System.Drawing;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Utility class for Color conversion.
    /// </summary>
    public static class ColorUtility
    {
        #region Convert to/from Hexa

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public static string ConvertColorToHex(Color color)
        {
            // Example: FromArgb(255, 128, 0) gives "FF8000". Alpha is dropped, and an empty colour
            // gives "".
            string hex = color.IsEmpty ? "" : String.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
            return hex;
        }

        /// <summary>
        /// Converts to HTML (includes the hash symbol)
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public static string ConvertColorToHtml(Color color)
        {
            if (!color.IsEmpty)
            {
                return "#" + ConvertColorToHex(color);
            }
            return "";
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="colorKnownName">Name of the color known.</param>
        /// <returns></returns>
        public static string ConvertColorToHex(string colorKnownName)
        {
            // An unrecognised name gives a colour that is not IsEmpty but has zero components,
            // which converts to "000000".
            Color color = Color.FromName(colorKnownName);
            return ConvertColorToHex(color);
        }


        /// <summary>
        /// Determines whether the specified color is dark.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>
        /// 	<c>true</c> if the specified color is dark; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsColorDark( Color color )
        {
            bool result = false;
            if (!color.IsEmpty)
            {
                int colorTotal = color.R + color.G + color.B;
                // 382 is about half of the 765 maximum sum. Example: (200, 100, 50) sums to 350
                // and counts as dark. An empty colour is not dark, so IsColorLight returns true
                // for it.
                result = colorTotal < 382;
            }
            return result;
        }
        /// <summary>
        /// Determines whether the specified color is light.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>
        ///     <c>true</c> if the specified color is light; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsColorLight(Color color)
        {
            return !IsColorDark(color);
        }

        /// <summary>
        /// Converts from HTML.
        /// </summary>
        /// <param name="colorHTML">The color HTML.</param>
        /// <returns></returns>
        public static Color FromHtml(string colorHTML)
        {
            Color result = Color.Empty;
            if (!String.IsNullOrEmpty(colorHTML))
            {
                // Parse errors are swallowed and the result stays Color.Empty.
                TryCatch.RunWithoutException(delegate
                {
                    result = System.Drawing.ColorTranslator.FromHtml(colorHTML);
                });
            }
            return result;
        }

        /// <summary>
        /// Converts from hex.
        /// </summary>
        /// <param name="colorHex">Color hex.</param>
        /// <returns></returns>
        public static Color FromHex(string colorHex)
        {
            Color result = Color.Empty;
            if (!String.IsNullOrEmpty(colorHex))
            {
                result = FromHtml("#" + colorHex);
            }
            return result;
        }
        #endregion

        public static Color GiveColorLight(Color color, int delta)
        {
            // Alpha is not carried over, so the result is always fully opaque.
            return Color.FromArgb(GiveColorLight(color.R, delta), GiveColorLight(color.G, delta), GiveColorLight(color.B, delta));
        }
        public static byte GiveColorLight( byte colorValue, int delta )
        {
            // Each channel is clamped to 0..255. Example: 250 + 10 gives 255, and 5 - 10 gives 0.
            return (byte)Math.Min(Math.Max(colorValue + delta, 0), 0xFF);
        }
    }
}

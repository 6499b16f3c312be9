/*
 * Holds one category as a serializable name and color, identified by a random GUID string, so that
 * a list of them can live in view state.
 */
using System;
using System.Drawing;
using CysaRix.SharePoint.Common;


namespace CysaRix.SiteColumns
{
    [Serializable()]
    public class CategoryElement
    {
         /// <summary>
         /// Assigned only in the private constructor as 32 hex digits without hyphens ("N" format);
         /// there is no setter.
         /// </summary>
         string m_Id;
        public string Id
        {
            get
            {
                return m_Id;
            }
        }

        string m_CategoryName = string.Empty;
        Color m_CategoryColor = Color.LightGray;

        public string Name
        {
            get
            {
                return m_CategoryName;
            }
            set
            {
                // Trims first and then removes every ';' and '|'; the constructors only trim, so
                // those characters survive there. A null value throws at Trim.
                m_CategoryName = value.Trim();
                m_CategoryName = m_CategoryName.Replace(";", "");
                m_CategoryName = m_CategoryName.Replace("|", "");
            }
        }

        public Color Color
        {
            get
            {
                return m_CategoryColor;
            }
            set
            {
                m_CategoryColor = value;
            }
        }
        public string ColorHex
        {
            get
            {
                return ColorUtility.ConvertColorToHex(this.Color);
            }
        }

        private CategoryElement()
        {
            m_Id = System.Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Chains to the private constructor, so each instance gets a fresh Id.
        /// </summary>
        public CategoryElement(string CategoryName)
            : this()
        {
            m_CategoryName = CategoryName.Trim();

        }

        public CategoryElement(string CategoryName, Color CategoryColor)
            : this(CategoryName)
        {
            m_CategoryColor = CategoryColor;
        }

    }
}

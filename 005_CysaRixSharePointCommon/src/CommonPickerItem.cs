/*
 * Holds one picker choice: its order, id, name, description HTML and group, set once through the
 * internal constructor and exposed read-only. Only Enabled can change after creation.
 */
namespace CysaRix.SharePoint.Common
{
    public class CommonPickerItem
    {
        private string m_descriptionHtml;
        private string m_group;
        private string m_id;
        private string m_name;
        private int m_order;
        /// <summary>
        /// Items start enabled until Enabled is set to false.
        /// </summary>
        private bool _enabled = true;

        /// <summary>
        /// The constructors are internal, so instances can only be created inside this assembly.
        /// This parameterless one leaves every field except _enabled at its default.
        /// </summary>
        internal CommonPickerItem()
        {
        }

        internal CommonPickerItem(int order, string id, string name, string descriptionHtml, string group)
        {
            this.m_order = order;
            this.m_id = id;
            this.m_name = name;
            this.m_descriptionHtml = descriptionHtml;
            this.m_group = group;
        }

        public string DescriptionHtml
        {
            get
            {
                return this.m_descriptionHtml;
            }
        }

        public string Group
        {
            get
            {
                return this.m_group;
            }
        }

        public string Id
        {
            get
            {
                return this.m_id;
            }
        }

        public string Name
        {
            get
            {
                return this.m_name;
            }
        }

        public int Order
        {
            get
            {
                return this.m_order;
            }
        }

        /// <summary>
        /// If to hide the item in list
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }
}

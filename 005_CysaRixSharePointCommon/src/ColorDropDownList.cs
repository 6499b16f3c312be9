/*
 * Provides a drop-down of named colors whose item values are hex codes without the leading #. Each
 * option is painted with its own color and with white or black text depending on how dark the
 * color is. The selected color is also copied to the control's own background and text color. When
 * AllowUserDefinedColor is on, the first item is a user-defined slot that takes any color not in
 * the list. On every change, a client script registered in OnPreRender is called before any
 * existing onchange script.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using CysaRix.SharePoint.Common.Common;


namespace CysaRix.SharePoint.Common
{
    public class ColorDropDownList : DropDownList
    {
        public Color SelectedColor
        {
            get
            {
                Color color = Color.Empty;

                if (!string.IsNullOrEmpty(SelectedValue))
                {
                    // Values are stored without '#', so it is added back before parsing. An empty
                    // value, such as the unset user-defined item, gives Color.Empty.
                    color = ColorTranslator.FromHtml("#" + SelectedValue);
                }

                return color;
            }

            set
            {
                // A color whose hex matches any item is simply selected, including a color already
                // placed in the user-defined item.
                if (IsColorInList(value))
                {
                    SelectedValue = ColorUtility.ConvertColorToHex(value);
                    BackColor = value;
                    ForeColor = GetColorRegardingToBackColor(value);
                }
                else
                {
                    // Without the user-defined item, a color not in the list is ignored and the
                    // selection stays as it was.
                    if (AllowUserDefinedColor)
                    {
                        // Relies on PopulateDropDown placing the user-defined item first whenever
                        // AllowUserDefinedColor is true.
                        ListItem userDefinedItem = Items[0];
                        // An empty Color gives an empty value, which leaves the slot unstyled and
                        // makes SelectedColor return Color.Empty.
                        userDefinedItem.Value = (value.IsEmpty) ? string.Empty : ColorUtility.ConvertColorToHex(value);

                        // Repaints all items so the user-defined item shows its new color.
                        SetDropDownColors();

                        SelectedValue = userDefinedItem.Value;
                        BackColor = value;
                        ForeColor = GetColorRegardingToBackColor(value);
                    }
                }
            }
        }

        public bool AllowUserDefinedColor
        {
            get 
            {
                return (bool)ControlUtility.GetViewStateValue<bool>(this.ViewState, "AllowUserDefinedColor", false); 
            }
            set
            {
                ControlUtility.SetViewStateValue<bool>(this.ViewState, "AllowUserDefinedColor", value, false);

                // Changing this setting rebuilds the whole list, which drops the current selection
                // and any user-defined color.
                PopulateDropDown();
                SetDropDownColors();
            }
        }

        public string UserDefinedText
        {
            get 
            {
                return (string)ControlUtility.GetViewStateValue<string>(this.ViewState, "UserDefinedOptionName", "User Defined"); 
            }
            set
            {
                ControlUtility.SetViewStateValue<string>(this.ViewState, "UserDefinedOptionName", value, "User Defined");

                // Only the first item's text changes, and only when that item is the user-defined
                // slot.
                if (AllowUserDefinedColor && Items.Count > 0)
                {
                    Items[0].Text = UserDefinedText;
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ColorDropDownList()
            : base()
        {
            // Builds the list at construction, using whatever AllowUserDefinedColor returns at
            // that point.
            if (this.Items.Count == 0)
            {
                PopulateDropDown();
                SetDropDownColors();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Register External javascript file
            Page.ClientScript.RegisterClientScriptResource(typeof(ColorDropDownList), "CysaRix.SharePoint.Common.Controls.ColorDropDown.Scripts.colordropdown.js");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The client handler is placed in front of any onchange script already set, so it runs
            // first.
            Attributes["onchange"] = @"ColorDropDown_OnColorChanged(this);" + Attributes["onchange"];
            
            base.Render(writer);
        }

        /// <summary>
        /// Gets the names of all known colors except system colors and transparent.
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.List<string> GetColorList()
        {
            // Get all known color names
            string[] allColorsNames = Enum.GetNames(typeof(KnownColor));
            // Get all system color names
            string[] systemColorNames = new string[typeof(SystemColors).GetProperties().Length];
            // Collects SystemColors property names so they can be excluded below by exact name
            // match.
            int i = 0;
            foreach (PropertyInfo prop in typeof(SystemColors).GetProperties())
            {
                systemColorNames[i++] = prop.Name;
            }

            List<string> colorList = new List<string>();
            foreach (string colorName in allColorsNames)
            {
                // Transparent is matched ignoring case, while system color names must match
                // exactly.
                if ((!colorName.Equals("transparent", StringComparison.InvariantCultureIgnoreCase)) &&
                    (Array.IndexOf(systemColorNames, colorName) < 0))
                {
                    colorList.Add(colorName);
                }
            }

            return colorList;
        }


        private void PopulateDropDown()
        {
            TryCatch.Run(delegate
            {
                this.Items.Clear();

                if (AllowUserDefinedColor)
                {
                    // The user-defined item starts with an empty value and carries a userdefined
                    // attribute.
                    ListItem userDefinedColorItem = new ListItem(UserDefinedText, string.Empty);
                    userDefinedColorItem.Attributes.Add("userdefined", "true");
                    this.Items.Add(userDefinedColorItem);
                }

                foreach (string color in GetColorList())
                {
                    // The item text is the color name, and its value is the hex code from
                    // ColorUtility.
                    ListItem item = new ListItem(color, ColorUtility.ConvertColorToHex(color));
                    this.Items.Add(item);
                }
            });
        }

        private void SetDropDownColors()
        {
            TryCatch.Run(delegate
            {
                Color currentColor;
                foreach (ListItem item in this.Items)
                {
                    // Items with an empty value, such as an unset user-defined item, get no style.
                    if (item.Value != string.Empty)
                    {
                        currentColor = ColorTranslator.FromHtml("#" + item.Value);
                        // Each option uses its color as the background, with white text on dark
                        // colors and black text otherwise.
                        item.Attributes.Add("style", "background-color: #" + item.Value + ";color: #" + GetHexColorRegardingToBackColor(currentColor));
                    }
                }
            });

            
        }

        /// <summary>
        /// Applies the same dark-or-light rule as GetColorRegardingToBackColor, but returns a hex
        /// string for inline CSS.
        /// </summary>
        private string GetHexColorRegardingToBackColor(Color color)
        {
            if (ColorUtility.IsColorDark(color))
            {
                return "FFFFFF";
            }
            else
            {
                return "000000";
            }
        }


        private Color GetColorRegardingToBackColor(Color color)
        {
            if (ColorUtility.IsColorDark(color))
            {
                return Color.White;
            }
            else
            {
                return Color.Black;
            }
        }



        private bool IsColorInList(Color color)
        {
            bool isInList = false;

            foreach (ListItem item in this.Items)
            {
                // Uses plain string equality against the item values, so a color matches only if
                // ColorUtility gives the same hex text that was stored in the item.
                if (ColorUtility.ConvertColorToHex(color) == item.Value)
                {
                    isInList = true;
                    break;
                }
            }

            return isInList;
        }

    }
}

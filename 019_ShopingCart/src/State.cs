/*
 * Carries the web part's view state as a JSON string: SaveState serializes the whole object graph
 * and LoadState rebuilds it. Nested classes hold the pending actions (add, remove, resend) and the
 * current selections. OrderFormItem keeps only Key and Value in the JSON, since its other members
 * are marked ScriptIgnore and are rebuilt from the template.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace ShopingCart
{
    public enum WebPartView
    {
        Products,
        History,
        Cart
    }

    public sealed class State
    {
        public WebPartView WebPartView { get; set; }
        public History History { get; set; }
        public Products Products { get; set; }

        public AddToCart AddToCart { get; set; }
        public RemoveFromCart RemoveFromCart { get; set; }

        public List<OrderFormItem> OrderFormItems { get; set; }

        public ResendOrder ResendOrder { get; set; }

        public Error Error { get; set; }

        public string Message { get; set; }

        public bool CartIsNotEmpty {get; set;}

        /// <summary>
        /// Members absent from the JSON keep their defaults, so WebPartView falls back to Products,
        /// its first value.
        /// </summary>
        public static State LoadState(string json)
        {
            var ser = new JavaScriptSerializer();
            return ser.Deserialize<State>(json);
        }

        public string SaveState()
        {
            var ser = new JavaScriptSerializer();
            return ser.Serialize(this);
        }
    }

    public sealed class History
    {
        public int SelectedId { get; set; }
    }

    public sealed class AddToCart
    {
        public int ProductId { get; set; }

        public int Quantity { get; set; }

        public string Size { get; set; }

        public string Type { get; set; }

    }

    public sealed class RemoveFromCart
    {
        public int ProductId { get; set; }

        public int Quantity { get; set; }

        public string Size { get; set; }

        public string Type { get; set; }
    }


    public sealed class Products
    {
        public int Category { get; set; }

        public int SubCategory { get; set; }
    }

    public sealed class OrderFormItem
    {
        /// <summary>
        /// A public field rather than a property; ScriptIgnore keeps it out of the saved JSON like
        /// the other template-derived members.
        /// </summary>
        [ScriptIgnore]
        public List<System.Web.UI.WebControls.ListItem> DropdownItems;

        public string Key { get; set; }

        public string Value { get; set; }
        [ScriptIgnore]
        public bool Required { get; set; }
        [ScriptIgnore]
        public bool Multiline { get; set; }
        [ScriptIgnore]
        public string Title { get; set; }
        [ScriptIgnore]
        public string HtmlRequired
        {
            get
            {
                if (Required)
                {
                    return "*";
                }
                else
                {
                    return "";
                }
            }
        }
    }

    public sealed class ResendOrder
    {
        public int Id { get; set; }
    }

    public sealed class Error
    {
        public string Message { get; set; }

        public string Stack { get; set; }
    }
}

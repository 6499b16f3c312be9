/*
 * Builds the order form from a text template stored in settings, checks the values a client sends
 * back, and turns an edited form back into template text. ParseOrderFormTemplate is at the centre:
 * GetOrderForm, GetOrderFormConf and ValidateOrderForm each parse the current template.
 * ComposeOrderFormTemplate writes lines in the same "Title$KEY$ attributes [options]" form that
 * the parser reads. The model classes carry each field's type, options and display position
 * between server and client.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using ShopingCart.LAYOUTS.Cysarix.ShopingCart;
using ShopingCart.ControlTemplates;
using ShopingCart.Resource.RunTime;
using ShopingCart.Controls.ListHelpers;

namespace ShopingCart.Controls.Helpers
{
	public class HelperOrderNow
	{
		#region Ctx
		public HelperFactory Ctx { get; set; }
		#endregion

		/// <summary>
		/// Keys the parser treats specially: both approver keys always become required fields, and
		/// NAME and EMAIL are prefilled from the current user.
		/// </summary>
		public static string KeyApprovers = "APPROVERS";
		public static string KeyApprovers_PP = "APPROVERS_PP";
		public static string KeyName = "NAME";
		public static string KeyEmail = "EMAIL";
		public static string KeyDate = "ORDERDATE";
        public static string KeyFirstName = "FIRSTNAME";
        public static string KeyLastName = "LASTNAME";
        public static string KeyAddress = "ADDRESS";
        public static string KeyCity = "CITY";
        public static string KeyState = "STATE";
        public static string KeyPostalCode = "POSTALCODE";
        public static string KeyCountry = "COUNTRY";
        public static string KeyAmount = "AMOUNT";

		#region Ctor
		public HelperOrderNow(HelperFactory ctx)
		{
			Ctx = ctx;
		}
		#endregion

		/// <summary>
		/// Returns an error result when the cart is empty; otherwise it returns the parsed fields
		/// with the formatted cart total.
		/// </summary>
		public object GetOrderForm()
		{
			if (!Ctx.Cart.Any())
			{
				return new StrErrorResult(CysaRix_ShopingCart.CartEmpty);
			}
            var products = Ctx.Cart.GetCart();
			var orderTotals = Ctx.Products.GetTotals(products);
			var fields = this.ParseOrderFormTemplate(Ctx.Settings.OrderNowTemplate);
			return new StrSuccessResult()
			{
				data = new
				{
					fields = fields,
					total = Ctx.Formatter.FormatPrice(orderTotals)
				}
			};
		}

		/// <summary>
		/// Returns the same parsed fields, but without the cart check or the total.
		/// </summary>
		public object GetOrderFormConf()
		{
			var fields = this.ParseOrderFormTemplate(Ctx.Settings.OrderNowTemplate);
			return new StrSuccessResult()
			{
				data = new
				{
					fields = fields
				}
			};
		}

		/// <summary>
		/// Returns the first error message, or null when every submitted field passes. Each
		/// submitted key must appear in the template; required fields need a non-empty Value, and
		/// required pickers also need at least one item. Template fields missing from the
		/// submission are not checked.
		/// </summary>
		public string ValidateOrderForm(List<OrderFormItem> fieldsClient)
		{
			var fieldsDef = this.ParseOrderFormTemplate(Ctx.Settings.OrderNowTemplate);
			foreach (var fieldClient in fieldsClient)
			{
				var fieldDef = fieldsDef.FirstOrDefault(f => f.Key == fieldClient.Key);
				if (fieldDef == null)
				{
					return "Incorrect field: " + fieldClient.Key;
				}
				if (fieldDef.Required)
				{
					if (fieldDef.Type == OrderNowFieldType.Picker)
					{
						var picker = fieldClient as OrderFormPickerItem;
						if (picker.Items == null || picker.Items.Count <= 0)
						{
							return string.Format(CysaRix_ShopingCart_v1.errOrderNowRequired, fieldDef.Title);
						}
					}

					if (string.IsNullOrEmpty(fieldClient.Value))
					{
						return string.Format(CysaRix_ShopingCart_v1.errOrderNowRequired, fieldDef.Title);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first field with either approver key, or null if there is none.
		/// </summary>
		public OrderFormItem GetApprover(List<OrderFormItem> fields)
		{
			return fields
				.FirstOrDefault(f => f.Key == KeyApprovers || f.Key == KeyApprovers_PP);
		}

		/// <summary>
		/// Only lines with at least two '$' yield a field; any other line is skipped. Text before
		/// the first '$' is the title, text between the two is the key, and text after the second
		/// holds the attributes plus an optional bracketed option list. For example, "Color$COLOR$
		/// * D [Red|Blue]" gives a required dropdown with the options Red and Blue.
		/// </summary>
		public List<OrderFormItem> ParseOrderFormTemplate(string template)
		{
			var fields = new List<OrderFormItem>();
			var lines = template.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var line in lines)
			{
				var type = OrderNowFieldType.Text; // Default
				var rows = 3;
				var required = false;
				var parts = line.Split('$');
				if (parts.Length >= 3)
				{
					var key = parts[1].Trim();
					// Removing empty entries makes attrsList[0] the attribute text and
					// attrsList[1] the option list, if present; empty brackets add nothing.
					var attrsList = parts[2].Split(new string[] { "[", "]" }, StringSplitOptions.RemoveEmptyEntries);
					if (attrsList.Count() > 0)
					{
						var attrs = attrsList[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
						// Later attributes override earlier ones, so "D P" gives a picker. "M5"
						// gives a multi-line field of five rows, and a count that parses to zero
						// or less falls back to 3.
						foreach (var att in attrs)
						{
							var attr = att.Trim();
							if (attr == "*") { required = true; }
							else if (attr[0] == 'M')
							{
								type = OrderNowFieldType.TextMulti;
								rows = attr.Substring(1).ParseAsInt();
								rows = rows <= 0 ? 3 : rows;
							}
							else if (attr == "D") { type = OrderNowFieldType.Dropdown; }
							else if (attr == "P") { type = OrderNowFieldType.Picker; }
						}
					}
					// The approver keys override whatever type and required flag the template
					// gives them.
					if (key == KeyApprovers)
					{
						required = true;
						type = OrderNowFieldType.Dropdown;
					}
					if (key == KeyApprovers_PP)
					{
						required = true;
						type = OrderNowFieldType.Picker;
					}

					OrderFormItem field;
					if (type == OrderNowFieldType.Dropdown)
					{
						field = new OrderFormDropdownItem();
						if (key == KeyApprovers)
						{
							(field as OrderFormDropdownItem).Items = new List<OrderNowDropdownItem>();
							// Options come from the Approvers list, with Title as key and Id as
							// value; any bracketed list in the template is ignored.
							var appr = Ctx.Approvers.GetApprovers();
							if (appr != null && appr.Count > 0)
							{
								(field as OrderFormDropdownItem).Items.AddRange(
									appr.Select(i => new OrderNowDropdownItem(i.Title, i.Id.ToString())));
							}
						}
						else
						{
							// Each "|"-separated entry becomes an option whose key and value are
							// the same trimmed text; with no bracket list, Items stays null.
							if (attrsList.Count() > 1)
							{
								(field as OrderFormDropdownItem).Items = attrsList[1]
									.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries)
									.Select(i => new OrderNowDropdownItem(i.Trim(), i.Trim())).ToList();
							}
						}
					}
					else if (type == OrderNowFieldType.TextMulti)
					{
						field = new OrderFormMultiTextItem()
						{
							RowCount = rows
						};
					}
					else
					{
						// Text and picker fields both use the base class, so a picker keeps Type
						// Picker but carries no Items list here.
						field = new OrderFormItem();
					}

					field.Title = parts[0].Trim().ReplaceHtmlBreaks();
					field.Key = key;
					field.Required = required;
					field.Type = type;

					// NAME and EMAIL start with the current user's name and email.
					if (key == KeyName)
					{
						field.Value = Ctx.Perm.UserName;
					}
					if (key == KeyEmail)
					{
						field.Value = Ctx.Perm.UserEmail;
					}

					fields.Add(field);
				}
			}
			return fields;
		}

		/// <summary>
		/// Each field's DisplayIndex picks its line, so indexes across all four lists must be
		/// distinct and run from 0 to the total count minus one. A repeated index leaves a null
		/// line, which joins as a blank line that parsing drops. For example, a required text field
		/// "Phone" with key PHONE yields "Phone$PHONE$ *", and dropdown options are written out by
		/// Key.
		/// </summary>
		public string ComposeOrderFormTemplate(WebMethods.StrSaveOrderNow model)
		{
			var size = model.TextFields.Count + model.MultiTextFields.Count + model.DropdownFields.Count + model.PickerFields.Count;
			var lines = new string[size];
			foreach (var i in model.TextFields)
			{
				lines[i.DisplayIndex] = string.Format("{0}${1}$ {2}",
					i.Title, i.Key, i.Required ? "*" : "");
			}
			foreach (var i in model.MultiTextFields)
			{
				lines[i.DisplayIndex] = string.Format("{0}${1}$ {2} M{3}",
					i.Title, i.Key, i.Required ? "*" : "", i.RowCount);
			}
			foreach (var i in model.DropdownFields)
			{
				// The APPROVERS line keeps empty brackets because its options are loaded from the
				// Approvers list.
				lines[i.DisplayIndex] = string.Format("{0}${1}$ {2} D [{3}]",
					i.Title, i.Key, i.Required ? "*" : "", i.Key == KeyApprovers ? "" : string.Join("|", i.Items.Select(j => j.Key).ToArray()));
			}
			foreach (var i in model.PickerFields)
			{
				lines[i.DisplayIndex] = string.Format("{0}${1}$ {2} P",
					i.Title, i.Key, i.Required ? "*" : "");
			}
			return string.Join(Environment.NewLine, lines);
		}
	}

	#region Models
	public class OrderFormItem
	{
		public string Title;
		public string Key;
		public string Value;
		public bool Required;
		public OrderNowFieldType Type { get; set; }

		/// <summary>
		/// Position of the field in the template, used by ComposeOrderFormTemplate.
		/// </summary>
		public int DisplayIndex;
	}

	public sealed class OrderFormDropdownItem : OrderFormItem
	{
		public List<OrderNowDropdownItem> Items;
		public OrderFormDropdownItem()
		{
			Type = OrderNowFieldType.Dropdown;
		}
	}

	public sealed class OrderFormPickerItem : OrderFormItem
	{
        public List<PickerItem> Items;
		public OrderFormPickerItem()
		{
			Type = OrderNowFieldType.Picker;
		}
	}

    public sealed class PickerItem
    {
        public string Name { get; set; }
        public string LoginName { get; set; }
    }

	public sealed class OrderFormMultiTextItem : OrderFormItem
	{
		public int RowCount;
	}

	public sealed class OrderNowDropdownItem
	{
		public string Key;
		public string Value;
		public OrderNowDropdownItem()
		{
		}
		public OrderNowDropdownItem(string key, string value)
		{
			Key = key;
			Value = value;
		}
	}
	#endregion
}

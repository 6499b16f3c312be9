/*
 * Holds plain data for order history: one product line with its price, quantity, size and type,
 * and a short entry with an id and creation time.
 */
using System;
using ShopingCart;
using Microsoft.SharePoint.Linq;
using Microsoft.SharePoint;

namespace ShopingCart.Controls.Helpers
{
	public class HistoryProductData
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public double Price { get; set; }
		public int Quantity { get; set;}
		public string Size { get; set; }
		public string Type { get; set; }
	}
	
	public class HistoryShortItem
	{
		public int Id { get; set; }
		public DateTime Created { get; set; }
	}
}

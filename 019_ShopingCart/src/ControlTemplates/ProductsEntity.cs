using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RE1 = ShopingCart.Resource.RunTime.CysaRix_ShopingCart_v1;

namespace ShopingCart.ControlTemplates
{
    /// <summary>
    /// A product as the views, the cart and the orders show it: its Products item with the sizes,
    /// types and prices kept in the item's Note columns (one size or type a line; a price a line of
    /// "size|type|price"), the chosen size, type, quantity and unit price, its stock rows and its
    /// bidding. "-" stands for no size or no type; the general price is the item's price column
    /// and the general stock the stock row of "-" and "-".
    /// </summary>
    public class ProductsEntity
    {
        public const string None = "-";
        private const string EmptyImage = "/_layouts/Cysarix.ShopingCart/images/empty-pic.png";

        private readonly HelperFactory _ctx;
        private List<string> _sizes;
        private List<string> _types;
        private List<ProductPrice> _prices;
        private List<StockItem> _stock;
        private BiddingInfoItem _biddingInfo;
        private bool _biddingInfoRead;
        private string _size;
        private string _type;
        private double? _price;

        public ProductsEntity(HelperFactory ctx, ProductsItem item)
        {
            _ctx = ctx;
            Item = item;
            Quantity = 1;
        }

        public ProductsItem Item { get; private set; }

        public int Id { get { return Item.Id ?? 0; } }

        public string Title { get { return Item.Title; } }

        /// <summary>The chosen size; the first of the product's sizes until one is chosen.</summary>
        public string Size
        {
            get { return _size ?? SizesList.FirstOrDefault() ?? None; }
            set { _size = value; }
        }

        public string Type
        {
            get { return _type ?? TypesList.FirstOrDefault() ?? None; }
            set { _type = value; }
        }

        public int Quantity { get; set; }

        /// <summary>The unit price: the one set (an order's), else the price of the chosen size and type.</summary>
        public double Price
        {
            get { return _price ?? GetProductPrice(Size, Type); }
            set { _price = value; }
        }

        public double PriceTotal { get { return Price * Quantity; } }

        public string QuantityHtml
        {
            get { return System.Web.HttpUtility.HtmlEncode(RE1.lblCartQuantity) + ": <span class=\"quantity\">" + Quantity + "</span>"; }
        }

        /// <summary>The product image's URL (the Url column's "url, description"), or the empty picture.</summary>
        public string ImageUrl
        {
            get
            {
                string value = Item.ProductImage;
                if (string.IsNullOrEmpty(value))
                {
                    return EmptyImage;
                }
                int comma = value.IndexOf(", ", StringComparison.Ordinal);
                return comma < 0 ? value : value.Substring(0, comma);
            }
        }

        /// <summary>The product's bidding while bidding is on in the settings.</summary>
        public BiddingInfoItem BiddingInfo
        {
            get
            {
                if (!_biddingInfoRead)
                {
                    _biddingInfoRead = true;
                    _biddingInfo = _ctx.Settings.IsBiddingEnabled ? Item.BiddingInfo : null;
                }
                return _biddingInfo;
            }
            set
            {
                _biddingInfo = value;
                _biddingInfoRead = true;
            }
        }

        public bool IsBiddingProduct { get { return BiddingInfo != null; } }

        /// <summary>A product is put into the cart when it is visible and not sold by bidding.</summary>
        public bool CanPurchase { get { return Item.Visible != false && !IsBiddingProduct; } }

        public List<string> SizesList
        {
            get { return _sizes ?? (_sizes = Lines(Item.Sizes)); }
            set { _sizes = value ?? new List<string>(); }
        }

        public List<string> TypesList
        {
            get { return _types ?? (_types = Lines(Item.Types)); }
            set { _types = value ?? new List<string>(); }
        }

        public List<ProductPrice> PricesList
        {
            get
            {
                if (_prices == null)
                {
                    _prices = new List<ProductPrice>();
                    foreach (string line in Lines(Item.Prices))
                    {
                        string[] parts = line.Split('|');
                        double price;
                        if (parts.Length == 3 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out price))
                        {
                            _prices.Add(new ProductPrice { Size = parts[0], Type = parts[1], Price = price, Stock = -1, StockOld = -1 });
                        }
                    }
                }
                return _prices;
            }
            set { _prices = value ?? new List<ProductPrice>(); }
        }

        private static List<string> Lines(string text)
        {
            return (text ?? string.Empty).Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        }

        private static string Norm(string value)
        {
            return string.IsNullOrEmpty(value) ? None : value;
        }

        public string ComposePriceList()
        {
            return string.Join(Environment.NewLine, PricesList.Select(p => Norm(p.Size) + "|" + Norm(p.Type) + "|" + p.Price.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        public string ComposeSizesList()
        {
            return string.Join(Environment.NewLine, SizesList.ToArray());
        }

        public string ComposeTypesList()
        {
            return string.Join(Environment.NewLine, TypesList.ToArray());
        }

        /// <summary>The price of this size and type, else the general price.</summary>
        public double GetProductPrice(string size, string type)
        {
            size = Norm(size);
            type = Norm(type);
            ProductPrice price = PricesList.FirstOrDefault(p => Norm(p.Size) == size && Norm(p.Type) == type);
            return price != null ? price.Price : Item.PriceForFiltering ?? 0;
        }

        public string GetProductPriceForDisplay(string size, string type, long quantity)
        {
            return _ctx.Formatter.FormatPrice(GetProductPrice(size, type) * quantity);
        }

        public void SetProductPrice()
        {
            _price = GetProductPrice(Size, Type);
        }

        /// <summary>Takes these stock rows as the product's and gives each price its stock (-1: not counted).</summary>
        public void SetStockData(IEnumerable<StockItem> stock)
        {
            _stock = stock.ToList();
            foreach (ProductPrice price in PricesList)
            {
                price.Stock = price.StockOld = StockOf(price.Size, price.Type);
            }
        }

        /// <summary>The general stock, -1 when it is not counted.</summary>
        public int GetStockValue()
        {
            return StockOf(None, None);
        }

        /// <summary>The stock of this size and type, -1 when it is not counted.</summary>
        private int StockOf(string size, string type)
        {
            if (_stock == null)
            {
                _stock = _ctx.Products.GetStockData(Id).ToList();
            }
            size = Norm(size);
            type = Norm(type);
            StockItem row = _stock.FirstOrDefault(s => s.PSize == size && s.PType == type);
            return row == null || row.Stock == null ? -1 : (int)row.Stock.Value;
        }

        /// <summary>The stock count shown for this size and type (empty when stock is not counted).</summary>
        public string GetProductStockAmount(string size, string type)
        {
            int stock = _ctx.Settings.IsStockEnabled ? StockOf(size, type) : -1;
            return stock < 0 ? string.Empty : stock.ToString(CultureInfo.InvariantCulture);
        }

        public string GetStockLabelClass(string size, string type)
        {
            int stock = _ctx.Settings.IsStockEnabled ? StockOf(size, type) : -1;
            return stock < 0 ? string.Empty : stock > 0 ? "in-stock" : "out-of-stock";
        }

        /// <summary>True when the product has this size (or none) and this type (or none).</summary>
        public bool IsAvailable(string size, string type)
        {
            size = Norm(size);
            type = Norm(type);
            return (SizesList.Count == 0 ? size == None : SizesList.Contains(size))
                && (TypesList.Count == 0 ? type == None : TypesList.Contains(type));
        }

        public sealed class StockResult
        {
            public bool Available;
            public int StockCount;
        }

        /// <summary>Whether this many are in stock (always, when stock is not counted).</summary>
        public StockResult CheckInStock(string size, string type, int quantity)
        {
            int stock = _ctx.Settings.IsStockEnabled ? StockOf(size, type) : -1;
            return new StockResult { Available = stock < 0 || quantity <= stock, StockCount = stock };
        }

        public ProductsEntity Clone()
        {
            return (ProductsEntity)MemberwiseClone();
        }

        /// <summary>Reads the bidding of these products in one query and gives each its own.</summary>
        public static IEnumerable<ProductsEntity> PopulateBiddingInfos(HelperFactory ctx, IEnumerable<ProductsEntity> entities)
        {
            List<ProductsEntity> list = entities.ToList();
            List<int?> ids = list.Where(e => e.Item.BiddingInfo != null).Select(e => e.Item.BiddingInfo.Id).Distinct().ToList();
            List<BiddingInfoItem> infos = ctx.Bidding.GetBiddingInfos(ids).ToList();
            foreach (ProductsEntity entity in list)
            {
                BiddingInfoItem info = entity.Item.BiddingInfo;
                entity.BiddingInfo = info == null ? null : infos.FirstOrDefault(i => i.Id == info.Id);
            }
            return list;
        }
    }
}

/*
 * Maps a Stock list entry with four required columns: a numeric ProductId, size and type text, and
 * a numeric Stock figure. ProductId is a plain number rather than an association, so no in-memory
 * link ties a row to a ProductsItem entity.
 */
namespace ShopingCart.ControlTemplates {
	using CysaRix.SP.Linq;
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="Stock")]
	public partial class StockItem : CysaRix.SP.Linq.Item {
		
		/// <summary>
		/// Number columns arrive as double, so an id of 12 is held and compared as 12.0.
		/// </summary>
		private System.Nullable<double> _productId;
		
		private string _pSize;
		
		private string _pType;
		
		private System.Nullable<double> _stock;
		
		public StockItem() {
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="ProductId", Storage="_productId", Required=true, FieldType="Number")]
		public System.Nullable<double> ProductId {
			get {
				return this._productId;
			}
			set {
				// Lifted nullable comparison: null to null is no change, while null to 0 is a
				// change and raises both events.
				if ((value != this._productId)) {
					this.OnPropertyChanging("ProductId", ((object)(this._productId)));
					this._productId = value;
					this.OnPropertyChanged("ProductId");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="PSize", Storage="_pSize", Required=true, FieldType="Text")]
		public string PSize {
			get {
				return this._pSize;
			}
			set {
				if ((value != this._pSize)) {
					this.OnPropertyChanging("PSize", _pSize);
					this._pSize = value;
					this.OnPropertyChanged("PSize");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="PType", Storage="_pType", Required=true, FieldType="Text")]
		public string PType {
			get {
				return this._pType;
			}
			set {
				if ((value != this._pType)) {
					this.OnPropertyChanging("PType", _pType);
					this._pType = value;
					this.OnPropertyChanged("PType");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Stock", Storage="_stock", Required=true, FieldType="Number")]
		public System.Nullable<double> Stock {
			get {
				return this._stock;
			}
			set {
				// Same rule for the stock figure: setting 5 over 5 raises nothing, while setting 4
				// raises Changing with the old 5, then Changed.
				if ((value != this._stock)) {
					this.OnPropertyChanging("Stock", ((object)(this._stock)));
					this._stock = value;
					this.OnPropertyChanged("Stock");
				}
			}
		}
	}
}

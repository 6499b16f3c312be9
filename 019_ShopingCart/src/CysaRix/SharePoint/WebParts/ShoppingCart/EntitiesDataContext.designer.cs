#pragma warning disable 1591

namespace CysaRix.SP.Linq {
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Linq;
	using System;
	
	
	public partial class EntitiesDataContext : Microsoft.SharePoint.Linq.DataContext {
		
		public EntitiesDataContext(string requestUrl) : 
				base(requestUrl) {
		}
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Approvers")]
		public Microsoft.SharePoint.Linq.EntityList<ApproversItem> Approvers {
			get {
				return this.GetList<ApproversItem>("Approvers");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Bidding")]
		public Microsoft.SharePoint.Linq.EntityList<BiddingItem> Bidding {
			get {
				return this.GetList<BiddingItem>("Bidding");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="BiddingInfo")]
		public Microsoft.SharePoint.Linq.EntityList<BiddingInfoItem> BiddingInfo {
			get {
				return this.GetList<BiddingInfoItem>("BiddingInfo");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Cart")]
		public Microsoft.SharePoint.Linq.EntityList<CartItem> Cart {
			get {
				return this.GetList<CartItem>("Cart");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Category")]
		public Microsoft.SharePoint.Linq.EntityList<Item> Category {
			get {
				return this.GetList<Item>("Category");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="History")]
		public Microsoft.SharePoint.Linq.EntityList<HistoryItem> History {
			get {
				return this.GetList<HistoryItem>("History");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="PayPal")]
		public Microsoft.SharePoint.Linq.EntityList<PayPalItem> PayPal {
			get {
				return this.GetList<PayPalItem>("PayPal");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Products")]
		public Microsoft.SharePoint.Linq.EntityList<ProductsItem> Products {
			get {
				return this.GetList<ProductsItem>("Products");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Settings")]
		public Microsoft.SharePoint.Linq.EntityList<SettingsItem> Settings {
			get {
				return this.GetList<SettingsItem>("Settings");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Site Assets")]
		public Microsoft.SharePoint.Linq.EntityList<Document> SiteAssets {
			get {
				return this.GetList<Document>("Site Assets");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Stock")]
		public Microsoft.SharePoint.Linq.EntityList<StockItem> Stock {
			get {
				return this.GetList<StockItem>("Stock");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Subcategory")]
		public Microsoft.SharePoint.Linq.EntityList<SubcategoryItem> Subcategory {
			get {
				return this.GetList<SubcategoryItem>("Subcategory");
			}
		}
		
		[Microsoft.SharePoint.Linq.ListAttribute(Name="Templates")]
		public Microsoft.SharePoint.Linq.EntityList<TemplatesItem> Templates {
			get {
				return this.GetList<TemplatesItem>("Templates");
			}
		}
	}
	#region Content Type Definitions
	#region Item
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01")]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(BiddingInfoItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(ApproversItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(BiddingItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(SettingsItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(Document))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(CartItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(SubcategoryItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(PayPalItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(StockItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(HistoryItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(ProductsItem))]
	[Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(TemplatesItem))]
	public partial class Item : Microsoft.SharePoint.Linq.ITrackEntityState, Microsoft.SharePoint.Linq.ITrackOriginalValues, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging {
		
		private System.Nullable<int> _id;
		
		private System.Nullable<int> _version;
		
		private string _title;
		
		private string _path;
		
		private Microsoft.SharePoint.Linq.EntityState _entityState;
		
		private System.Collections.Generic.IDictionary<string,object> _originalValues;
		
		public Item() {
		}

		Microsoft.SharePoint.Linq.EntityState Microsoft.SharePoint.Linq.ITrackEntityState.EntityState {
			get {
				return _entityState;
			}
			set {
				if ((value != _entityState)) {
					_entityState = value;
				}
			}
		}

		System.Collections.Generic.IDictionary<string,object> Microsoft.SharePoint.Linq.ITrackOriginalValues.OriginalValues {
			get {
				if ((_originalValues == null)) {
					_originalValues = new System.Collections.Generic.Dictionary<string,object>();
				}
				return _originalValues;
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="ID", Storage="_id", ReadOnly=true, FieldType="Counter")]
		public System.Nullable<int> Id {
			get {
				return this._id;
			}
			set {
				if ((this._id != value)) {
					this.OnPropertyChanging("Id", this._id);
					this._id = value;
					this.OnPropertyChanged("Id");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="owshiddenversion", Storage="_version", ReadOnly=true, FieldType="Integer")]
		public System.Nullable<int> Version {
			get {
				return this._version;
			}
			set {
				if ((this._version != value)) {
					this.OnPropertyChanging("Version", this._version);
					this._version = value;
					this.OnPropertyChanged("Version");
				}
			}
		}

		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Title", Storage="_title", Required=true, FieldType="Text")]
		public virtual string Title {
			get {
				return this._title;
			}
			set {
				if ((this._title != value)) {
					this.OnPropertyChanging("Title", this._title);
					this._title = value;
					this.OnPropertyChanged("Title");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="FileDirRef", Storage="_path", ReadOnly=true, FieldType="Lookup", IsLookupValue=true)]
		public string Path {
			get {
				return this._path;
			}
			set {
				if ((this._path != value)) {
					this.OnPropertyChanging("Path", this._path);
					this._path = value;
					this.OnPropertyChanged("Path");
				}
			}
		}
		
		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void OnPropertyChanging(string propertyName, object value) {

			if ((_originalValues == null)) {
				_originalValues = new System.Collections.Generic.Dictionary<string,object>();
			}
			if ((_originalValues.ContainsKey(propertyName) == false)) {
				_originalValues.Add(propertyName, value);
			}
			if ((this.PropertyChanging != null)) {
				this.PropertyChanging(this, new System.ComponentModel.PropertyChangingEventArgs(propertyName));
			}
		}
		
		protected virtual void OnPropertyChanged(string propertyName) {
			if ((this.PropertyChanged != null)) {
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
	#endregion
	#region Document
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Document", Id="0x0101")]
	public partial class Document : Item {
		
		private string _name;
		
		private string _documentModifiedBy;
		
		private string _documentCreatedBy;

		public Document() {
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="FileLeafRef", Storage="_name", Required=true, FieldType="File")]
		public string Name {
			get {
				return this._name;
			}
			set {
				if ((this._name != value)) {
					this.OnPropertyChanging("Name", this._name);
					this._name = value;
					this.OnPropertyChanged("Name");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Modified_x0020_By", Storage="_documentModifiedBy", ReadOnly=true, FieldType="Text")]
		public string DocumentModifiedBy {
			get {
				return this._documentModifiedBy;
			}
			set {
				if ((this._documentModifiedBy != value)) {
					this.OnPropertyChanging("DocumentModifiedBy", this._documentModifiedBy);
					this._documentModifiedBy = value;
					this.OnPropertyChanged("DocumentModifiedBy");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Created_x0020_By", Storage="_documentCreatedBy", ReadOnly=true, FieldType="Text")]
		public string DocumentCreatedBy {
			get {
				return this._documentCreatedBy;
			}
			set {
				if ((this._documentCreatedBy != value)) {
					this.OnPropertyChanging("DocumentCreatedBy", this._documentCreatedBy);
					this._documentCreatedBy = value;
					this.OnPropertyChanged("DocumentCreatedBy");
				}
			}
		}
	}
	#endregion
	#region ApproversItem
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="Approvers")]
	public partial class ApproversItem : Item {
		
		private string _a_Name;

		private string _a_Email;
		
		private Microsoft.SharePoint.Linq.EntitySet<HistoryItem> _historyItem;
		
		public ApproversItem() {
			this._historyItem = new Microsoft.SharePoint.Linq.EntitySet<HistoryItem>();
			this._historyItem.OnSync += this.OnHistoryItemSync;
			this._historyItem.OnChanged += this.OnHistoryItemChanged;
			this._historyItem.OnChanging += this.OnHistoryItemChanging;
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="A_Name", Storage="_a_Name", FieldType="Text")]
		public string A_Name {
			get {
				return this._a_Name;
			}
			set {
				if ((this._a_Name != value)) {
					this.OnPropertyChanging("A_Name", this._a_Name);
					this._a_Name = value;
					this.OnPropertyChanged("A_Name");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="A_Email", Storage="_a_Email", FieldType="Text")]
		public string A_Email {
			get {
				return this._a_Email;
			}
			set {
				if ((this._a_Email != value)) {
					this.OnPropertyChanging("A_Email", this._a_Email);
					this._a_Email = value;
					this.OnPropertyChanged("A_Email");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="A_Approver", Storage="_historyItem", MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Backward, List="History", ReadOnly=true)]
		public Microsoft.SharePoint.Linq.EntitySet<HistoryItem> HistoryItem {
			get {
				return this._historyItem;
			}
			set {
				this._historyItem.Assign(value);
			}
		}
		
		private void OnHistoryItemChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("HistoryItem", this._historyItem.Clone());
		}
		
		private void OnHistoryItemChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("HistoryItem");
		}
		
		private void OnHistoryItemSync(object sender, Microsoft.SharePoint.Linq.AssociationChangedEventArgs<HistoryItem> e) {
			if ((Microsoft.SharePoint.Linq.AssociationChangedState.Added == e.State)) {
				e.Item.A_Approver = this;
			}
			else {
				e.Item.A_Approver = null;
			}
		}
	}
	#endregion
	#region BiddingItem
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="Bidding")]
	public partial class BiddingItem : Item, Microsoft.SharePoint.Linq.ICustomMapping {
		
		private System.Nullable<double> _amount;
		
		private Microsoft.SharePoint.SPUser Editor;
		
		private Microsoft.SharePoint.SPUser Author;

		private Microsoft.SharePoint.Linq.EntityRef<ProductsItem> _product;
		
		public BiddingItem() {
			this._product = new Microsoft.SharePoint.Linq.EntityRef<ProductsItem>();
			this._product.OnSync += this.OnProductSync;
			this._product.OnChanged += this.OnProductChanged;
			this._product.OnChanging += this.OnProductChanging;
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Amount", Storage="_amount", Required=true, FieldType="Number")]
		public System.Nullable<double> Amount {
			get {
				return this._amount;
			}
			set {
				if ((this._amount != value)) {
					this.OnPropertyChanging("Amount", this._amount);
					this._amount = value;
					this.OnPropertyChanged("Amount");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="Product", Storage="_product", MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Single, List="Products")]
		public ProductsItem Product {
			get {
				return this._product.GetEntity();
			}
			set {
				this._product.SetEntity(value);
			}
		}
		
		private void OnProductChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("Product", this._product.Clone());
		}
		
		private void OnProductChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("Product");
		}
		
		private void OnProductSync(object sender, Microsoft.SharePoint.Linq.AssociationChangedEventArgs<ProductsItem> e) {
			if ((Microsoft.SharePoint.Linq.AssociationChangedState.Added == e.State)) {
				e.Item.BiddingItem.Add(this);
			}
			else {
				e.Item.BiddingItem.Remove(this);
			}
		}
	}
	#endregion
	#region BiddingInfoItem
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="BiddingInfo")]
	public partial class BiddingInfoItem : Item {
		
		private System.Nullable<System.DateTime> _startDate;

		private System.Nullable<System.DateTime> _endDate;

		private System.Nullable<double> _initialPrice;
		
		private System.Nullable<double> _currentPrice;

		private System.Nullable<int> _bidderId;
		
		private string _bidderImnName;

		private Microsoft.SharePoint.Linq.EntityRef<ProductsItem> _product;
		
		private Microsoft.SharePoint.Linq.EntitySet<ProductsItem> _productsItem;
		
		public BiddingInfoItem() {
			this._product = new Microsoft.SharePoint.Linq.EntityRef<ProductsItem>();
			this._product.OnSync += this.OnProductSync;
			this._product.OnChanged += this.OnProductChanged;
			this._product.OnChanging += this.OnProductChanging;
			this._productsItem = new Microsoft.SharePoint.Linq.EntitySet<ProductsItem>();
			this._productsItem.OnSync += this.OnProductsItemSync;
			this._productsItem.OnChanged += this.OnProductsItemChanged;
			this._productsItem.OnChanging += this.OnProductsItemChanging;
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="StartDate", Storage="_startDate", Required=true, FieldType="DateTime")]
		public System.Nullable<System.DateTime> StartDate {
			get {
				return this._startDate;
			}
			set {
				if ((this._startDate != value)) {
					this.OnPropertyChanging("StartDate", this._startDate);
					this._startDate = value;
					this.OnPropertyChanged("StartDate");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="EndDate", Storage="_endDate", Required=true, FieldType="DateTime")]
		public System.Nullable<System.DateTime> EndDate {
			get {
				return this._endDate;
			}
			set {
				if ((this._endDate != value)) {
					this.OnPropertyChanging("EndDate", this._endDate);
					this._endDate = value;
					this.OnPropertyChanged("EndDate");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="InitialPrice", Storage="_initialPrice", Required=true, FieldType="Number")]
		public System.Nullable<double> InitialPrice {
			get {
				return this._initialPrice;
			}
			set {
				if ((this._initialPrice != value)) {
					this.OnPropertyChanging("InitialPrice", this._initialPrice);
					this._initialPrice = value;
					this.OnPropertyChanged("InitialPrice");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="CurrentPrice", Storage="_currentPrice", Required=true, FieldType="Number")]
		public System.Nullable<double> CurrentPrice {
			get {
				return this._currentPrice;
			}
			set {
				if ((this._currentPrice != value)) {
					this.OnPropertyChanging("CurrentPrice", this._currentPrice);
					this._currentPrice = value;
					this.OnPropertyChanged("CurrentPrice");
				}
			}
		}

		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Bidder", Storage="_bidderId", FieldType="User", IsLookupId=true)]
		public System.Nullable<int> BidderId {
			get {
				return this._bidderId;
			}
			set {
				if ((this._bidderId != value)) {
					this.OnPropertyChanging("BidderId", this._bidderId);
					this._bidderId = value;
					this.OnPropertyChanged("BidderId");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Bidder", Storage="_bidderImnName", FieldType="User", IsLookupValue=true, ReadOnly=true)]
		public string BidderImnName {
			get {
				return this._bidderImnName;
			}
			set {
				if ((this._bidderImnName != value)) {
					this.OnPropertyChanging("BidderImnName", this._bidderImnName);
					this._bidderImnName = value;
					this.OnPropertyChanged("BidderImnName");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="Product", Storage="_product", MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Single, List="Products")]
		public ProductsItem Product {
			get {
				return this._product.GetEntity();
			}
			set {
				this._product.SetEntity(value);
			}
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="BiddingInfo", Storage="_productsItem", MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Backward, List="Products", ReadOnly=true)]
		public Microsoft.SharePoint.Linq.EntitySet<ProductsItem> ProductsItem {
			get {
				return this._productsItem;
			}
			set {
				this._productsItem.Assign(value);
			}
		}
		
		private void OnProductChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("Product", this._product.Clone());
		}
		
		private void OnProductChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("Product");
		}
		
		private void OnProductSync(object sender, Microsoft.SharePoint.Linq.AssociationChangedEventArgs<ProductsItem> e) {
			if ((Microsoft.SharePoint.Linq.AssociationChangedState.Added == e.State)) {
				e.Item.BiddingInfoItem.Add(this);
			}
			else {
				e.Item.BiddingInfoItem.Remove(this);
			}
		}
		
		private void OnProductsItemChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("ProductsItem", this._productsItem.Clone());
		}
		
		private void OnProductsItemChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("ProductsItem");
		}
		
		private void OnProductsItemSync(object sender, Microsoft.SharePoint.Linq.AssociationChangedEventArgs<ProductsItem> e) {
			if ((Microsoft.SharePoint.Linq.AssociationChangedState.Added == e.State)) {
				e.Item.BiddingInfo = this;
			}
			else {
				e.Item.BiddingInfo = null;
			}
		}
	}
	#endregion
	#region CartItem
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="Cart")]
	public partial class CartItem : Item {
		
		private System.Nullable<double> _productId;

		private System.Nullable<double> _quantity;
		
		private string _size;
		
		private string _type;

		public CartItem() {
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="ProductId", Storage="_productId", FieldType="Number")]
		public System.Nullable<double> ProductId {
			get {
				return this._productId;
			}
			set {
				if ((this._productId != value)) {
					this.OnPropertyChanging("ProductId", this._productId);
					this._productId = value;
					this.OnPropertyChanged("ProductId");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Quantity", Storage="_quantity", FieldType="Number")]
		public System.Nullable<double> Quantity {
			get {
				return this._quantity;
			}
			set {
				if ((this._quantity != value)) {
					this.OnPropertyChanging("Quantity", this._quantity);
					this._quantity = value;
					this.OnPropertyChanged("Quantity");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Size", Storage="_size", FieldType="Text")]
		public string Size {
			get {
				return this._size;
			}
			set {
				if ((this._size != value)) {
					this.OnPropertyChanging("Size", this._size);
					this._size = value;
					this.OnPropertyChanged("Size");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Type", Storage="_type", FieldType="Text")]
		public string Type {
			get {
				return this._type;
			}
			set {
				if ((this._type != value)) {
					this.OnPropertyChanging("Type", this._type);
					this._type = value;
					this.OnPropertyChanged("Type");
				}
			}
		}
	}
	#endregion
	#endregion
}
#pragma warning restore 1591

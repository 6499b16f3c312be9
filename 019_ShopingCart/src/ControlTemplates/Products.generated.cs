/*
 * Maps a Products list entry to a LINQ to SharePoint entity with text, number and flag columns,
 * each with a change-notifying setter, plus five associations to other lists. The two backward
 * sets (BiddingItem, BiddingInfoItem) and the SubCategory and BiddingInfo references each have a
 * sync handler that updates the matching lookup or collection on the other entity, so both sides
 * agree in memory. The Category reference has an empty sync handler, so nothing on the category
 * side is touched. Created is read through the ICustomMapping hook and never written back.
 */
namespace ShopingCart.ControlTemplates {
	using Microsoft.SharePoint.Linq;
	using CysaRix.SP.Linq;
	
	
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="Products")]
	public partial class ProductsItem : CysaRix.SP.Linq.Item, ICustomMapping {
		
		private string _description;
		
		private string _productImage;
		
		private string _sizes;
		
		private string _types;
		
		private string _prices;
		
		private string _gallery;
		
		private System.Nullable<bool> _visible;
		
		private System.Nullable<double> _priceForFiltering;
		
		private string _descriptionForFiltering;

		/// <summary>
		/// Backward set holding the Bidding items whose Product lookup points at this product; its
		/// sync handler rewrites that lookup.
		/// </summary>
		private EntitySet<BiddingItem> _biddingItem;

		private EntitySet<BiddingInfoItem> _biddingInfoItem;
		
		/// <summary>
		/// Typed as the base Item class, so category entries expose only the base members here.
		/// </summary>
		private EntityRef<CysaRix.SP.Linq.Item> _category;
		
		private EntityRef<SubcategoryItem> _subCategory;

		private EntityRef<BiddingInfoItem> _biddingInfo;

		/// <summary>
		/// Handlers are attached once per instance. The association setters assign into these field
		/// objects rather than replacing them, so the handlers stay attached for the object's
		/// lifetime.
		/// </summary>
		public ProductsItem() {
			this._biddingItem = new EntitySet<BiddingItem>();
			this._biddingItem.OnSync += new System.EventHandler<AssociationChangedEventArgs<BiddingItem>>(this.OnBiddingItemSync);
			this._biddingItem.OnChanged += new System.EventHandler(this.OnBiddingItemChanged);
			this._biddingItem.OnChanging += new System.EventHandler(this.OnBiddingItemChanging);
			this._biddingInfoItem = new EntitySet<BiddingInfoItem>();
			this._biddingInfoItem.OnSync += new System.EventHandler<AssociationChangedEventArgs<BiddingInfoItem>>(this.OnBiddingInfoItemSync);
			this._biddingInfoItem.OnChanged += new System.EventHandler(this.OnBiddingInfoItemChanged);
			this._biddingInfoItem.OnChanging += new System.EventHandler(this.OnBiddingInfoItemChanging);
			this._category = new EntityRef<CysaRix.SP.Linq.Item>();
			this._category.OnSync += new System.EventHandler<AssociationChangedEventArgs<Item>>(this.OnCategorySync);
			this._category.OnChanged += new System.EventHandler(this.OnCategoryChanged);
			this._category.OnChanging += new System.EventHandler(this.OnCategoryChanging);
			this._subCategory = new EntityRef<SubcategoryItem>();
			this._subCategory.OnSync += new System.EventHandler<AssociationChangedEventArgs<SubcategoryItem>>(this.OnSubCategorySync);
			this._subCategory.OnChanged += new System.EventHandler(this.OnSubCategoryChanged);
			this._subCategory.OnChanging += new System.EventHandler(this.OnSubCategoryChanging);
			this._biddingInfo = new EntityRef<BiddingInfoItem>();
			this._biddingInfo.OnSync += new System.EventHandler<AssociationChangedEventArgs<BiddingInfoItem>>(this.OnBiddingInfoSync);
			this._biddingInfo.OnChanged += new System.EventHandler(this.OnBiddingInfoChanged);
			this._biddingInfo.OnChanging += new System.EventHandler(this.OnBiddingInfoChanging);
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Description", Storage="_description", Required=true, FieldType="Note")]
		public string Description {
			get {
				return this._description;
			}
			set {
				if ((value != this._description)) {
					this.OnPropertyChanging("Description", _description);
					this._description = value;
					this.OnPropertyChanged("Description");
				}
			}
		}
		
		/// <summary>
		/// Held as a plain string even though the column is of Url type.
		/// </summary>
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Product_x0020_Image", Storage="_productImage", FieldType="Url")]
		public string ProductImage {
			get {
				return this._productImage;
			}
			set {
				if ((value != this._productImage)) {
					this.OnPropertyChanging("ProductImage", _productImage);
					this._productImage = value;
					this.OnPropertyChanged("ProductImage");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Sizes", Storage="_sizes", FieldType="Note")]
		public string Sizes {
			get {
				return this._sizes;
			}
			set {
				if ((value != this._sizes)) {
					this.OnPropertyChanging("Sizes", _sizes);
					this._sizes = value;
					this.OnPropertyChanged("Sizes");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Types", Storage="_types", FieldType="Note")]
		public string Types {
			get {
				return this._types;
			}
			set {
				if ((value != this._types)) {
					this.OnPropertyChanging("Types", _types);
					this._types = value;
					this.OnPropertyChanged("Types");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Prices", Storage="_prices", FieldType="Note")]
		public string Prices {
			get {
				return this._prices;
			}
			set {
				if ((value != this._prices)) {
					this.OnPropertyChanging("Prices", _prices);
					this._prices = value;
					this.OnPropertyChanged("Prices");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Gallery", Storage="_gallery", FieldType="Note")]
		public string Gallery {
			get {
				return this._gallery;
			}
			set {
				if ((value != this._gallery)) {
					this.OnPropertyChanging("Gallery", _gallery);
					this._gallery = value;
					this.OnPropertyChanged("Gallery");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Visible", Storage="_visible", FieldType="Boolean")]
		public System.Nullable<bool> Visible {
			get {
				return this._visible;
			}
			set {
				// The nullable comparison treats null and null as equal, so assigning null to an
				// unset flag raises no events, while null versus false counts as a change.
				if ((value != this._visible)) {
					this.OnPropertyChanging("Visible", ((object)(this._visible)));
					this._visible = value;
					this.OnPropertyChanged("Visible");
				}
			}
		}
		
		/// <summary>
		/// Name must match the column's internal name exactly, with its _x0020_-style escapes, or
		/// the mapping will not find the column.
		/// </summary>
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Price_x0020__x0028_For_x0020_Fil", Storage="_priceForFiltering", Required=true, FieldType="Number")]
		public System.Nullable<double> PriceForFiltering {
			get {
				return this._priceForFiltering;
			}
			set {
				if ((value != this._priceForFiltering)) {
					this.OnPropertyChanging("PriceForFiltering", ((object)(this._priceForFiltering)));
					this._priceForFiltering = value;
					this.OnPropertyChanged("PriceForFiltering");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Description_x0020__x0028_For_x00", Storage="_descriptionForFiltering", Required=true, FieldType="Note")]
		public string DescriptionForFiltering {
			get {
				return this._descriptionForFiltering;
			}
			set {
				if ((value != this._descriptionForFiltering)) {
					this.OnPropertyChanging("DescriptionForFiltering", _descriptionForFiltering);
					this._descriptionForFiltering = value;
					this.OnPropertyChanged("DescriptionForFiltering");
				}
			}
		}
		
		/// <summary>
		/// ReadOnly backward association: the Product lookup lives on each Bidding item, and this
		/// set is the reverse view of it.
		/// </summary>
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="Product", Storage="_biddingItem", ReadOnly=true, MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Backward, List="Bidding")]
		public EntitySet<BiddingItem> BiddingItem {
			get {
				return this._biddingItem;
			}
			set {
				// Assign replaces the set's contents instead of the EntitySet object itself, so
				// the handlers wired in the constructor keep firing.
				this._biddingItem.Assign(value);
			}
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="Product", Storage="_biddingInfoItem", ReadOnly=true, MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Backward, List="BiddingInfo")]
		public EntitySet<BiddingInfoItem> BiddingInfoItem {
			get {
				return this._biddingInfoItem;
			}
			set {
				this._biddingInfoItem.Assign(value);
			}
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="Category", Storage="_category", MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Single, List="Category")]
		public Item Category {
			get {
				return this._category.GetEntity();
			}
			set {
				this._category.SetEntity(value);
			}
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="SubCategory", Storage="_subCategory", MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Single, List="Subcategory")]
		public SubcategoryItem SubCategory {
			get {
				return this._subCategory.GetEntity();
			}
			set {
				this._subCategory.SetEntity(value);
			}
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="BiddingInfo", Storage="_biddingInfo", MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Single, List="BiddingInfo")]
		public BiddingInfoItem BiddingInfo {
			get {
				return this._biddingInfo.GetEntity();
			}
			set {
				this._biddingInfo.SetEntity(value);
			}
		}
		
		private void OnBiddingItemChanging(object sender, System.EventArgs e) {
			// The whole set is cloned so its pre-change contents can be passed as the old value.
			this.OnPropertyChanging("BiddingItem", ((EntitySet<BiddingItem>)(this._biddingItem.Clone())));
		}
		
		private void OnBiddingItemChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("BiddingItem");
		}
		
		private void OnBiddingItemSync(object sender, AssociationChangedEventArgs<BiddingItem> e) {
			// Added items get their Product lookup set to this product; any other state clears it
			// to null. For example, adding bid B sets B.Product to this product, and removing B
			// sets it back to null.
			if ((AssociationChangedState.Added == e.State)) {
				e.Item.Product = this;
			}
			else {
				e.Item.Product = null;
			}
		}
		
		private void OnBiddingInfoItemChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("BiddingInfoItem", ((EntitySet<BiddingInfoItem>)(this._biddingInfoItem.Clone())));
		}
		
		private void OnBiddingInfoItemChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("BiddingInfoItem");
		}
		
		private void OnBiddingInfoItemSync(object sender, AssociationChangedEventArgs<BiddingInfoItem> e) {
			if ((AssociationChangedState.Added == e.State)) {
				e.Item.Product = this;
			}
			else {
				e.Item.Product = null;
			}
		}
		
		private void OnCategoryChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("Category", ((CysaRix.SP.Linq.Item)(this._category.Clone())));
		}
		
		private void OnCategoryChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("Category");
		}
		
		/// <summary>
		/// Empty, so setting Category changes only this side; no collection on the category entry
		/// is updated.
		/// </summary>
		private void OnCategorySync(object sender, AssociationChangedEventArgs<CysaRix.SP.Linq.Item> e) {
		}
		
		private void OnSubCategoryChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("SubCategory", ((SubcategoryItem)(this._subCategory.Clone())));
		}
		
		private void OnSubCategoryChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("SubCategory");
		}
		
		private void OnSubCategorySync(object sender, AssociationChangedEventArgs<SubcategoryItem> e) {
			// Adds or removes this product in the subcategory's ProductsItem set. This mirrors
			// SubcategoryItem.OnProductsItemSync, which sets SubCategory from the other side, so
			// the pair stays consistent whichever side is edited.
			if ((AssociationChangedState.Added == e.State)) {
				e.Item.ProductsItem.Add(this);
			}
			else {
				e.Item.ProductsItem.Remove(this);
			}
		}
		
		private void OnBiddingInfoChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("BiddingInfo", ((BiddingInfoItem)(this._biddingInfo.Clone())));
		}
		
		private void OnBiddingInfoChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("BiddingInfo");
		}
		
		private void OnBiddingInfoSync(object sender, AssociationChangedEventArgs<BiddingInfoItem> e) {
			if ((AssociationChangedState.Added == e.State)) {
				// The referenced BiddingInfo entry's ProductsItem collection is updated to include
				// or drop this product, depending on the reported state.
				e.Item.ProductsItem.Add(this);
			}
			else {
				e.Item.ProductsItem.Remove(this);
			}
		}

		/// <summary>
		/// Not a mapped column property: it is filled only by MapFrom and stays DateTime.MinValue
		/// on a new instance.
		/// </summary>
		public System.DateTime Created { get; set; }
		
		[Microsoft.SharePoint.Linq.CustomMappingAttribute(Columns=new string[] {
				"Created"})]
		public void MapFrom(object listItem) {
			var item = (Microsoft.SharePoint.SPListItem)listItem;
			// The unboxing cast requires the field to hold a DateTime; a null value makes it throw
			// NullReferenceException.
			this.Created = (System.DateTime)item["Created"];
		}
		
		/// <summary>
		/// Empty, so Created is never written back to the list item.
		/// </summary>
		public void MapTo(object listItem) {
		}
		
		/// <summary>
		/// Empty: no custom conflict handling is done for Created.
		/// </summary>
		public void Resolve(RefreshMode mode, object originalListItem, object databaseListItem) {
		}
	}
}

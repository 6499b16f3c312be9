/*
 * Maps a Subcategory list entry with two associations: a backward set of the products whose
 * SubCategory lookup points here, and a single Category reference. Adding or removing a product in
 * the set rewrites that product's SubCategory through the sync handler, matching
 * ProductsItem.OnSubCategorySync on the other side. The Category sync handler is empty, so
 * category changes affect this side only.
 */
namespace ShopingCart.ControlTemplates {
	using Microsoft.SharePoint.Linq;
	using CysaRix.SP.Linq;
	
	
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="Subcategory")]
	public partial class SubcategoryItem : CysaRix.SP.Linq.Item {
		
		private EntitySet<ProductsItem> _productsItem;
		
		private EntityRef<CysaRix.SP.Linq.Item> _category;
		
		public SubcategoryItem() {
			this._productsItem = new EntitySet<ProductsItem>();
			this._productsItem.OnSync += new System.EventHandler<AssociationChangedEventArgs<ProductsItem>>(this.OnProductsItemSync);
			this._productsItem.OnChanged += new System.EventHandler(this.OnProductsItemChanged);
			this._productsItem.OnChanging += new System.EventHandler(this.OnProductsItemChanging);
			this._category = new EntityRef<CysaRix.SP.Linq.Item>();
			this._category.OnSync += new System.EventHandler<AssociationChangedEventArgs<Item>>(this.OnCategorySync);
			this._category.OnChanged += new System.EventHandler(this.OnCategoryChanged);
			this._category.OnChanging += new System.EventHandler(this.OnCategoryChanging);
		}
		
		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="SubCategory", Storage="_productsItem", ReadOnly=true, MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Backward, List="Products")]
		public EntitySet<ProductsItem> ProductsItem {
			get {
				return this._productsItem;
			}
			set {
				// Assign swaps the set's contents while keeping the EntitySet object, so the
				// handlers wired in the constructor remain attached.
				this._productsItem.Assign(value);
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
		
		private void OnProductsItemChanging(object sender, System.EventArgs e) {
			// The set is cloned so its pre-change contents can be passed as the old value.
			this.OnPropertyChanging("ProductsItem", ((EntitySet<ProductsItem>)(this._productsItem.Clone())));
		}
		
		private void OnProductsItemChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("ProductsItem");
		}
		
		private void OnProductsItemSync(object sender, AssociationChangedEventArgs<ProductsItem> e) {
			if ((AssociationChangedState.Added == e.State)) {
				// Added products point their SubCategory at this entry; any other state clears it
				// to null.
				e.Item.SubCategory = this;
			}
			else {
				e.Item.SubCategory = null;
			}
		}
		
		private void OnCategoryChanging(object sender, System.EventArgs e) {
			this.OnPropertyChanging("Category", ((CysaRix.SP.Linq.Item)(this._category.Clone())));
		}
		
		private void OnCategoryChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("Category");
		}
		
		/// <summary>
		/// Empty, so assigning Category updates nothing on the category entry.
		/// </summary>
		private void OnCategorySync(object sender, AssociationChangedEventArgs<CysaRix.SP.Linq.Item> e) {
		}
	}
}

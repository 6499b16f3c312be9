/*
 * Maps a Settings list entry. Value is a regular change-tracked column, while Usage is copied by
 * hand: MapFrom reads it from the item and MapTo writes it back, so it round-trips without change
 * notifications.
 */
namespace ShopingCart.ControlTemplates {
	using Microsoft.SharePoint.Linq;
	using CysaRix.SP.Linq;
	
	
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="Settings")]
	public partial class SettingsItem : CysaRix.SP.Linq.Item, ICustomMapping {
		
		private string _value;
		
		public SettingsItem() {
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Value", Storage="_value", FieldType="Note")]
		public string Value {
			get {
				return this._value;
			}
			set {
				if ((value != this._value)) {
					this.OnPropertyChanging("Value", _value);
					this._value = value;
					this.OnPropertyChanged("Value");
				}
			}
		}
		
		public string Usage { get; set; }
		
		[CustomMapping(Columns=new string[] {
				"Usage"})]
		public void MapFrom(object listItem) {
			var item = (Microsoft.SharePoint.SPListItem)listItem;
			// A missing Usage value arrives as null, and the string cast keeps it null.
			this.Usage = ((string)(item["Usage"]));
		}
		
		public void MapTo(object listItem) {
			var item = (Microsoft.SharePoint.SPListItem)listItem;
			item["Usage"] = this.Usage;
		}
		
		public void Resolve(RefreshMode mode, object originalListItem, object databaseListItem) {
		}
	}
}

/*
 * Maps a Templates list entry in the same shape as the settings entity: a change-tracked Value
 * note column plus a Usage string that MapFrom reads and MapTo writes back through ICustomMapping.
 */
namespace ShopingCart.ControlTemplates {
	using Microsoft.SharePoint.Linq;
	using CysaRix.SP.Linq;
	
	
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="Templates")]
	public partial class TemplatesItem : CysaRix.SP.Linq.Item, ICustomMapping {
		
		private string _value;
		
		public TemplatesItem() {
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
			// A null Usage field stays null after the string cast, and MapTo then writes that null
			// back.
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

/*
 * Maps the PayPal list to an entity with one required text column, Value, whose setter raises
 * change notifications only when the new text differs from the stored text.
 */
namespace ShopingCart.ControlTemplates {
	using CysaRix.SP.Linq;
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="PayPal")]
	public partial class PayPalItem : CysaRix.SP.Linq.Item {
		
		private string _value;
		
		public PayPalItem() {
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Value", Storage="_value", Required=true, FieldType="Text")]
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
	}
}

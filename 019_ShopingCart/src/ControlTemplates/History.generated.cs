/*
 * Maps an entry of the History list onto a change-tracked entity for LINQ to SharePoint. Each
 * column setter raises change notifications only when the value really differs, and the A_Approver
 * reference keeps the approver's HistoryItem collection in step through its sync handler. The
 * Author column is read through the ICustomMapping MapFrom hook into AuthorValue. SetItemOwner has
 * to be called before a save for MapTo to write Author and Editor back; without that call those
 * two columns are left untouched.
 */
namespace ShopingCart.ControlTemplates {
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Linq;
	using CysaRix.SP.Linq;
	
	
	[Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01", List="History")]
	public partial class HistoryItem : CysaRix.SP.Linq.Item, ICustomMapping {
		
		private string _history;
		
		private string _email;
		
		private System.Nullable<System.DateTime> _created;
		
		private string _sentTo;
		
		private string _status;

		private string _paymentDetails;

		private EntityRef<ApproversItem> _a_Approver;

		/// <summary>
		/// Editor and Author stay null until SetItemOwner runs. MapTo checks both, so together they
		/// act as the switch for overwriting the item's user columns.
		/// </summary>
		private SPUser Editor;

		private SPUser Author;

		public SPFieldUserValue AuthorValue;

		/// <summary>
		/// The three EntityRef events are wired in the constructor, so every change to A_Approver,
		/// through the setter or through loading, runs the handlers below.
		/// </summary>
		public HistoryItem() {
			this._a_Approver = new EntityRef<ApproversItem>();
			this._a_Approver.OnSync += new System.EventHandler<AssociationChangedEventArgs<ApproversItem>>(this.OnA_ApproverSync);
			this._a_Approver.OnChanged += new System.EventHandler(this.OnA_ApproverChanged);
			this._a_Approver.OnChanging += new System.EventHandler(this.OnA_ApproverChanging);
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="History", Storage="_history", FieldType="Note")]
		public string History {
			get {
				return this._history;
			}
			set {
				// Equal values are skipped (string != compares contents), so assigning "x" over
				// "x" raises no events. OnPropertyChanging receives the old value before it is
				// overwritten.
				if ((value != this._history)) {
					this.OnPropertyChanging("History", _history);
					this._history = value;
					this.OnPropertyChanged("History");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Email", Storage="_email", FieldType="Note")]
		public string Email {
			get {
				return this._email;
			}
			set {
				if ((value != this._email)) {
					this.OnPropertyChanging("Email", _email);
					this._email = value;
					this.OnPropertyChanged("Email");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Created", Storage="_created", ReadOnly=true, FieldType="DateTime")]
		public System.Nullable<System.DateTime> Created {
			get {
				return this._created;
			}
			set {
				if ((value != this._created)) {
					this.OnPropertyChanging("Created", ((object)(this._created)));
					this._created = value;
					this.OnPropertyChanged("Created");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="SentTo", Storage="_sentTo", FieldType="Text")]
		public string SentTo {
			get {
				return this._sentTo;
			}
			set {
				if ((value != this._sentTo)) {
					this.OnPropertyChanging("SentTo", _sentTo);
					this._sentTo = value;
					this.OnPropertyChanged("SentTo");
				}
			}
		}
		
		[Microsoft.SharePoint.Linq.ColumnAttribute(Name="Status", Storage="_status", Required=true, FieldType="Text")]
		public string Status {
			get {
				return this._status;
			}
			set {
				if ((value != this._status)) {
					this.OnPropertyChanging("Status", _status);
					this._status = value;
					this.OnPropertyChanged("Status");
				}
			}
		}

		[Microsoft.SharePoint.Linq.ColumnAttribute(Name = "PaymentDetails", Storage = "_paymentDetails", Required = true, FieldType = "Note")]
		public string PaymentDetails {
			get {
				return this._paymentDetails;
			}
			set {
				if ((value != this._paymentDetails)) {
					this.OnPropertyChanging("PaymentDetails", _paymentDetails);
					this._paymentDetails = value;
					this.OnPropertyChanged("PaymentDetails");
				}
			}
		}

		[Microsoft.SharePoint.Linq.AssociationAttribute(Name="A_Approver", Storage="_a_Approver", MultivalueType=Microsoft.SharePoint.Linq.AssociationType.Single, List="Approvers")]
		public ApproversItem A_Approver {
			get {
				return this._a_Approver.GetEntity();
			}
			set {
				this._a_Approver.SetEntity(value);
			}
		}
		
		private void OnA_ApproverChanging(object sender, System.EventArgs e) {
			// A clone of the current reference is passed as the old value, taken before the
			// EntityRef swaps in the new approver.
			this.OnPropertyChanging("A_Approver", ((ApproversItem)(this._a_Approver.Clone())));
		}
		
		private void OnA_ApproverChanged(object sender, System.EventArgs e) {
			this.OnPropertyChanged("A_Approver");
		}
		
		private void OnA_ApproverSync(object sender, AssociationChangedEventArgs<ApproversItem> e) {
			// Keeps the reverse side consistent: an Added state puts this entry into the
			// approver's HistoryItem set, and any other state takes it out.
			if ((AssociationChangedState.Added == e.State)) {
				e.Item.HistoryItem.Add(this);
			}
			else {
				e.Item.HistoryItem.Remove(this);
			}
		}

		/// <summary>
		/// This property has no column attribute, so the list lives only on the object and is not
		/// read from or written to the History list by the mapping.
		/// </summary>
		public System.Collections.Generic.List<ProductsEntity> Products { get; set; }

		public void SetItemOwner(SPUser user) {
			// Both fields get the same user, so MapTo writes that one user as both Author and
			// Editor.
			this.Editor = this.Author = user;
		}
		[CustomMapping(Columns=new string[] {
				"Author"})]
		public void MapFrom(object listItem) {
			var item = (SPListItem)listItem;
			// The raw Author field is cast to string and parsed into a user value against the
			// current web. This requires SPContext.Current to be non-null, that is, a running
			// SharePoint request.
			AuthorValue = new SPFieldUserValue(SPContext.Current.Web, (string)item["Author"]);
		}
		
		public void MapTo(object listItem) {
			// Author and Editor are overwritten only when SetItemOwner has supplied a user;
			// otherwise the item keeps its own values.
			if (Editor != null && Author != null) {
				var item = (SPListItem)listItem;
				item["Author"] = Author;
				item["Editor"] = Editor;
			}
		}
		
		/// <summary>
		/// Empty: no custom merge is done for the custom-mapped columns when a conflict is
		/// resolved.
		/// </summary>
		public void Resolve(RefreshMode mode, object originalListItem, object databaseListItem) {
		}
	}
}

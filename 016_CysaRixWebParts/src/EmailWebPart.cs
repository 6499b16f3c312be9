namespace CysaRix.WebParts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.Utilities;

    //---------------------------------------------------------------------------
    using WebResourceManager = CysaRix.SharePoint.Common.Common.WebResourceManager;
    using EmailUtility = CysaRix.SharePoint.Common.Utility.Email;
    using TryCatch = CysaRix.SharePoint.Common.TryCatch;
    using ComponentModel = System.ComponentModel;

    using CysaRix.License;

    //---------------------------------------------------------------------------
    /// <summary>
    /// Defines the Send Email web part.
    /// </summary>
    public sealed class EmailWebPart : SharePoint.Common.CommonWebPart, SharePoint.Common.IEmailStore
    {
        // Some Default defines.
        private static readonly string DEFAULT_EmailImageCaption = Resources.RunTime.CysaRix_Email.Text_Default_ImageCaption;
        private const int DEFAULT_DefaultView = (int)EmailDisplayMode.Preview;
        private const string DEFAULT_SelectionSet = "User,DL,SPGroup,EmailAddress";
        private static readonly string DEFAULT_MessageOnEmailSent = Resources.RunTime.CysaRix_Email.Message_OnEmailSent;
        private static readonly string DEFAULT_MessageOnEmailError = Resources.RunTime.CysaRix_Email.Message_OnEmailError;
        private static readonly string DEFAULT_EmailSubject = Resources.RunTime.CysaRix_Email.Text_Default_EmailSubject;
        private const bool DEFAULT_EnabledEmailStore = false;
        private const bool DEFAULT_StoreEmailAttachments = false;
        internal const bool DEFAULT_ShowCcBox = true;
        internal const bool DEFAULT_ShowBccBox = false;
        internal const bool DEFAULT_AllowToEditing = true;
        internal const bool DEFAULT_AllowSubjectEditing = true;
        internal const bool DEFAULT_AllowBodyEditing = true;
        internal const bool DEFAULT_AllowCcEditing = true;
        internal const bool DEFAULT_AllowBccEditing = false;
        internal const bool DEFAULT_AllowAttachments = false;
        internal const bool DEFAULT_MakeCcBoxHidden = false;
        internal const bool DEFAULT_MakeBccBoxHidden = false;

        internal const int PRODUCT_MajorVersion = 2;
        internal static readonly Guid PRODUCT_Guid = new Guid("860e99eb-8070-4181-9cd0-f502e2759812");

        private const string IMAGE_Url = "~/_layouts/images/Cysarix.WebParts/Email/SendEmail.png";
        private const string IMAGE_DISABLED_Url = "~/_layouts/images/Cysarix.WebParts/Email/SendEmail_disabled.png";

        // EmailWebPart uses default STRINGS_Email.
        private static readonly string[] STRINGS_Email =
        /*0*/ new string[] { Resources.RunTime.CysaRix_Email.Text_EmailTo,
        /*1*/ Resources.RunTime.CysaRix_Email.Text_EmailCc,
        /*2*/ Resources.RunTime.CysaRix_Email.Text_EmailBcc,
        /*3*/ Resources.RunTime.CysaRix_Email.Text_EmailSubject,
        /*4*/ Resources.RunTime.CysaRix_Email.Text_EmailAttached,
        /*5*/ "" };

        private EmailPicker _pickerTo;
        private EmailPicker _pickerCc;
        private EmailPicker _pickerBcc;
        private HtmlTableRow _rowEmailCc;
        private HtmlTableRow _rowEmailBcc;
        private HtmlTableRow _rowEmailAttachments;
        private EmailAttachmentsControl _ctrlAttachments;
        private System.Web.UI.WebControls.TextBox _textSubject;
        private EmailRichTextEditor _textMessage;

        private bool _isValid;
        private string _errorMessage = "";
        private bool _sendEmailError;
        private HtmlTableRow _rowError;

        private bool[] _accountSelection;
        private List<string> _listEmailTo;
        private List<string> _listEmailCc;
        private List<string> _listEmailBcc;

        private Button _btnSendEmail;

        private bool _useEmailWithAttachments;
        private Dictionary<string, string> _staticAttachments;

        private string _fullErrorMessage = "";


        private ProductInfo _productInfo;

        private WebEmailSettings _settings;

        private bool? _doesUserHavePermissions = null;
        private string _emailPermissionString = "";

        //--------------------------------------------
        // Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:EmailWebPart"/> class.
        /// </summary>
        public EmailWebPart()
        {
        }

        //--------------------------------------------
        // Properties

        /// <summary>
        /// Gets or sets a value indicating names of default account types
        /// comma separated string.
        /// </summary>
        /// <value><c>Picker Account Selection Set.</c></value>
        [WebDescription("")]
        [DefaultValue(DEFAULT_SelectionSet)]
        [WebBrowsable(false)]
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        public string PickerSelectionSet
        {
            get
            {
                return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "PickerSelectionSet", DEFAULT_SelectionSet);
            }
            set
            {
                SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "PickerSelectionSet", value, DEFAULT_SelectionSet);
                // Changing the selection set rebuilds the cached account flags at once, so stale
                // flags are not reused.
                this.EnsureAccountSelection(true);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if it's New Email dialog or Preview mode. It will be Preview all the time in design view mode.
        /// </summary>
        /// <value><c>Default Mode</c>.</value>
        [WebDescription("")]
        [DefaultValue(DEFAULT_DefaultView)]
        [WebBrowsable(false)]
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        public EmailDisplayMode DefaultView
        {
            get
            {
                return (EmailDisplayMode)SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "DefaultView", DEFAULT_DefaultView);
            }
            set
            {
                SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "DefaultView", (int)value, DEFAULT_DefaultView);
            }
        }

        /// <summary>
        /// Gets or sets the current display mode of the web part.
        /// It is Preview in design mode or when the user may not send emails.
        /// </summary>
        /// <value>The current display mode.</value>
        [WebBrowsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public EmailDisplayMode DisplayMode
        {
            get
            {
                // Design mode and users without email permission always get Preview, whatever is
                // stored in view state. This stops the compose form from being built for them at
                // all.
                if (DesignMode || !DoesUserHavePermissions) return EmailDisplayMode.Preview;

                int mode = SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "DisplayMode", -1);
                if (-1 != mode)
                {
                    // A stored EmailSent mode is ignored in design view. Rendering then falls back
                    // to DefaultView instead of the sent confirmation.
                    if (mode != (int)EmailDisplayMode.EmailSent || !IsInDesignView())
                        return (EmailDisplayMode)mode;
                }
                return DefaultView;
            }
            set
            {
                SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "DisplayMode", (int)value, -1);
            }
        }

        /// <summary>
        /// Gets or sets the email image caption.
        /// Default = "New Email Notification"
        /// </summary>
        [WebDescription("")]
        [DefaultValue("New Email Notification")]
        [WebBrowsable(false)]
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        public string EmailImageCaption
        {
            get
            {
                return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailImageCaption", DEFAULT_EmailImageCaption);
            }
            set
            {
                SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailImageCaption", value, DEFAULT_EmailImageCaption);
            }
        }

        /// <summary>
        /// Gets or sets the message on email sent.
        /// Default = "Email Sent!"
        /// </summary>
        [WebDescription("")]
        [WebBrowsable(false)]
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        public string MessageOnEmailSent
        {
            get
            {
                return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "MessageOnEmailSent", DEFAULT_MessageOnEmailSent);
            }
            set
            {
                SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "MessageOnEmailSent", value, DEFAULT_MessageOnEmailSent);
            }
        }

        /// <summary>
        /// Gets or sets the message on email error.
        /// Default = "Email was not sent due to server error. Cause"
        /// </summary>
        /// <value>
        /// Message on email sent.
        /// </value>
        [WebDescription("")]
        [WebBrowsable(false)]
        [Personalizable(PersonalizationScope.Shared)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        public string MessageOnEmailError
        {
            get
            {
                return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "MessageOnEmailError", DEFAULT_MessageOnEmailError);
            }
            set
            {
                SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "MessageOnEmailError", value, DEFAULT_MessageOnEmailError);
            }
        }

        /// <summary>
        /// Email permission settings holder string (kept with the part's other settings)
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        public string EmailPermissionString
        {
            get { return _emailPermissionString; }
            set
            {
                _emailPermissionString = value;
                // Assigning the permission string recomputes the cached permission at once.
                // Without this, a value cached under the old string would stay in use.
                EnsureEmailPermissions(true);
            }
        }

        /// <summary>
        /// Gets or sets a string that contains EmailTo address list.
        /// If this string is not empty, the web part will validate this string
        /// every time the web part loads.
        /// </summary>
        /// <value>The email to.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailToString
        {
            get
            {
                return ConvertToString(EmailTo);
            }
            set
            {
                EmailTo = ConvertToList(value);
            }
        }

        /// <summary>
        /// Gets or sets a string that contains EmailCc address list.
        /// If this string is not empty, the web part will validate this string
        /// every time the web part loads.
        /// </summary>
        /// <value>The email cc.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailCcString
        {
            get
            {
                return ConvertToString(EmailCc);
            }
            set
            {
                EmailCc = ConvertToList(value);
            }
        }

        /// <summary>
        /// Gets or sets a string that contains EmailBcc address list.
        /// If this string is not empty, the web part will validate this string
        /// every time the web part loads.
        /// </summary>
        /// <value>The email BCC.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailBccString
        {
            get
            {
                return ConvertToString(EmailBcc);
            }
            set
            {
                EmailBcc = ConvertToList(value);
            }
        }

        /// <summary>
        /// Gets or sets the email to list
        /// </summary>
        /// <value>The email to.</value>
        [WebBrowsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public List<string> EmailTo
        {
            get
            {
                // Lazily created, so callers never see null. The internal setter can still assign
                // null, which the next get replaces with an empty list.
                if (_listEmailTo == null) _listEmailTo = new List<string> { };
                return _listEmailTo;
            }
            internal set
            {
                _listEmailTo = value;
            }
        }

        /// <summary>
        /// Gets the email CC list.
        /// </summary>
        /// <value>The email CC.</value>
        [WebBrowsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public List<string> EmailCc
        {
            get
            {
                if (_listEmailCc == null) _listEmailCc = new List<string> { };
                return _listEmailCc;
            }
            internal set
            {
                _listEmailCc = value;
            }
        }

        /// <summary>
        /// Gets the email BCC list.
        /// </summary>
        /// <value>The email BCC.</value>
        [WebBrowsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public List<string> EmailBcc
        {
            get
            {
                if (_listEmailBcc == null) _listEmailBcc = new List<string> { };
                return _listEmailBcc;
            }
            internal set
            {
                _listEmailBcc = value;
            }
        }

        /// <summary>
        /// Gets or sets default site email subject.
        /// </summary>
        /// <value>The email subject.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailSubject
        {
            get
            {
                return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailSubject", DEFAULT_EmailSubject);
            }
            set
            {
                SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailSubject", value, DEFAULT_EmailSubject);
            }
        }

        /// <summary>
        /// Gets or sets the email body.
        /// </summary>
        /// <value>The email body.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailBody
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailBody", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailBody", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email from field. This property could be EMail address or JavaScript code evaluating to email address. If JavaScript code, begin it must contain "EVAL:" marker.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailFrom
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailFrom", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailFrom", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email reply to to the field. This property could be EMail address or JavaScript code evaluating to email address. If JavaScript code, begin it must contain "EVAL:" marker.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailReplyTo
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailReplyTo", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailReplyTo", value, ""); }
        }


        /// <summary>
        /// Gets or sets a value indicating if the EmailTo box will be editable.
        /// </summary>
        /// <value><c>true</c> if allowed; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_AllowToEditing)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool AllowToEditing
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "AllowToEditing", DEFAULT_AllowToEditing); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "AllowToEditing", value, DEFAULT_AllowToEditing); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Subject box will be editable.
        /// </summary>
        /// <value>[<c>true</c> if allowed; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_AllowToEditing)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool AllowSubjectEditing
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "AllowSubjectEditing", DEFAULT_AllowSubjectEditing); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "AllowSubjectEditing", value, DEFAULT_AllowSubjectEditing); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Body box will be editable.
        /// </summary>
        /// <value><c>true</c> if allowed; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_AllowBodyEditing)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool AllowBodyEditing
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "AllowBodyEditing", DEFAULT_AllowBodyEditing); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "AllowBodyEditing", value, DEFAULT_AllowBodyEditing); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Cc box is visible.
        /// </summary>
        /// <value><c>true</c> if the Cc box is visible; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_ShowCcBox)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool ShowCcBox
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "ShowCcBox", DEFAULT_ShowCcBox); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "ShowCcBox", value, DEFAULT_ShowCcBox); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Bcc box is visible.
        /// </summary>
        /// <value><c>true</c> if the Bcc box is visible; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_ShowBccBox)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool ShowBccBox
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "ShowBccBox", DEFAULT_ShowBccBox); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "ShowBccBox", value, DEFAULT_ShowBccBox); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Cc box will be editable.
        /// </summary>
        /// <value><c>true</c> if allowed Cc editing; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_AllowCcEditing)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool AllowCcEditing
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "AllowCcEditing", DEFAULT_AllowCcEditing); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "AllowCcEditing", value, DEFAULT_AllowCcEditing); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Bcc box will be editable.
        /// </summary>
        /// <value><c>true</c> if allowed Bcc editing; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_AllowBccEditing)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool AllowBccEditing
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "AllowBccEditing", DEFAULT_AllowBccEditing); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "AllowBccEditing", value, DEFAULT_AllowBccEditing); }
        }

        /// <summary>
        /// Gets or sets a value indicating that the Cc box will be hidden from user.
        /// Also Cc box will be populated with the email address of the site owner (if any).
        /// </summary>
        /// <value><c>true</c> if allowed Cc editing; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_MakeCcBoxHidden)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool MakeCcBoxHidden
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "MakeCcBoxHidden", DEFAULT_MakeCcBoxHidden); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "MakeCcBoxHidden", value, DEFAULT_MakeCcBoxHidden); }
        }

        /// <summary>
        /// Gets or sets a value indicating that the Bcc box will be hidden from user.
        /// And Bcc box will be populated with the email address of the site owner (if any).
        /// </summary>
        /// <value><c>true</c> if allowed Bcc editing; otherwise, <c>false</c>.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_MakeBccBoxHidden)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool MakeBccBoxHidden
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "MakeBccBoxHidden", DEFAULT_MakeBccBoxHidden); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "MakeBccBoxHidden", value, DEFAULT_MakeBccBoxHidden); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this email is valid and can be sent.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        [WebBrowsable(false)]
        [Browsable(false)]
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        [WebBrowsable(false)]
        [Browsable(false)]
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the Send and Cancel buttons are visible.
        /// </summary>
        /// <value><c>true</c> if the Send and Cancel buttons are visible; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [WebBrowsable(false)]
        [Browsable(false)]
        [ComponentModel.Description("")]
        public bool ShowSendButtons
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "ShowSendButtons", true); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "ShowSendButtons", value, true); }
        }


        /// <summary>
        /// Gets a value indicating whether to use custom email webpart methods with attachments capabilities.
        /// </summary>
        /// <value>
        /// <c>true</c> if use custom email with attachments capabilities; otherwise, <c>false</c>.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [WebBrowsable(false)]
        public bool UseEmailWithAttachments
        {
            get
            {
                // Attachments require Professional coverage. Without it, this always returns false
                // whatever the settings or the explicit value say.
                if (!LicenseUtility.CoverageProfessionalEdition(ProductInfo)) return false;
                if (AllowAttachFromSharePoint || AllowAttachFromComputer) return true;
                return _useEmailWithAttachments;
            }
            set
            {
                _useEmailWithAttachments = value;
            }
        }

        /// <summary>
        /// Gets or sets a value allow attach files or list items to email.
        /// </summary>
        /// <value>
        /// <c>true</c> if allowed; otherwise, <c>false</c>.
        /// </value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(DEFAULT_AllowAttachments)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool AllowAttachFromSharePoint
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "AllowAttachments", DEFAULT_AllowAttachments); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "AllowAttachments", value, DEFAULT_AllowAttachments); }
        }

        /// <summary>
        /// Gets or sets a value allow attach files from computer.
        /// </summary>
        /// <value>
        /// <c>true</c> if allowed; otherwise, <c>false</c>.
        /// </value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue(false)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public bool AllowAttachFromComputer
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "AllowAttachFromComputer", false); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "AllowAttachFromComputer", value, false); }
        }

        /// <summary>
        /// Gets or sets a dictionary with attachments static file paths.
        /// </summary>
        /// <value>The static attachments.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [WebBrowsable(false)]
        public Dictionary<string, string> StaticAttachments
        {
            get
            {
                if (_staticAttachments == null) _staticAttachments = new Dictionary<string, string> { };
                return _staticAttachments;
            }
        }

        /// <summary>
        /// Gets a collection of SharePoint objects attached to email user selected.
        /// </summary>
        /// <value>
        /// The collection SharePoint objects attached to email.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [WebBrowsable(false)]
        public SharePoint.Common.SPObjectCollection DynamicAttachments
        {
            get
            {
                // make sure all dynamic controls created and accessible...
                EnsureChildControls();
                // This goes through EnsureChildControls, yet _ctrlAttachments exists only in
                // NewEmail mode.
                return _ctrlAttachments.AttachmentsFromSharePoint;
            }
        }

        /// <summary>
        /// Gets a list of local files attached to email user selected.
        /// </summary>
        /// <value>
        /// The list of local files attached to email.
        /// </value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [WebBrowsable(false)]
        public List<System.Web.HttpPostedFile> LocalFileAttachments
        {
            get
            {
                EnsureChildControls();
                return _ctrlAttachments.AttachmentsFromComputer;
            }
        }

        /// <summary>
        /// Gets or sets the email to list multiple columns/fields
        /// </summary>
        /// <value>The email to list ID.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailToRecipientsListID
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailToRecipientsListID", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailToRecipientsListID", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email to list multiple columns/fields view guid.
        /// </summary>
        /// <value>The email to list guid.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailToRecipientsListView
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailToRecipientsListView", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailToRecipientsListView", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email to list exact column/field name
        /// </summary>
        /// <value>The email to list column.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailToRecipientsListColumn
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailToRecipientsListColumn", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailToRecipientsListColumn", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email cc list multiple columns/fields
        /// </summary>
        /// <value>The email cc list ID.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailCcRecipientsListID
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailCcRecipientsListID", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailCcRecipientsListID", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email cc list multiple columns/fields view guid.
        /// </summary>
        /// <value>The email cc list guid.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailCcRecipientsListView
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailCcRecipientsListView", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailCcRecipientsListView", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email cc list exact column/field name
        /// </summary>
        /// <value>The email cc list column.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailCcRecipientsListColumn
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailCcRecipientsListColumn", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailCcRecipientsListColumn", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email bcc list multiple columns/fields
        /// </summary>
        /// <value>The email bcc list ID.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailBccRecipientsListID
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailBccRecipientsListID", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailBccRecipientsListID", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email bcc list multiple columns/fields view guid.
        /// </summary>
        /// <value>The email bcc list guid.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailBccRecipientsListView
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailBccRecipientsListView", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailBccRecipientsListView", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email cc list exact column/field name
        /// </summary>
        /// <value>The email cc list column.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string EmailBccRecipientsListColumn
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EmailBccRecipientsListColumn", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EmailBccRecipientsListColumn", value, ""); }
        }

        #region IEmailStore Members
        // Internal email store properties 
        /// <summary>
        /// Gets or sets a value indicating whether sent emails are stored in a list.
        /// </summary>
        /// <value><c>true</c> if the email store is enabled; otherwise, <c>false</c>.</value>
        [WebDescription("")]
        [DefaultValue(DEFAULT_EnabledEmailStore)]
        [WebBrowsable(false)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [Personalizable(PersonalizationScope.Shared)]
        public bool EnabledEmailStore
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "EnabledEmailStore", DEFAULT_EnabledEmailStore); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "EnabledEmailStore", value, DEFAULT_EnabledEmailStore); }
        }

        /// <summary>
        /// Gets or sets the email web ID.
        /// </summary>
        /// <value>The email web ID.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailWebID
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailWebID", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailWebID", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email web url.
        /// </summary>
        /// <value>The email web url.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailWebUrl
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailWebUrl", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailWebUrl", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email list url.
        /// </summary>
        /// <value>The email list url.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailListUrl
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailListUrl", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailListUrl", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email list ID.
        /// </summary>
        /// <value>The email list ID.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailListID
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailListID", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailListID", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email content type ID.
        /// </summary>
        /// <value>The email content type ID.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailContentTypeID
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailContentTypeID", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailContentTypeID", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email to column.
        /// </summary>
        /// <value>The email to column.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailToColumn
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailToColumn", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailToColumn", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email cc column.
        /// </summary>
        /// <value>The email cc column.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailCcColumn
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailCcColumn", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailCcColumn", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email bcc column.
        /// </summary>
        /// <value>The email bcc column.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailBccColumn
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailBccColumn", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailBccColumn", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email subject column.
        /// </summary>
        /// <value>The email subject column.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailSubjectColumn
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailSubjectColumn", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailSubjectColumn", value, ""); }
        }

        /// <summary>
        /// Gets or sets the email body column.
        /// </summary>
        /// <value>The email body column.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebDescription("")]
        [DefaultValue("")]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [WebBrowsable(false)]
        public string StoreEmailBodyColumn
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailBodyColumn", ""); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailBodyColumn", value, ""); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to store email attachment as SharePoint content type attribute.
        /// </summary>
        /// <value><c>true</c> if to store email attachment; otherwise, <c>false</c>.</value>
        [DefaultValue(DEFAULT_StoreEmailAttachments)]
        [WebDescription("")]
        [WebBrowsable(false)]
        [Browsable(true)]
        [ComponentModel.Description("")]
        [Personalizable(PersonalizationScope.Shared)]
        public bool StoreEmailAttachment
        {
            get { return SharePoint.Common.ControlUtility.GetViewStateValue(ViewState, "StoreEmailAttachment", DEFAULT_StoreEmailAttachments); }
            set { SharePoint.Common.ControlUtility.SetViewStateValue(ViewState, "StoreEmailAttachment", value, DEFAULT_StoreEmailAttachments); }
        }

        #endregion

        //-------------------------------
        #region public methods

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public void Validate()
        {
            CysaRix.SharePoint.Common.TryCatch.Run(() =>
            {
                EnsureChildControls();
                if (DisplayMode == EmailDisplayMode.NewEmail)
                {
                    // Validation assumes failure and sets IsValid to true only after every check
                    // passes. An early return leaves it false with ErrorMessage set.
                    IsValid = false;
                    _pickerTo.Validate();
                    if (!_pickerTo.IsValid)
                    {
                        ErrorMessage = string.Format(Resources.RunTime.CysaRix_Email.Error_CannotRecognizeEntity, Resources.RunTime.CysaRix_Email.Text_EmailTo);
                        return;
                    }

                    bool valid = true;
                    // Hidden or absent Cc and Bcc boxes are not validated. Their values come from
                    // configuration rather than user input.
                    bool isCC = ShowCcBox && !MakeCcBoxHidden;

                    if (isCC)
                    {
                        _pickerCc.Validate();
                        if (!_pickerCc.IsValid)
                        {
                            ErrorMessage = string.Format(Resources.RunTime.CysaRix_Email.Error_CannotRecognizeEntity, Resources.RunTime.CysaRix_Email.Text_EmailCc);
                            valid = false;
                        }
                    }

                    if (valid)
                    {
                        bool isBcc = true;

                        if (ShowBccBox && !MakeBccBoxHidden)
                        {
                            _pickerBcc.Validate();
                            if (!_pickerBcc.IsValid)
                            {
                                ErrorMessage = string.Format(Resources.RunTime.CysaRix_Email.Error_CannotRecognizeEntity, Resources.RunTime.CysaRix_Email.Text_EmailBcc);
                                isBcc = false;
                            }
                        }

                        if (isBcc)
                        {
                            if (_pickerTo.EmailAddresses.Count == 0)
                            {
                                // A missing To is allowed when a visible Cc box has at least one
                                // address. Bcc alone never satisfies the recipient requirement.
                                if (!isCC || (isCC && _pickerCc.EmailAddresses.Count == 0))
                                {
                                    // The wording depends on whether the user could have filled
                                    // Cc.
                                    ErrorMessage = isCC ? Resources.RunTime.CysaRix_Email.Error_EmptyRecipient : Resources.RunTime.CysaRix_Email.Error_EmptyRecipient_ToBox;
                                    return;
                                }
                            }
                            if (string.IsNullOrEmpty(_textSubject.Text))
                            {
                                ErrorMessage = Resources.RunTime.CysaRix_Email.Error_EmptySubject;
                                return;
                            }

                            bool isValidAttachments = true;
                            if (UseEmailWithAttachments)
                            {
                                // validate attachments - check file size
                                _ctrlAttachments.Validate();
                                isValidAttachments = _ctrlAttachments.IsValid;
                                if (!isValidAttachments)
                                {
                                    // Once the display mode is known, the error row is shown only
                                    // when a send attempt failed and the email is not valid. A
                                    // failed validation reaches it through SendEmail, which sets
                                    // _sendEmailError.
                                    ErrorMessage = _ctrlAttachments.ErrorMessage;
                                }
                            }
                            if (isValidAttachments)
                            {
                                IsValid = true;
                            }

                        }
                    }
                }
                return;
            });
        }

        /// <summary>
        /// Sends email using web part settings and SmtpMail class.
        /// </summary>
        /// <returns>returns false in case of error</returns>
        public bool SendEmail()
        {
            Validate();
            // Short-circuit: if validation fails, SendEmailInternal is never called.
            _sendEmailError = (!IsValid || !SendEmailInternal());

            return (!_sendEmailError);
        }

        #endregion

        //-------------------------------
        #region Protected methods

        /// <summary>
        /// Gets product specific code information.
        /// </summary>
        /// <value></value>
        /// <returns>The <see cref="T:CysaRix.SharePoint.Common.ProductInfo"/></returns>
        protected override ProductInfo ProductInfo
        {
            get
            {
                // This is loaded once per instance and reused by every license check.
                if (_productInfo == null)
                    _productInfo = LoadProductInfo();
                return _productInfo;
            }
        }

        internal static ProductInfo LoadProductInfo()
        {
            return ProductInfo.GetProductInfo(PRODUCT_Guid, PRODUCT_MajorVersion);
        }

        internal ProductInfo GetProductInfo()
        {
            return ProductInfo;
        }

        /// <summary>
        /// Creates the tool part.
        /// </summary>
        /// <returns>The system defines tool part, that will be shown on tool pane.
        /// It will return null if custom tool part was defined, and point to this class.
        /// <see cref="T:CysaRix.WebParts.CommonWebPart"/>
        /// </returns>
        protected override SharePoint.Common.CommonToolPart CreateToolPart()
        {
            var tp = new EmailToolPart();
            return tp;
        }

        /// <summary>
        /// Overrides CommonWebPart control. And simply sets default settings at the initialization,
        /// if it's the first run (not postback).
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Sets default automatically, if it's first run (not postback).
            TryCatch.Run(() => { SetDefaultSettings(!Page.IsPostBack); });
        }

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that 
        /// use composition-based implementation to create any child controls 
        /// they contain in preparation for posting back or rendering.Overrides 
        /// the <b>CreateChildControls</b> method.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first prevents the controls of the previous mode from lingering when the
            // event handlers call this again.
            Controls.Clear();
            base.CreateChildControls();

            TryCatch.Run(() =>
                {  
                    switch (DisplayMode)
                    {
                        case EmailDisplayMode.Preview:
                            BuildPreviewPart(this);
                            break;
                        case EmailDisplayMode.NewEmail:
                            BuildSendEmailPart(this);
                            break;
                        case EmailDisplayMode.EmailSent:
                            BuildEmailSentPart(this);
                            break;
                    }
                });
        }

        /// <summary>
        /// Raises the <see cref="E:PreRender"></see> 
        /// event and registers any script and CSS
        /// libraries that the EmailWebPart requires.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see>
        /// that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            CysaRix.SharePoint.Common.TryCatch.Run(() =>
                {
                    // Email base CSS
                    WebResourceManager.RegisterCSSResource(this, typeof(EmailWebPart), "CysaRix.WebParts.CSS.email_base.css");

                    if (DisplayMode == EmailDisplayMode.NewEmail)
                    {
                        // Row visibility is set late, in PreRender, after SetPickerKeys may have
                        // toggled the rows during load.
                        _rowEmailCc.Visible = ShowCcBox && !MakeCcBoxHidden;
                        _rowEmailBcc.Visible = ShowBccBox && !MakeBccBoxHidden;
                        _ctrlAttachments.AllowAttachFromSharePoint = AllowAttachFromSharePoint;
                        _ctrlAttachments.AllowAttachFromComputer = AllowAttachFromComputer;
                        bool productLicensed = LicenseUtility.CoverageProfessionalEdition(ProductInfo);

                        // The attachments row appears for static attachments even when neither
                        // attach option is enabled, but only under Professional coverage.
                        _rowEmailAttachments.Visible = productLicensed && (AllowAttachFromSharePoint || 0 < StaticAttachments.Count || AllowAttachFromComputer);

                        _pickerTo.Enabled = AllowToEditing;

                        if (ShowCcBox)
                        {
                            _pickerCc.Enabled = AllowCcEditing;
                        }

                        if (ShowBccBox)
                        {
                            _pickerBcc.Enabled = AllowBccEditing;
                        }

                        _textSubject.Enabled = AllowSubjectEditing;

                        if (_rowError != null)
                        {
                            HtmlTableCell cell = _rowError.Cells[0];
                            // When _fullErrorMessage is set it is written with InnerText, so its
                            // text is encoded. The composed message is written with InnerHtml, so
                            // MessageOnEmailError and ErrorMessage are emitted as markup.
                            if (_sendEmailError && !IsValid)
                            {
                                _rowError.Style[HtmlTextWriterStyle.Display] = "";

                                if (string.IsNullOrEmpty(_fullErrorMessage))
                                    cell.InnerHtml = string.IsNullOrEmpty(MessageOnEmailError)
                                        ? ErrorMessage
                                        : string.Format("{0} {1}", MessageOnEmailError, ErrorMessage);
                                else
                                    cell.InnerText = _fullErrorMessage;
                            }
                            else
                            {
                                _rowError.Style[HtmlTextWriterStyle.Display] = "none";
                                cell.InnerText = "";
                            }

                        }

                        if (_btnSendEmail != null)
                        {
                            // In design view the Send button is disabled so no mail can go out.
                            _btnSendEmail.Enabled = !IsInDesignView();
                        }
                    }
                    return;
                });
        }

        #endregion

        //-------------------------------
        #region Control events

        private void NewEmail_Command(object sender, CommandEventArgs e)
        {
            TryCatch.Run(() =>
                {
                    DisplayMode = EmailDisplayMode.NewEmail;
                    // The controls are rebuilt right after the mode changes so the compose form
                    // exists before SetDefaultSettings fills it. The reverse order would touch
                    // controls from the old mode.
                    CreateChildControls();
                    SetDefaultSettings(true);
                });
        }

        private void Cancel_Command(object sender, CommandEventArgs e)
        {
            TryCatch.Run(() =>
                {
                    DisplayMode = EmailDisplayMode.Preview;
                    CreateChildControls();
                });
        }

        private void SendEmail_Command(object sender, CommandEventArgs e)
        {
            TryCatch.Run(() =>
                {
                    if (SendEmail())
                    {
                        // The mode switches to EmailSent only on success. On failure the form is
                        // kept, so OnPreRender can show the error row.
                        DisplayMode = EmailDisplayMode.EmailSent;
                        CreateChildControls();
                    }
                });
        }

        #endregion

        //-------------------------------
        #region Supporting methods

        internal void ResetEmailStoreValues()
        {
            // Every store setting is reset together so that no column or list from a previous
            // target survives a change of target.
            this.StoreEmailWebID = string.Empty;
            this.StoreEmailListID = string.Empty;
            this.StoreEmailContentTypeID = string.Empty;
            this.StoreEmailToColumn = string.Empty;
            this.StoreEmailCcColumn = string.Empty;
            this.StoreEmailBccColumn = string.Empty;
            this.StoreEmailSubjectColumn = string.Empty;
            this.StoreEmailBodyColumn = string.Empty;
            this.StoreEmailWebUrl = string.Empty;
            this.StoreEmailListUrl = string.Empty;
            this.StoreEmailAttachment = false;
        }

        internal void RecreateChildControls()
        {
            CreateChildControls();
            SetDefaultSettings(true);
        }

        /// <summary>
        /// This returns "" for a null or empty list; otherwise it joins the items with ';'. It
        /// pairs with ConvertToList for the *String properties.
        /// </summary>
        internal static string ConvertToString(List<string> list)
        {
            string result = "";

            if (list != null && 0 < list.Count)
            {
                result = SharePoint.Common.Utility.JoinStrings(";", true, list.ToArray());
            }

            return result;
        }

        internal static List<string> ConvertToList(string str)
        {
            List<string> result = new List<string> { };

            if (!string.IsNullOrEmpty(str))
            {
                foreach (string s in str.Split(';'))
                {
                    string t = s.Trim();
                    if (!string.IsNullOrEmpty(t))
                    {
                        result.Add(t);
                    }
                }
            }

            return result;
        }

        private void SetDefaultSettings(bool force)
        {
            // The controls must exist before the pickers and text boxes below are used. In Preview
            // mode those fields stay null, which is why everything else is guarded by NewEmail.
            EnsureChildControls();

            UpdateEmailPickerAccountTypes();


            if (DisplayMode == EmailDisplayMode.NewEmail)
            {
                // Subject and body are filled only on a forced pass, meaning a first load or an
                // explicit new email. A postback that is not forced keeps what the user typed.
                if (force)
                {
                    // Processes default values for Subject and Body
                    // using custom settings and replacing tokens
                    // with list fields or standard node values
                    _textSubject.Text = ListEmailSettings.ProcessPlacedFields(EmailSubject, null, false);
                    _textMessage.HTML = ListEmailSettings.ProcessPlacedFields(EmailBody, null, true);
                }

                // When a box is not editable, its keys are reset from the configured defaults on
                // every load, including postbacks. This overwrites anything posted back for that
                // box.
                if (force || !AllowToEditing)
                {
                    _pickerTo.Keys = GetEmailRecipients(EmailTo, EmailToRecipientsListID, EmailToRecipientsListView, EmailToRecipientsListColumn);
                }

                // A hidden Cc box is refilled from the defaults every load even though the user
                // cannot see it.
                if (force || !AllowCcEditing || MakeCcBoxHidden)
                {
                    List<string> lcc = GetEmailRecipients(EmailCc, EmailCcRecipientsListID, EmailCcRecipientsListView, EmailCcRecipientsListColumn);
                    SetPickerKeys(_pickerCc, lcc, _rowEmailCc);
                }

                if (force || !AllowBccEditing || MakeBccBoxHidden)
                {
                    List<string> lbcc = GetEmailRecipients(EmailBcc, EmailBccRecipientsListID, EmailBccRecipientsListView, EmailBccRecipientsListColumn);
                    SetPickerKeys(_pickerBcc, lbcc, _rowEmailBcc);
                }

                // message body disabled
                _textMessage.Enabled = AllowBodyEditing;
            }
        }

        /// <summary>
        /// Without a list ID or Enterprise coverage this returns the caller's own defaults list.
        /// Otherwise it returns a new list, so the list users are never added to the stored
        /// EmailTo, EmailCc or EmailBcc.
        /// </summary>
        private List<string> GetEmailRecipients(List<string> emailDefaults, string listId, string listView, string listColumn)
        {
            List<string> list = emailDefaults;
            if (!string.IsNullOrEmpty(listId) && LicenseUtility.CoverageEnterpriseEdition(ProductInfo))
            {
                list = new List<string>();
                list.AddRange(emailDefaults);
                ListEmailSettings.AddListUsersEmailAddresses(listId, listView, listColumn, list);
            }
            return list;
        }

        /// <summary>
        /// The row is made visible only while Keys is assigned, then its previous visibility is
        /// restored. This suggests the picker needs a visible parent to accept keys, which matters
        /// for a hidden Cc or Bcc box that still has to be filled.
        /// </summary>
        private void SetPickerKeys(EmailPicker picker, List<string> values, Control ctrlParent)
        {
            bool parentVisible = ctrlParent.Visible;
            if (!parentVisible) ctrlParent.Visible = true;

            picker.Keys = values;

            if (!parentVisible) ctrlParent.Visible = parentVisible;
        }

        internal bool[] EnsureAccountSelection(bool force)
        {
            if (_accountSelection == null || force)
            {
                // There is one slot per EmailSelectionType value. The array size of 4 assumes
                // every parsed value casts to 0..3; the default set "User,DL,SPGroup,EmailAddress"
                // names four types.
                _accountSelection = new bool[4];
                if (!string.IsNullOrEmpty(PickerSelectionSet))
                {
                    string[] arr = PickerSelectionSet.Split(',');
                    for (int i = arr.GetLowerBound(0); i <= arr.GetUpperBound(0); i++)
                    {
                        try
                        {
                            // Names are matched case-insensitively. Unknown names are skipped
                            // silently by the empty catch, so "User,Foo" sets only the User flag.
                            _accountSelection[(int)(EmailSelectionType)Enum.Parse(typeof(EmailSelectionType), arr[i], true)] = true;
                        }
                        catch { }
                    }
                }
            }
            return _accountSelection;
        }

        internal void UpdateEmailPickerAccountTypes()
        {
            if (DisplayMode == EmailDisplayMode.NewEmail)
            {
                EnsureChildControls();

                string selectionSet = PickerSelectionSet;
                _pickerTo.SelectionSet = selectionSet;
                _pickerCc.SelectionSet = selectionSet;
                _pickerBcc.SelectionSet = selectionSet;
            }
        }

        private void BuildPreviewPart(Control ctrlParent)
        {
            SharePoint.Common.Common.HtmlTableEx table = new SharePoint.Common.Common.HtmlTableEx(1, 1);
            table.EnableViewState = false;

            table.Style[HtmlTextWriterStyle.Width] = "100%";
            ctrlParent.Controls.Add(table);
            HtmlTableCell tc = table.Rows[0].Cells[0];
            tc.Style[HtmlTextWriterStyle.TextAlign] = "center";
            Image imgNewEmail = BuildNewEmailImage();
            tc.Controls.Add(imgNewEmail);

        }

        private Image BuildNewEmailImage()
        {
            Image img = null;
            if (DoesUserHavePermissions)
            {
                ImageButton imgb = new ImageButton();
                imgb.ImageUrl = IMAGE_Url;
                imgb.Command += new CommandEventHandler(NewEmail_Command);
                imgb.ID = "BtnNewEmail";
                imgb.ToolTip = EmailImageCaption;
                img = imgb;
            }
            else
            {
                img = new Image();
                img.ImageUrl = IMAGE_DISABLED_Url;
                img.ToolTip = EmailImageCaption;
            }
            return img;
        }

        private void BuildSendEmailPart(Control ctrlParent)
        {
            HtmlGenericControl mainDiv = new HtmlGenericControl("div");

            string classMainDiv = "ab-EmailContent";
            // 2013 is checked before 2010, so only one version class is added.
            if (CysaRix.SharePoint.Common.Utility.IsSharePoint2013)
                classMainDiv += " ab-EmailContent2013";
            else if (CysaRix.SharePoint.Common.Utility.IsSharePoint2010)
                classMainDiv += " ab-EmailContent2010";
            mainDiv.Attributes["class"] = classMainDiv;
            ctrlParent.Controls.Add(mainDiv);

            SharePoint.Common.Common.HtmlTableEx table = new SharePoint.Common.Common.HtmlTableEx(5, 2);
            // The compose table keeps view state, unlike the preview and sent tables, so posted
            // field states survive postbacks.
            table.EnableViewState = true;
            // Error Row
            {
                _rowError = new HtmlTableRow();
                HtmlTableCell cell = new HtmlTableCell();
                cell.ColSpan = 2;
                // The error row is inserted before the five input rows, so it sits at index 0 and
                // every later reference is shifted by one. Rows[1] is To, Rows[2] is Cc, Rows[3]
                // is Bcc, Rows[4] is Subject and Rows[5] is attachments.
                table.Rows.Insert(0, _rowError);
                _rowError.Cells.Add(cell);
                cell.Attributes["class"] = "ab-emailerror";
            }
            mainDiv.Controls.Add(table);

            table.CellSpacing = 5;
            table.Style[HtmlTextWriterStyle.BorderCollapse] = "separate";

            // Input Rows
            for (int i = 1; i < table.Rows.Count; i++)
            {
                // Text cell
                HtmlTableCell cellText = table.Rows[i].Cells[0];
                string text = STRINGS_Email[i - 1];
                cellText.InnerHtml = string.IsNullOrEmpty(text) ? "&nbsp;" : string.Format("{0}:", text);

                // Control Cell
                HtmlTableCell ctrlCell = table.Rows[i].Cells[1];

                cellText.Attributes["class"] = "ab-emailtextcell";
                ctrlCell.Attributes["class"] = "ab-emailinputcell";
            }

            // Body Controls row+cell
            HtmlTableRow rowMessage = new HtmlTableRow();
            HtmlTableCell cellMessage = new HtmlTableCell();
            cellMessage.ColSpan = 2;
            // The body row is appended after the five input rows, so it never takes part in the
            // label loop above and spans both columns.
            table.Rows.Add(rowMessage);
            rowMessage.Cells.Add(cellMessage);

            _pickerTo = new EmailPicker();
            table.Rows[1].Cells[1].Controls.Add(_pickerTo);

            _pickerCc = new EmailPicker();
            _rowEmailCc = table.Rows[2];
            _rowEmailCc.Cells[1].Controls.Add(_pickerCc);

            _pickerBcc = new EmailPicker();
            _rowEmailBcc = table.Rows[3];
            _rowEmailBcc.Cells[1].Controls.Add(_pickerBcc);

            _textSubject = new System.Web.UI.WebControls.TextBox();
            _textSubject.CssClass = "ab-emailinput";
            table.Rows[4].Cells[1].Controls.Add(_textSubject);

            // Rows[5] exists only because the table was built with five rows and then had one row
            // inserted at index 0. Changing the row count in the constructor or removing the error
            // row breaks this index.
            _rowEmailAttachments = table.Rows[5];
            _ctrlAttachments = new EmailAttachmentsControl();
            _ctrlAttachments.ID = "Attachments";
            _ctrlAttachments.Attachments = StaticAttachments;
            _rowEmailAttachments.Cells[1].Controls.Add(_ctrlAttachments);

            _textMessage = new EmailRichTextEditor(this);
            cellMessage.Controls.Add(_textMessage);

            if (ShowSendButtons)
            {
                BuildSendEmailButtonsPart(mainDiv);
            }
        }

        private void BuildEmailSentPart(Control ctrlParent)
        {
            SharePoint.Common.Common.HtmlTableEx table = new SharePoint.Common.Common.HtmlTableEx(2, 1);
            table.EnableViewState = false;

            table.Style[HtmlTextWriterStyle.Width] = "100%";
            ctrlParent.Controls.Add(table);

            Image imgNewEmail = BuildNewEmailImage();
            table.Rows[0].Cells[0].Controls.Add(imgNewEmail);
            table.Rows[1].Cells[0].InnerHtml = this.MessageOnEmailSent;
            table.Rows[0].Cells[0].Style[HtmlTextWriterStyle.TextAlign] = "center";
            table.Rows[1].Cells[0].Style[HtmlTextWriterStyle.TextAlign] = "center";
        }

        private void BuildSendEmailButtonsPart(Control ctrlParent)
        {
            // create bottom bar            
            SharePoint.Common.Common.HtmlTableEx tableBottomBar = new SharePoint.Common.Common.HtmlTableEx(1, 4);
            HtmlTableRow rowLower = tableBottomBar.Rows[0];
            // Send button (main)
            tableBottomBar.Style[HtmlTextWriterStyle.Width] = "100%";

            // Code formating from WebPartPages.WebPartVerb source code
            ((HtmlControl)tableBottomBar).Attributes["class"] = "ms-formtoolbar";            
            tableBottomBar.CellPadding = 2;

            HtmlTableCell leftBarCell = rowLower.Cells[0];
            leftBarCell.Style[HtmlTextWriterStyle.Width] = "99%";
            
            leftBarCell.Attributes["class"] = "ms-toolbar";            
            leftBarCell.InnerHtml = "&nbsp;";

            HtmlTableCell tdSendButton = rowLower.Cells[1];

            tdSendButton.Attributes["class"] = "ms-toolbar";

            this._btnSendEmail = new Button();
            _btnSendEmail.ID = "btnSendEmail";
            _btnSendEmail.CssClass = "ms-ButtonHeightWidth";
            _btnSendEmail.Command += new CommandEventHandler(SendEmail_Command);
            _btnSendEmail.Text = "Send";
            tdSendButton.Controls.Add(_btnSendEmail);

            // Separator
            HtmlTableCell tdSeparator = rowLower.Cells[2];

            tdSeparator.Attributes["class"] = "ms-separator";            
            tdSeparator.InnerHtml = "&nbsp;";

            // Cancel button
            HtmlTableCell tdCancelButton = rowLower.Cells[3];

            tdCancelButton.Attributes["class"] = "ms-toolbar";

            Button btnCancel = new Button();
            btnCancel.ID = "BtnCancel";
            btnCancel.CssClass = "ms-ButtonHeightWidth";
            btnCancel.Command += new CommandEventHandler(Cancel_Command);
            btnCancel.Text = "Cancel";
            tdCancelButton.Controls.Add(btnCancel);

            ctrlParent.Controls.Add(tableBottomBar);
        }

        private bool SendEmailInternal()
        {
            bool success = false;
            SPWeb web = SPContext.Current.Web;
            EnsureChildControls();

            List<string> to = _pickerTo.EmailAddresses;
            // Cc and Bcc are gated only by ShowCcBox and ShowBccBox, not by the Make...Hidden
            // flags. This is why a hidden box that still has ShowCcBox set still sends its
            // addresses.
            List<string> cc = ShowCcBox ? _pickerCc.EmailAddresses : null;
            List<string> bcc = ShowBccBox ? _pickerBcc.EmailAddresses : null;
            string subject = _textSubject.Text;
            string body = FixEmailBody(_textMessage.HTML);
            string replyto = EmailReplyTo;
            string from = EmailFrom;

            // check for outgoing server settings
            if (WebSettings.Smtp == WebEmailSettings.ESmtpSettings.Default && !SPUtility.IsEmailServerSet(web))
            {
                // there is an error - can't get settings from server
                IsValid = false;
                _fullErrorMessage = Resources.RunTime.CysaRix_Email.Error_ServerOutgoingSettingsError;
            }
            else
            {
                TryCatch.Run(() =>
                {
                    // Sent mail is stored only when the store is enabled and Enterprise coverage
                    // applies; otherwise null means it is not stored.
                    SharePoint.Common.IEmailStore storeEmail = (EnabledEmailStore && LicenseUtility.CoverageEnterpriseEdition(ProductInfo) ? this : null);

                    // Specified SMTP settings always send with attachments and credentials,
                    // whether or not UseEmailWithAttachments is set.
                    if (WebSettings.Smtp == WebEmailSettings.ESmtpSettings.Specified)
                    {
                        NetworkCredential credentials = WebSettings.GetCredentials();
                        success = EmailUtility.SendEmail(
                          to, cc, bcc, subject, body, from, replyto,
                          web, StaticAttachments, DynamicAttachments, LocalFileAttachments,
                          storeEmail, credentials,
                          WebSettings.SmtpEnableSsl, WebSettings.SmtpServer, WebSettings.SmtpPort, WebSettings.SmtpTimeout);
                    }
                    else if (UseEmailWithAttachments)
                    {
                        success = EmailUtility.SendEmail(
                            to, cc, bcc, subject, body, from, replyto,
                            web, StaticAttachments, DynamicAttachments, LocalFileAttachments,
                            storeEmail);
                    }
                    else
                    {
                        success = EmailUtility.SendEmail(
                            to, cc, bcc, subject, body, from, replyto,
                            web, storeEmail);                        
                    }
                }, ex => ErrorMessage = ex.Message);
            }

            if (!success)
            {
                IsValid = false;
            }

            return success;


        }
        /// <summary>
        /// Links are made absolute before the CSS is added, so the regex works on the body fragment
        /// only.
        /// </summary>
        private string FixEmailBody(string body)
        {
            body = MakeAbsoluteUrl(body);
            return AddUsedCSS(body);
        }

        private string AddUsedCSS(string body)
        {
            StringBuilder result = new StringBuilder();

            result.Append(@"<html>");
            result.Append(@"<head>");
            result.Append(@"<style>");
            result.Append(BuildEmailCSSStyle(body));
            result.Append(@"</style>");
            result.Append(@"</head>");
            result.Append(@"<body class=""ms-WPBody"">");
            result.Append(body);
            result.Append(@"</body>");
            result.Append(@"</html>");

            return result.ToString();
        }

        private string BuildEmailCSSStyle(string body)
        {
            StringBuilder cssResult = new StringBuilder();

            // May be body input is null or empty
            string classSelector = BuildClassesRegexSelectorPart(body);

            // Classes nothing were found
            if (string.IsNullOrEmpty(classSelector)) return cssResult.ToString();

            // Each match is a CSS rule whose selector text, taken from the start of its line,
            // contains one of the collected classes, along with its braces. Only rules that apply
            // to the body are copied into the mail.
            Regex re = new Regex(@"([^\n\{\}]*?(" + classSelector + @").*?)\{\s?.+?\s?\}", RegexOptions.Singleline);

            string coreCSSFileString = GetCoreCSSFileString();

            MatchCollection classMatches = re.Matches(coreCSSFileString);

            if (classMatches.Count > 0)
            {
                foreach (Match match in classMatches)
                {
                    cssResult.Append(match.Value);
                }
            }
            return cssResult.ToString();
        }

        private string GetCoreCSSFileString()
        {
            string result = "";

            // The CSS source is always corev4.css, whatever the SharePoint version detected in
            // BuildSendEmailPart.
            string cssFilePath = @"styles/corev4.css";

            // URL with core.css (in browser)
            string cssPageUrl = SPUtility.MakeBrowserCacheSafeLayoutsUrl(cssFilePath, true);

            // The cache-busting query is removed so that MapPath receives a plain path.
            int pos = cssPageUrl.IndexOf('?');
            if (0 < pos)
                cssPageUrl = cssPageUrl.Substring(0, pos);

            // Physical path on server
            string cssFilePath1 = Page.MapPath(cssPageUrl);

            // Read String content of file
            using (System.IO.StreamReader sr = System.IO.File.OpenText(cssFilePath1))
            {
                result = sr.ReadToEnd(); ;
            }

            return result;
        }

        /// <summary>
        /// This builds a regex alternation that always starts with ms-WPBody, matching the body
        /// tag's class. Example: a body with class="a b" and class='a' gives "\.ms-WPBody|\.a|\.b",
        /// because the Hashtable drops duplicates. A null or empty body gives "", and
        /// BuildEmailCSSStyle then adds no styles.
        /// </summary>
        private string BuildClassesRegexSelectorPart(string body)
        {
            Hashtable classes = new Hashtable();
            StringBuilder result = new StringBuilder();

            // May be no classes were found in Body (if null or empty string)
            if (string.IsNullOrEmpty(body)) return result.ToString();

            // Add WPBody as the base class
            result.Append(@"\.ms-WPBody");
            classes["ms-WPBody"] = new object();

            // Only class attributes preceded by a space are found, and the quoted, single-quoted
            // and unquoted forms are all captured.
            Regex re = new Regex(@"<.*?[^>] class\s*=\s*(?<CLASS>""[^""]*""|'[^']*'|[^""'<>\s]+)", RegexOptions.IgnoreCase);
            MatchCollection matches = re.Matches(body);

            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    Group g = match.Groups["CLASS"];
                    if (g != null && 0 < g.Length) // filtering done
                    {
                        string classesString = g.Value;

                        foreach (string s in classesString.Split(' '))
                        {
                            // Quotes and spaces are stripped because the CLASS group keeps its
                            // quotes.
                            string className = s.Trim(@"'"" ".ToCharArray());
                            if (!string.IsNullOrEmpty(className) && classes[className] == null)
                            {
                                classes[className] = new object();
                                result.AppendFormat(@"|\.{0}", Regex.Escape(className));
                            }
                        }
                    }
                }
            }
            return result.ToString();
        }

        // Make all images absolute so @email could pickup them

        private string MakeAbsoluteUrl(string body)
        {
            string resultBody = body;

            if (!string.IsNullOrEmpty(body))
            {
                Regex re = new Regex(@"(?<=<(img|a|link) .*?(src|href)\s*=\s*[""'])[^""']+(?=[""'].*?>)", RegexOptions.IgnoreCase);
                MatchCollection matches = re.Matches(body);
                if (matches.Count > 0)
                {
                    SPSite site = SPContext.Current.Site;
                    StringBuilder result = new StringBuilder();
                    int lastIndex = 0;

                    foreach (Match match in matches)
                    {
                        // The text between matches is copied as it is, and lastIndex moves past
                        // each match. The final Append adds the tail after the last match.
                        result.Append(body.Substring(lastIndex, match.Index - lastIndex));

                        string src = match.Value;
                        if (!string.IsNullOrEmpty(src))
                        {
                            if (src.StartsWith("/"))
                            {
                                src = site.MakeFullUrl(src);
                            }
                            result.Append(src);
                        }
                        lastIndex = match.Index + match.Length;
                    }
                    result.Append(body.Substring(lastIndex, body.Length - lastIndex));

                    resultBody = result.ToString();
                }
            }
            return resultBody;
        }

        #endregion

        internal bool DoesUserHavePermissions
        {
            get
            {
                // A disabled web part counts as having no permission. The permission cache is not
                // consulted in that case.
                if (!Enabled) return false;
                EnsureEmailPermissions(false);
                // EnsureEmailPermissions always assigns a value before any return, so .Value
                // cannot throw here.
                return _doesUserHavePermissions.Value;
            }
        }

        private void EnsureEmailPermissions(bool force)
        {
            if (force || !_doesUserHavePermissions.HasValue)
            {
                // The default is to deny. Each exit that grants access sets true explicitly, so a
                // user who matches no rule keeps false.
                _doesUserHavePermissions = false;
                SPWeb web = SPContext.Current.Web;
                // Users without BrowseUserInfo are denied even when the permission string is empty
                // and even when they are site admins.
                if (web.DoesUserHavePermissions(SPBasePermissions.BrowseUserInfo))
                {
                    // There is not email permissions defined, so we give the email capabilities
                    if (string.IsNullOrEmpty(EmailPermissionString))
                    {
                        _doesUserHavePermissions = true;
                        return;
                    }
                    SPUser user = web.CurrentUser;
                    // no need to validate site admin.
                    if (user.IsSiteAdmin)
                    {
                        _doesUserHavePermissions = true;
                        return;
                    }
                    // String is not empty, configured as login1;login2;sp1;sp2; -split-
                    List<string> lstemail = ConvertToList(EmailPermissionString);
                    if (lstemail != null && 0 < lstemail.Count)
                    {
                        for (int i = 0; i < lstemail.Count; i++)
                        {
                            if (CysaRix.SharePoint.Common.Utility.User.IsUserIncluded(user, lstemail[i], web))
                            {
                                _doesUserHavePermissions = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        internal WebEmailSettings WebSettings
        {
            get
            {
                EnsureWebEmailSettings(SPContext.Current.Web, false);
                return _settings;
            }
        }

        private WebEmailSettings EnsureWebEmailSettings(SPWeb web, bool force)
        {
            // Settings are read once per instance unless forced. Later changes within the same
            // request are not seen.
            if (_settings == null || force)
            {
                _settings = SharePoint.Common.AD.WebCustomSettings<WebEmailSettings>.GetCurrent(web);
            }
            return _settings;
        }
    }
}

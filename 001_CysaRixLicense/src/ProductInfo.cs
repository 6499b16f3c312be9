/*
 * Builds a per-product view of licensing status for SharePoint pages. The static GetProductInfo
 * factories copy fields from a Product and take license type, state, coverage, licensed major
 * version and expiry from LicenseProvider. They then choose status and button texts, record
 * whether the license manager solution is installed and deployed, and resolve every notice
 * template once through InitStrings. The instance methods turn that fixed state into edition
 * names, status HTML, expiration messages and a link to the activation page, whose target and
 * click confirmation depend on the two installation flags. Day counts in the status HTML are
 * computed on each call, but those inside the notice texts are fixed at construction.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.License
{
    /// <summary>
    /// Product info holds all information about licensed product that is used for
    /// reports and management.
    /// </summary>
    public class ProductInfo : IProductData
    {
        #region Constants

        /// <summary>
        /// Placeholder tokens that ReplaceKeys swaps for product values inside the DEFAULT_
        /// templates.
        /// </summary>
        const string KEY_PRODUCTNAME = "$PRODUCTNAME$";
        const string KEY_PRODUCTVERSION = "$PRODUCTVERSION$";
        const string KEY_PRODUCTFULLNAME = "$PRODUCTFULLNAME$";
        const string KEY_DAYLEFT = "$DAYLEFT$";

        /// <summary>
        /// Set by GetProductInfo from the farm's license manager solution; they choose the
        /// activation URL in GetActivationPageUrl and the confirm prompt in GetOnClickEvent.
        /// Deployed can be true only when installed is true.
        /// </summary>
        bool _IsLicenseManagerInstalled = false;
        bool _IsLicenseManagerDeployed = false;

        /// <summary>
        /// Resolved notice texts, filled once by InitStrings from the matching DEFAULT_ template
        /// with placeholders already substituted, and read by BuildLicenseExpirationMessages and
        /// GetOnClickEvent.
        /// </summary>
        string _licenseCenterNotInstalled;
        string _licenseCenterNotDeployed;

        string _licenseNotFoundString;
        string _licenseNotFoundInitString;

        string _licenseTrialString;
        string _licenseTrialShortString;

        string _licenseDevelopmentString;
        string _licenseDevelopmentShortString;

        string _licenseExpiredString;
        string _licenseInvalidString;

        /// <summary>
        /// Templates for the notices; $PRODUCTFULLNAME$ and $DAYLEFT$ are replaced by ReplaceKeys,
        /// and the two license-manager texts end up inside a JavaScript confirm call built by
        /// GetOnClickEvent.
        /// </summary>
        string DEFAULT_LicenseCenterNotInstalled = "CysaRix License Manager is not installed. Download it from www.cysarix.example?";
        string DEFAULT_LicenseCenterNotDeployed = "CysaRix License Manager is not deployed. Deploy it from SharePoint Central Administration?";
     
        string DEFAULT_LicenseNotFoundString = "License for $PRODUCTFULLNAME$ is not provided. Please, click here to enter free trial or purchased license.";
        string DEFAULT_LicenseNotFoundInitString = "License for $PRODUCTFULLNAME$ is not provided. You have $DAYLEFT$ day(s) to enter 30 days free trial or purchased license.";

        string DEFAULT_LicenseTrialString = "You are using a trial license for $PRODUCTFULLNAME$ ($DAYLEFT$ day(s) left). Please, click here to manage license.";
        string DEFAULT_LicenseTrialShortString = "[Trial license, $DAYLEFT$ day(s) left]";

        string DEFAULT_LicenseDevelopmentString = "You are using a development license for $PRODUCTFULLNAME$ ($DAYLEFT$ day(s) left). Please, click here to manage license.";
        string DEFAULT_LicenseDevelopmentShortString = "[Development license, $DAYLEFT$ day(s) left]";

        string DEFAULT_LicenseInvalidString = "License for $PRODUCTFULLNAME$ is invalid and it should be upgraded. Please, click here to manage license.";
        string DEFAULT_LicenseExpiredString = "Your license for $PRODUCTFULLNAME$ is EXPIRED. Please, click here to manage license.";

        #endregion

        #region Constructors

        /// <summary>
        /// Both version backing fields start at 1, so an instance reports version 1 until a factory
        /// sets another value.
        /// </summary>
        private int _majorVersion = 1;
        private int _licenseMajorVersion = 1;

        /// <summary>
        /// Private so instances come only from the GetProductInfo factories, which set every
        /// property and then call InitStrings.
        /// </summary>
        private ProductInfo()
        {

        }
        #endregion


        #region Public properties

        /// <summary>
        /// Gets the product's corresponded feature in the farm.
        /// </summary>
        /// <value>The product feature.</value>
        public SPFeatureDefinition Feature { get; private set; }

        /// <summary>
        /// Gets the unique identifier of the product.
        /// </summary>
        /// <value>The name of the unique identifier.</value>
        public string ID { get; private set; }

        /// <summary>
        /// Gets or sets the display name of the product.
        /// </summary>
        /// <value>The display name of the product.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public string Name { get { return String.Format("{0} {1}", DisplayName, Version); } }

        /// <summary>
        /// Gets the short name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public string ShortName { get { return DisplayName.Replace("CysaRix ", ""); } }

        /// <summary>
        /// Gets the version of the product.
        /// </summary>
        /// <value>The version of the product.</value>
        public string Version { get; set; }

        /// <summary>
        /// Gets the license type.
        /// </summary>
        /// <value>The license type.</value>
        public LicenseType LicenseType { get; private set; }

        /// <summary>
        /// Gets state of the licence.
        /// </summary>
        /// <value>The state of the licence.</value>
        public LicenseState LicenseState { get; private set; }

        /// <summary>
        /// Gets the license coverage.
        /// </summary>
        /// <value>The license coverage.</value>
        public LicenseCoverage LicenseCoverage { get; private set; }


        /// <summary>
        /// Gets the status text of the product's license.
        /// </summary>
        /// <value>The status text.</value>
        public string StatusText { get; set; }

        /// <summary>
        /// Dates when the license expires.
        /// </summary>
        /// <value>The expired date.</value>
        public DateTime ExpiredDate { get; private set; }

        /// <summary>
        /// String version of expiration date in localized format.
        /// </summary>
        /// <value>The expired date string.</value>
        public string ExpiredDateString { get { return SPUtility.FormatDate(SPContext.Current.Web, ExpiredDate, SPDateFormat.DateTime); } }

        /// <summary>
        /// Dates when version of the product has been installed.
        /// </summary>
        /// <value>The installed date.</value>
        public DateTime InstalledDate { get; private set; }

        /// <summary>
        /// Gets or sets the text of the button for navigation to the license page.
        /// </summary>
        /// <value>The text of the button.</value>
        public string ButtonText { get; set; }

        /// <summary>
        /// Gets the days had past from last solution operation.
        /// </summary>
        /// <value>The days from solution changed.</value>
        public int DaysFromLastSolutionOperation { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this product is commercial. That leads that it uses new 
        /// license management.
        /// </summary>
        /// <value><c>true</c> if commercial; otherwise, <c>false</c>.</value>
        public Boolean Commercial { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this product is the part of LicenseManager solution.
        /// </summary>
        /// <value><c>true</c> if this product is part of LicenseManager solution; otherwise, <c>false</c>.</value>
        public bool LicenseManager { get; private set; }

        /// <summary>
        /// Relative url path to product icon.
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// The getter raises any stored value below 1 to 1 and keeps it, so a major version of 0 or
        /// -2 is stored and read as 1; LicenseMajorVersion below works the same way.
        /// </summary>
        public int MajorVersion {
            get { if(_majorVersion < 1){ _majorVersion = 1; } return _majorVersion; } 
            private set { _majorVersion = value; }
        }

        public int LicenseMajorVersion { 
            get { if(_licenseMajorVersion < 1){ _licenseMajorVersion = 1; } return _licenseMajorVersion; } 
            private set { _licenseMajorVersion = value; }
        }

        #endregion


        #region Explicit interfaces implementation

        /// <summary>
        /// ID holds SolutionId.ToString(), so parsing it back yields the solution's Guid, the same
        /// value Product reports as its ProductId.
        /// </summary>
        Guid IProductData.ProductId
        {
            get { return new Guid(ID); }
        }

        int IProductData.MajorVersion
        {
            get { return MajorVersion; }
        }

        #endregion


        #region declaration

        /// <summary>
        /// Maps a Product and its license data to a display-ready instance. An explicit
        /// majorVersion overrides the one Product parses from its version string, where '3.2' gives
        /// 3. DisplayName, Version, the license fields and the installation flags must all be set
        /// before InitStrings runs, because ReplaceKeys and the notice texts read them.
        /// </summary>
        public static ProductInfo GetProductInfo(Product pr, int? majorVersion)
        {
            ProductInfo productInfo = new ProductInfo();

            productInfo.ID = pr.SolutionId.ToString();
            if (majorVersion.HasValue)
            {
                productInfo.MajorVersion = majorVersion.Value;
            }
            else {
                productInfo.MajorVersion = pr.MajorVersion;
            }
            productInfo.Commercial = pr.Commercial;
            productInfo.LicenseManager = pr.LicenseManager;
            productInfo.IconPath = pr.IconPath;
            productInfo.DisplayName = pr.ProductName;
            // The 'v' prefix flows into Name and into $PRODUCTFULLNAME$: a product name 'Foo' and
            // version '2.1' give 'Foo v2.1'.
            productInfo.Version = "v" + pr.ProductVersion;

            // Type, state, coverage, licensed major version and expiry all come from
            // LicenseProvider; the state then decides which messages and colors the other methods
            // pick.
            LicenseData licenseData = LicenseProvider.GetLicenseData(pr);
            productInfo.LicenseType = licenseData.LicenseType;
            productInfo.LicenseState = licenseData.State;
            productInfo.LicenseCoverage = licenseData.Coverage;
            productInfo.LicenseMajorVersion = licenseData.LicenseMajorVersion;
            productInfo.ExpiredDate = licenseData.ExpirationDate;
            productInfo.InstalledDate = pr.Solution.LastOperationEndTime.Date;

            productInfo.ButtonText = "Enter License";
            // Whole calendar days since the solution's last operation ended, with time of day
            // dropped from both sides: an operation that ended on the 10th, read on the 14th,
            // gives 4.
            productInfo.DaysFromLastSolutionOperation = (DateTime.Now.Date - pr.Solution.LastOperationEndTime.Date).Days;
            SPWeb web = SPContext.Current.Web;

            // Only commercial products get per-type texts; expired trial and development licenses
            // ask for a new license, while active ones and full licenses offer conversion.
            if (productInfo.Commercial)
            {
                switch (productInfo.LicenseType)
                {
                    case LicenseType.None:
                        productInfo.StatusText = "No license";
                        productInfo.ButtonText = "Enter License";
                        break;

                    case LicenseType.Trial:
                        productInfo.StatusText = "Trial license";
                        {
                            if (productInfo.LicenseState == LicenseState.Expired)
                            {
                                productInfo.ButtonText = "Enter License";
                            }
                            else
                            {
                                productInfo.ButtonText = "Convert License";
                            }
                            break;
                        }
                    case LicenseType.Development:
                        productInfo.StatusText = "Development license";
                        {
                            if (productInfo.LicenseState == LicenseState.Expired)
                            {
                                productInfo.ButtonText = "Enter License";
                            }
                            else
                            {
                                productInfo.ButtonText = "Convert License";
                            }
                            break;
                        }

                    case LicenseType.Full:
                        productInfo.StatusText = "Full license";
                        {
                            productInfo.ButtonText = "Convert License";
                            break;
                        }
                }
            }
            else
            {
                // Non-commercial products get the same texts whatever their license data says,
                // with 'HIDE' as the button text.
                productInfo.StatusText = "Free License";
                productInfo.ButtonText = "HIDE";
            }

            // Looks up the license manager solution in the local farm; a missing solution counts
            // as neither installed nor deployed.
            SPSolution systemSolution = SPFarm.Local.Solutions[LicenseConstants.LicenseManagerGuid];

            if (systemSolution != null)
            {
                productInfo._IsLicenseManagerInstalled = true;
                productInfo._IsLicenseManagerDeployed = systemSolution.Deployed;
            }
            else
            {
                productInfo._IsLicenseManagerInstalled = false;
                productInfo._IsLicenseManagerDeployed = false;
            }
            // Must stay last, since the notice texts capture the product names and the days left
            // as of this call.
            productInfo.InitStrings();
            return productInfo;
        }

        /// <summary>
        /// Loads the product list, finds the product by solution id, throws ProductLicenceException
        /// when it is not listed, and otherwise delegates to the Product overload.
        /// </summary>
        public static ProductInfo GetProductInfo(Guid guidProductId, int? majorVersion)
        {
            LicenseProvider product = new LicenseProvider();
            product.Load();

            Product internalProduct = product.GetProduct(guidProductId);

            if (internalProduct == null)
            {
                throw new ProductLicenceException();
            }

            ProductInfo productInfo = ProductInfo.GetProductInfo(internalProduct, majorVersion);

            return productInfo;
        }

        /// <summary>
        /// The form the column parts call with texts for the notices, written for the licence files of
        /// an earlier licensing scheme (their placeholders name licence files and folders). The notices
        /// of the product's current licence are its own (see InitStrings), so the texts are not used.
        /// </summary>
        public static ProductInfo GetProductInfo(Guid guidProductId, string licenseCenterNotInstalled, string licenseCenterNotDeployed,
            string licenseNotFound, string licenseNotFoundInit, string licenseTrial, string licenseExpired, string licenseTrialShort)
        {
            // Passing null makes the major version come from the Product's own version string.
            return GetProductInfo(guidProductId, null);
        }

        /// <summary>
        /// Chooses the link target from the installation flags. With the manager installed, the URL
        /// of the first site collection of the Central Administration web application is the base,
        /// followed by the license form page when deployed or the solutions page otherwise, then
        /// the ProductID and Source query values. Without the manager, a fixed download page is
        /// returned and the source is ignored.
        /// </summary>
        public string GetActivationPageUrl(string source)
        {
            string url = String.Empty;
            if (_IsLicenseManagerInstalled)
            {
                SPWebApplication spWebApplication = this.GetCentralAdministrationWebApplication();
                url = spWebApplication.Sites[0].Url;
                if (_IsLicenseManagerDeployed)
                {
                    url += "/_admin/CysaRix.LicenseManager/LicenseForm.aspx?";
                }
                else
                {
                    url += "/_admin/Solutions.aspx?";
                }
                url += "ProductID=" + ID + "&";
                url += "Source=" + source;
            }
            else
            {
                url = "http://www.CysaRix.example/SharePointProducts/LicenseManager.aspx?#LicenseManager/Download.aspx";
            }
            return url;
        }

        /// <summary>
        /// Gets the prefix to product edition. Like Standard, Professional e.t.c.
        /// </summary>
        /// <returns></returns>
        public string GetProductEditionString()
        {
            // Non-commercial products always report 'Standard'.
            string result = "Standard";
            if (Commercial)
            {
                // No license and trial licenses report 'Evaluation ' with a trailing space,
                // whatever their coverage.
                if (this.LicenseType == LicenseType.None || this.LicenseType == LicenseType.Trial)
                {
                    result = "Evaluation ";
                }
                else
                {
                    // Only exact enum values match, so a coverage of 5, which is no named value,
                    // falls through and keeps 'Standard', as does None; Trial coverage equals
                    // Enterprise and reads as 'Enterprise'.
                    switch (this.LicenseCoverage)
                    {
                        case LicenseCoverage.Educational:
                            result = "Educational";
                            break;
                        case LicenseCoverage.Standard:
                            result = "Standard";
                            break;
                        case LicenseCoverage.Professional:
                            result = "Professional";
                            break;
                        case LicenseCoverage.Enterprise:
                            result = "Enterprise";
                            break;
                        case LicenseCoverage.None:
                            break;
                    }
                }
            }
            return result;
        }

        public string GetProductLicenceVersionString()
        {
            // No license and trial licenses show nothing; every other type adds a line break and
            // the licensed major version in bold, where 2 gives 'Product version: 2.x'.
            string result = (this.LicenseType == LicenseType.None || this.LicenseType == LicenseType.Trial) ? "" : String.Format("<br/>Product version: <b>{0}.x</b>", LicenseMajorVersion);
            return result;
        }

        /// <summary>
        /// Wraps the short expiration message in a link to the activation page that opens in a new
        /// window. The full message becomes the link title, and a confirm prompt is attached to the
        /// click when the manager is missing or not deployed.
        /// </summary>
        public string GetLicenseStatusAsHyperLink(string source)
        {
            string linkStatus = String.Empty;
            // Placeholders are {0} link text, {1} style, {2} title and {3} onclick attribute; the
            // URL is concatenated in directly because it is known before formatting.
            string hyperLinkPattern = "<a {1} dir='ltr' title='{2}' target='_blank' href='" + GetActivationPageUrl(source) + "' {3} >{0}</a>";
            string quickMessageString = String.Empty;
            string fullMessageString = String.Empty;
            string strStyle = "";

            // Trial and development licenses in the warning state get a smaller font.
            if (this.LicenseType == LicenseType.Trial || this.LicenseType == LicenseType.Development)
            {
                if (LicenseState == LicenseState.Warning)
                {
                    strStyle = "style='font-size: 9px'";
                }
            }

            // When the license needs no notice the short message is empty, so the link is still
            // built but has empty text.
            if (this.BuildLicenseExpirationMessages(out quickMessageString, out fullMessageString))
            {
                linkStatus = String.Format(hyperLinkPattern, quickMessageString, strStyle, fullMessageString, GetOnClickEvent());
            }
            return linkStatus;
        }

        /// <summary>
        /// Builds the license expiration messages. Returns true if message can be built.
        /// </summary>
        /// <param name="msgShort">The MSG short.</param>
        /// <param name="msgFull">The MSG full.</param>
        /// <returns>True if both messages has been built.</returns>
        public bool BuildLicenseExpirationMessages(out string msgShort, out string msgFull)
        {
            // Both messages start empty, so states without a notice, such as an active trial or a
            // valid full license, return empty strings.
            msgShort = "";
            msgFull = "";

            switch (LicenseType)
            {
                // No license: once expired, the plain not-found text is used; before that, the
                // text that counts the days left.
                case LicenseType.None:
                    {
                        if (LicenseState == LicenseState.Expired)
                        {
                            msgShort = _licenseNotFoundString;
                        }
                        else
                        {
                            msgShort = _licenseNotFoundInitString;
                        }
                        break;
                    }
                case LicenseType.Trial:
                    {
                        // Only the warning and expired states produce a notice, and only warning
                        // has a separate long text.
                        if (LicenseState == LicenseState.Warning)
                        {
                            msgShort = _licenseTrialShortString;
                            msgFull = _licenseTrialString;
                        }
                        else if (LicenseState == LicenseState.Expired)
                        {
                            msgShort = _licenseExpiredString;
                        }
                        break;
                    }
                case LicenseType.Development:
                    {
                        if (LicenseState == LicenseState.Warning)
                        {
                            msgShort = _licenseDevelopmentShortString;
                            msgFull = _licenseDevelopmentString;
                        }
                        else if (LicenseState == LicenseState.Expired)
                        {
                            msgShort = String.Format(_licenseExpiredString, Version);
                        }
                        break;
                    }
                case LicenseType.Full:
                    {
                        if (LicenseState == LicenseState.Invalid)
                        {
                            msgShort = _licenseInvalidString;
                        }
                        break;
                    }
            }

            // Without a separate long text the title repeats the short one.
            if (String.IsNullOrEmpty(msgFull))
            {
                msgFull = msgShort;
            }
            // Every path reaches this return, so callers always get true.
            return true;
        }

        /// <summary>
        /// Builds the status shown in reports as StatusText, optionally followed by a detail in
        /// parentheses, and wraps it in a colored span when a color was chosen. An active trial
        /// with 5 days left, in short form, gives 'Trial license (Expiring in 5 day(s))' with no
        /// color, because only expired trials set one.
        /// </summary>
        public string GetLicenseStatusHTML(bool longDesc)
        {
            string result = "";

            string colorTemplate = "<span style='color: {0}'>{1}</span>";
            string licenseStatusText = "";
            string color = "";

            if (Commercial)
            {
                // Colors are red for no license, for expired licenses and for full licenses marked
                // invalid, and green for active development licenses, other full licenses and
                // non-commercial products.
                switch (LicenseType)
                {
                    case LicenseType.None:
                        {
                            // The detail for no license appears only in long form and only before
                            // expiry.
                            color = "red";
                            if (LicenseState != LicenseState.Expired)
                            {
                                if (longDesc)
                                {
                                    licenseStatusText = String.Format("You can use product for {0} more day(s)", GetDaysLeft());
                                }
                            }
                            break;
                        }
                    case LicenseType.Trial:
                        {
                            if (LicenseState == LicenseState.Expired)
                            {
                                color = "red";
                                licenseStatusText = "Product expired";
                            }
                            else
                            {
                                if (longDesc)
                                {
                                    // ExpiredDateString formats through SPContext.Current.Web, so
                                    // the long form needs a request context.
                                    licenseStatusText = String.Format("You can use product for {0} more day(s). License will expire on {1}", GetDaysLeft(), ExpiredDateString);
                                }
                                else
                                {
                                    licenseStatusText = String.Format("Expiring in {0} day(s)", GetDaysLeft());
                                }
                            }
                            break;
                        }
                    case LicenseType.Development:
                        {
                            if (LicenseState == LicenseState.Expired)
                            {
                                color = "red";
                                licenseStatusText = "Product expired";
                            }
                            else
                            {
                                color = "green";
                                if (longDesc)
                                {
                                    licenseStatusText = String.Format("You can use product for {0} more day(s). License will expire on {1}", GetDaysLeft(), ExpiredDateString);
                                }
                                else
                                {
                                    licenseStatusText = String.Format("Expiring in {0} day(s)", GetDaysLeft(), ExpiredDateString);
                                }
                            }
                            break;
                        }
                    case LicenseType.Full:
                        {
                            if (LicenseState == LicenseState.Invalid)
                            {
                                color = "red";
                                if (longDesc)
                                {
                                    licenseStatusText = "Upgrade needed";
                                }
                                else
                                {
                                    licenseStatusText = "Upgrade needed";
                                }
                            }
                            else {
                                color = "green";
                            }
                            break;
                        }
                }

            }
            else
            {
                color = "green";
            }

            // With no detail text the result is StatusText alone, such as 'Full license'.
            if (!String.IsNullOrEmpty(licenseStatusText))
            {
                result = String.Format("{0} ({1})", StatusText, licenseStatusText);
            }
            else
            {
                result = StatusText;
            }

            if (!String.IsNullOrEmpty(color))
            {
                result = String.Format(colorTemplate, color, result);
            }
            return result;
        }

        
        #endregion


        #region Private Members

        /// <summary>
        /// Resolves every template once; the results do not change afterwards, even as the date
        /// moves on.
        /// </summary>
        private void InitStrings()
        {
            _licenseCenterNotInstalled = ReplaceKeys(DEFAULT_LicenseCenterNotInstalled);
            _licenseCenterNotDeployed = ReplaceKeys(DEFAULT_LicenseCenterNotDeployed);

            _licenseNotFoundString = ReplaceKeys(DEFAULT_LicenseNotFoundString);
            _licenseNotFoundInitString = ReplaceKeys(DEFAULT_LicenseNotFoundInitString);
            _licenseTrialString = ReplaceKeys(DEFAULT_LicenseTrialString);
            _licenseTrialShortString = ReplaceKeys(DEFAULT_LicenseTrialShortString);
            _licenseExpiredString = ReplaceKeys(DEFAULT_LicenseExpiredString);

            _licenseDevelopmentString = ReplaceKeys(DEFAULT_LicenseDevelopmentString);
            _licenseDevelopmentShortString = ReplaceKeys(DEFAULT_LicenseDevelopmentShortString);

            _licenseInvalidString = ReplaceKeys(DEFAULT_LicenseInvalidString);
            
        }

        /// <summary>
        /// Substitutes product values into a template. $PRODUCTFULLNAME$ becomes the display name,
        /// a space and Version. $DAYLEFT$ becomes the value from GetDaysLeft, or an empty count
        /// when that value is negative, which covers full licenses and licenses already past their
        /// expiry date.
        /// </summary>
        private string ReplaceKeys(string text)
        {
            text = text.Replace(KEY_PRODUCTNAME, DisplayName);
            text = text.Replace(KEY_PRODUCTVERSION, Version);
            string fullName = String.Format("{0} {1}", DisplayName, Version);
            text = text.Replace(KEY_PRODUCTFULLNAME, fullName);

            text = text.Replace(KEY_PRODUCTVERSION, Version);
            int daysLeft = GetDaysLeft();
            text = text.Replace(KEY_DAYLEFT, daysLeft >= 0 ? daysLeft.ToString() : "");

            return text;
        }

       
        /// <summary>
        /// Gets the number of days left until the license expires, or -1 for full licenses.
        /// </summary>
        /// <returns></returns>
        private int GetDaysLeft()
        {
            int daysLeft = -1;
            if (this.LicenseType == LicenseType.None || this.LicenseType == LicenseType.Trial || this.LicenseType == LicenseType.Development)
            {
                DateTime expiratonDate = ExpiredDate;
                // Whole days between calendar dates, ignoring time of day: an expiry tomorrow at
                // any hour gives 1, today gives 0, and yesterday gives -1, the same value full
                // licenses get.
                daysLeft = (expiratonDate.Date - DateTime.Now.Date).Days;
            }
            return daysLeft;
        }

        /// <summary>
        /// Finds the farm's administration web service by name and returns the first of its web
        /// applications, or null when it has none.
        /// </summary>
        internal SPWebApplication GetCentralAdministrationWebApplication()
        {
            const string spWebServiceAdministration = "WSS_Administration";

            SPWebService contentService = SPWebService.ContentService;
            SPWebService spAdmWebService = contentService.Farm.Services.GetValue<SPWebService>(spWebServiceAdministration);
            SPWebApplicationCollection spAdmWebApplicationCollection = spAdmWebService.WebApplications;

            foreach (SPWebApplication spWebApplication in spAdmWebApplicationCollection)
            {
                return spWebApplication;
            }
            return null;
        }

        /// <summary>
        /// Returns an onclick attribute that shows a browser confirmation with the not-installed or
        /// not-deployed text; the link is followed only if the user confirms, since a false result
        /// from the handler cancels navigation. When the manager is installed and deployed, the
        /// attribute is empty.
        /// </summary>
        internal string GetOnClickEvent()
        {
            string onClickEvent = String.Empty;
            if (!_IsLicenseManagerInstalled)
            {
                onClickEvent = "onclick=\"return confirm('{0}');\"";
                onClickEvent = String.Format(onClickEvent, _licenseCenterNotInstalled);
            }
            else if (!_IsLicenseManagerDeployed)
            {
                onClickEvent = "onclick=\"return confirm('{0}');\"";
                onClickEvent = String.Format(onClickEvent, _licenseCenterNotDeployed);
            }
            return onClickEvent;
        }

        #endregion
    }
}

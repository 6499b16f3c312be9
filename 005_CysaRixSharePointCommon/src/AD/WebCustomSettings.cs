using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SharePoint.Common.AD
{
    /// <summary>
    /// This is the base abstract class for web-specific settings, which class is supposed to be
    /// inheritted with the actual implementation (with properties getters/setters).
    /// </summary>
    /// <remarks>
    /// The web specific settings are stored on a root web for better performance 
    /// (so we do not need to travel the web hierarchy to get the web-specific settings).
    /// </remarks>
    public abstract class WebCustomSettings
    {
        private Dictionary<string, string> _values;
        private SPWeb _web;

        /// <summary>
        /// Gets the base part of the key in which the settings for this class will be stored.
        /// </summary>
        /// <value>The base key value.</value>
        protected abstract string KEY { get; }

        /// <summary>
        /// Gets the default values. Implement this, to provide the class properties names and default values
        /// for serialization / deserialization.
        /// </summary>
        /// <value>The default values.</value>
        protected abstract Dictionary<string, string> DefaultValues { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebCustomSettings"/> class.
        /// </summary>
        public WebCustomSettings()
        {
            // Outside a SharePoint request, Web stays null until LoadData assigns one.
            if( null != SPContext.Current )
            {
                _web = SPContext.Current.Web;
            }
        }

        /// <summary>
        /// Gets a value indicating whether settings have default values.
        /// </summary>
        /// <value><c>true</c> if this instance is default; otherwise, <c>false</c>.</value>
        public bool IsDefault
        {
            get
            {
                // An instance counts as default until at least one stored non-empty value has been
                // loaded or a property has been set.
                return ( null == _values || 0 == _values.Count );
            }
        }

        /// <summary>
        /// Loads the settigns data from an SPWeb object.
        /// </summary>
        /// <param name="web">The SPWeb object.</param>
        protected internal virtual void LoadData( SPWeb web )
        {
            // The dictionary is created even when nothing is stored, but IsDefault stays true
            // until some value is added.
            EnsureDictionary();

            _web = web;
            foreach( KeyValuePair<string, string> keyValue in DefaultValues )
            {
                string key = keyValue.Key;

                // Each property is stored under the KEY prefix followed by the property name.
                // Empty stored values are skipped, so the defaults apply to them.
                string value = web.Properties[KEY + key] ?? "";
                if( !String.IsNullOrEmpty( value ) )
                {
                    SetPropertyValue( key, value );
                }
            }
        }

        /// <summary>
        /// Saves the settigns data to an SPWeb object.
        /// </summary>
        /// <param name="web">The SPWeb object to save to.</param>
        protected internal virtual void SaveData( SPWeb web )
        {
            // An instance that was never loaded or set writes nothing, so it cannot wipe values
            // already stored on the web.
            if( _values != null )
            {
                foreach( KeyValuePair<string, string> keyValue in DefaultValues )
                {
                    string key = keyValue.Key;
                    string defValue = keyValue.Value;

                    string value = GetPropertyValue( key );

                    // store only values, that differ from the default
                    web.Properties[KEY + key] = ( !String.IsNullOrEmpty( value ) && value != defValue ) ? value : null;
                }
            }
        }

        /// <summary>
        /// Gets the SPWeb, on which the class was initialized.
        /// </summary>
        /// <value>The SPWeb, on which the class was initialized.</value>
        protected SPWeb Web
        {
            get { return _web; }
            private set { _web = value; }
        }

        /// <summary>
        /// Sets the string property value, bassed on the value passed.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected void SetPropertyValue( string key, string value )
        {
            EnsureDictionary();

            if( _values.ContainsKey( key ) )
            {
                _values[key] = value;
            }
            else
            {
                _values.Add( key, value );
            }
        }

        /// <summary>
        /// Gets the string property value, bassed on the value passed.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The property value.</returns>
        protected string GetPropertyValue( string key )
        {
            string value = "";

            EnsureDictionary();
            if( _values.ContainsKey( key ) )
            {
                value = _values[key];
            }

            if( String.IsNullOrEmpty( value ) )
            {
                // An empty value falls back to the default, so an empty string can never be stored
                // as a real value. A key missing from DefaultValues throws KeyNotFoundException.
                value = DefaultValues[key];
            }

            return value;
        }


        /// <summary>
        /// Gets the bool property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        protected bool GetBoolPropertyValue( string key )
        {
            string valueString = GetPropertyValue( key );
            // Only "1" reads as true; any other text, including "true", reads as false.
            bool value = !String.IsNullOrEmpty( valueString ) && ( valueString == "1" );

            return value;
        }

        /// <summary>
        /// Sets the bool property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected void SetBoolPropertyValue( string key, bool value )
        {
            string valueString = GetValueStringRepresentative( value );
            SetPropertyValue( key, valueString );
        }

        /// <summary>
        /// Sets the int property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected void SetIntPropertyValue( string key, int value )
        {
            string valueString = ConvertUtility.ConvertIntegerToString( value );
            SetPropertyValue( key, valueString );
        }

        /// <summary>
        /// Gets the int property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        protected int GetIntPropertyValue( string key )
        {
            string valueString = GetPropertyValue( key );
            // Text that cannot be converted reads as 0.
            int value = ConvertUtility.ConvertStringToInteger( valueString, 0 );

            return value;
        }

        /// <summary>
        /// Gets the string representative of the specifed value.
        /// </summary>
        /// <remarks>Boolean or Int32 types are supported at this time.</remarks>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected string GetValueStringRepresentative( object value )
        {
            string valueString = null;
            if( null != value )
            {
                if( value is bool )
                {
                    valueString = (bool)value ? "1" : "0";
                }
                else if( value is int )
                {
                    valueString = ConvertUtility.ConvertIntegerToString( (int)value );
                }
                else
                {
                    // Only bool and int are supported; any other boxed type throws.
                    throw new NotSupportedException();
                }
            }

            return valueString;
        }

        private void EnsureDictionary()
        {
            if( null == _values ) _values = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// This class implements basic web-specific settings class.
    /// </summary>
    /// <remarks>
    /// The web specific settings are stored on a root web for better performance 
    /// (so we do not need to travel the web hierarchy to get the web-specific settings).
    /// </remarks>
    /// <typeparam name="T">Any type inheritted from WebCustomSettings.</typeparam>
	public abstract class WebCustomSettings<T> : WebCustomSettings
		where T : WebCustomSettings, new()
	{
        private bool _isValid = false;
        private string _errorMessage = "";


        /// <summary>
        /// Initializes a new instance of the <see cref="WebCustomSettings"/> class.
        /// </summary>
        public WebCustomSettings() : base()
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get { return _isValid; }
            protected set { _isValid = value; }
        }

        /// <summary>
        /// Gets the error message if any.
        /// </summary>
        /// <value>If the object is not valid, the property will contain the error message; otherwise it will be set to null.</value>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            protected set { _errorMessage = value; }
        }

        /// <summary>
        /// Gets the current site settings.
        /// </summary>
        /// <remarks>In SharePoint web sites these settings are stored in the root web (site collection), so
        /// they are globally available to all of the web sites in the site collection, and may be reused by
        /// SharePoint web parts or custom code.</remarks>
        /// <returns>Settings object created according to the web site settings model.</returns>
        public static T GetCurrent()
        {
            return GetCurrent( SPContext.Current.Web );
        }

        /// <summary>
        /// Gets the custom settings for the current site.
        /// </summary>
        /// <param name="web">The web in whose site settings are requested.</param>
        /// <returns>Settings object created according to the web site settings model.</returns>
        public static T GetCurrent( SPWeb web )
        {
            // Users who cannot view form pages, for example anonymous visitors, get the settings
            // loaded under elevated privileges.
            bool loadWithPrivileges = !web.DoesUserHavePermissions( SPBasePermissions.ViewFormPages );
            return GetCurrent( web, loadWithPrivileges );
        }

        /// <summary>
        /// Gets the custom settings for the current site.
        /// </summary>
        /// <param name="web">The web in whose site settings are requested.</param>
        /// <param name="loadWithPrivileges">if set to <c>true</c> loads the settings with privileges set to SELF.</param>
        /// <returns>Settings object created according to the web site settings model.</returns>
        public static T GetCurrent( SPWeb web, bool loadWithPrivileges )
        {
            return EnsureSettings( web, loadWithPrivileges, false );
        }

        /// <summary>
        /// Ensures the settings according to the web site inheritance rules.
        /// </summary>
        /// <param name="web">The SPWeb instance to get the settings for.</param>
        /// <param name="loadWithPrivileges">if set to <c>true</c> loads the settings with privileges set to SELF.</param>
        /// <param name="force">if set to <c>true</c> the force reload of settings regardless of the last modified date.</param>
        /// <returns>Settings object created according to the web site settings model.</returns>
        public static T EnsureSettings( SPWeb web, bool loadWithPrivileges, bool force )
        {
            // The force flag is accepted but not used here; every call loads fresh settings.
            T settings = null;
            if( loadWithPrivileges )
            {
                settings = LoadWithPrivileges( web );
            }
            else
            {
                settings = Load( web );
            }
            return settings;
        }

        /// <summary>
        /// Saves the settings in the site settings model.
        /// </summary>
        /// <param name="web">The web we update settings for.</param>
        public void Save( SPWeb web )
        {
            // Settings live on the root web of the site collection, where Load reads them.
            web = web.Site.RootWeb;
            SaveData( web );

            // Both the property bag and the web are updated, so the changed properties are
            // committed to the content database.
            web.Properties.Update();
            web.Update();

            // The reloaded settings are discarded; this instance keeps its in-memory values.
            EnsureSettings( web, false, true );
        }

        /// <summary>
        /// Validates the settings and sets <see cref="IsValid" /> and <see cref="ErrorMessage" /> properties
        /// according to the result of validation.
        /// </summary>
        public virtual void Validate()
        {
            IsValid = true;
        }

        private static T LoadWithPrivileges( SPWeb web )
        {
            T settings = null;
			SecurityUtility.RunWithElevatedPrivileges( delegate()
			{
				// A new SPSite is opened inside the elevated block, so the root web is read under
				// elevated credentials instead of the caller's objects. It is disposed after use.
				using( SPSite rootSite = new SPSite( web.Site.ID ) )
				{
					SPWeb rootWeb = rootSite.RootWeb;
					settings = Load( rootWeb );
				}
			} );
            return settings;
        }

        private static T Load( SPWeb web )
        {
			SPSecurity.CodeToRunElevated elevatedCode = null;
            T settings = null;
            // Settings always live on the root web of the site collection. A subweb reads them
            // through an elevated reopen of the site, so readers of a subweb do not need rights on
            // the root web.
            if( web.IsRootWeb )
            {
                settings = LoadSettings( web );
            }
            else
            {
                if( null == elevatedCode )
                {
				    elevatedCode = delegate()
				    {
				        using( SPSite rootSite = new SPSite( web.Site.ID ) )
				        {
				            SPWeb rootWeb = rootSite.RootWeb;
				            settings = LoadSettings( rootWeb );
				        }
				    };
                }
                SecurityUtility.RunWithElevatedPrivileges( elevatedCode );
            }

            return settings;
        }

        private static T LoadSettings( SPWeb web )
        {
            // The new() constraint lets a fresh settings instance be created here and filled only
            // from stored values.
            T settings = new T();
            settings.LoadData( web );
            return settings;
        }
	}
}

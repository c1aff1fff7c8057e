using System.Configuration;

namespace PELRILOR.Client.Properties
{
    /// <summary>
    /// The user's settings of the client. MainWindow saves them when it closes, the Options dialog
    /// edits them, and Login remembers the last user name.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Mono's settings provider writes a setting that was not set since it was loaded as
        /// empty, so each one is set to its own value before the settings are saved.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
            {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }

        /// <summary>
        /// The name that the sign-in dialog offers first.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("ADMIN")]
        public string LastUserName
        {
            get { return (string)this["LastUserName"]; }
            set { this["LastUserName"] = value; }
        }

        /// <summary>
        /// The id (CurrencyRatesProviderAttribute) of the rates provider whose rates the status strip
        /// shows; the default is the plug-in of the Central Bank of Russia.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("06C380F2-910E-4C8A-A3CB-BE970F9F8679")]
        public string CurrencyRatesProvider
        {
            get { return (string)this["CurrencyRatesProvider"]; }
            set { this["CurrencyRatesProvider"] = value; }
        }

        /// <summary>
        /// The currencies whose rates the status strip shows, abbreviations separated by ';', for
        /// example "USD;EUR". Empty shows none.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("USD;EUR")]
        public string ShowCurrencies
        {
            get { return (string)this["ShowCurrencies"]; }
            set { this["ShowCurrencies"] = value; }
        }
    }
}

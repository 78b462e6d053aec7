namespace Eco.View.Properties
{
    using System.Collections.Specialized;
    using System.Configuration;

    /// <summary>
    /// The program's user settings: the recent studies and the last export and plate-template folders.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        /// <summary>Study files opened last, newest first (OpenStudyDlg).</summary>
        [UserScopedSetting]
        public StringCollection MostRecentStudies
        {
            get { return (StringCollection)this["MostRecentStudies"]; }
            set { this["MostRecentStudies"] = value; }
        }

        /// <summary>Folder of the last data export.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastExportLocation
        {
            get { return (string)this["LastExportLocation"]; }
            set { this["LastExportLocation"] = value; }
        }

        /// <summary>Folder of the last plate template export.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastPlateLayoutLocation
        {
            get { return (string)this["LastPlateLayoutLocation"]; }
            set { this["LastPlateLayoutLocation"] = value; }
        }
    }
}

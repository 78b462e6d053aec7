/*
 * Keeps the user's export choices as per-user boolean settings through ApplicationSettingsBase.
 * Each property reads and writes the indexer entry named like itself, and DefaultSettingValue
 * supplies the value until one is stored for the user. Callers share one synchronized instance,
 * reached through Default.
 */
namespace Eco.ExportViewModel.Properties
{
    using System.Configuration;

    /// <summary>
    /// The export options last chosen, one flag per table or plot; the results table starts
    /// chosen.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance for use from several threads, and the cast is needed
        /// because it returns SettingsBase. The static field builds the instance once per process.
        /// </summary>
        private static readonly Settings _defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every caller gets this same instance, so a flag set in one place is read back
        /// everywhere, though it lasts past a restart only after Save is called on it.
        /// </summary>
        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        /// <summary>
        /// Being user-scoped, the flag keeps a separate value for each Windows user and may have a
        /// setter. The key string must equal the property name, or the indexer throws.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportAmpData
        {
            get { return (bool)this["ExportAmpData"]; }
            // Assigning through the indexer marks the value changed and raises PropertyChanged for
            // this name, but nothing reaches disk until Save.
            set { this["ExportAmpData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportMeltData
        {
            get { return (bool)this["ExportMeltData"]; }
            set { this["ExportMeltData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportCompData
        {
            get { return (bool)this["ExportCompData"]; }
            set { this["ExportCompData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportCompMeltData
        {
            get { return (bool)this["ExportCompMeltData"]; }
            set { this["ExportCompMeltData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportRawData
        {
            get { return (bool)this["ExportRawData"]; }
            set { this["ExportRawData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportRawMeltData
        {
            get { return (bool)this["ExportRawMeltData"]; }
            set { this["ExportRawMeltData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportNormMeltData
        {
            get { return (bool)this["ExportNormMeltData"]; }
            set { this["ExportNormMeltData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportDiffMeltData
        {
            get { return (bool)this["ExportDiffMeltData"]; }
            set { this["ExportDiffMeltData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ExportResultsTable
        {
            get { return (bool)this["ExportResultsTable"]; }
            set { this["ExportResultsTable"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportWellPlate
        {
            get { return (bool)this["ExportWellPlate"]; }
            set { this["ExportWellPlate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportThermalProfile
        {
            get { return (bool)this["ExportThermalProfile"]; }
            set { this["ExportThermalProfile"] = value; }
        }
    }
}

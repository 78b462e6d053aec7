/*
 * Holds the model's settings through ApplicationSettingsBase. Application-scoped values (plate
 * rows and columns, rounding digits) have only getters here. User-scoped values, the assay
 * defaults and a save folder, have setters and are kept per user. Each property reads the indexer
 * entry named like itself, and a stored value replaces its DefaultSettingValue.
 */
namespace Eco.Model.Properties
{
    using System.Configuration;

    /// <summary>
    /// The model's settings: plate size and the defaults of a new assay's analysis settings.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Built once as a synchronized wrapper that all callers share; the cast is needed because
        /// Synchronized returns SettingsBase.
        /// </summary>
        private static readonly Settings _defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        /// <summary>Rows of the 48-well plate (A-F).</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("6")]
        public int MaxWellRows
        {
            // With the defaults, 6 rows by 8 columns gives the 48 wells of the plate.
            get { return (int)this["MaxWellRows"]; }
        }

        /// <summary>Columns of the 48-well plate (1-8).</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("8")]
        public int MaxWellColumns
        {
            get { return (int)this["MaxWellColumns"]; }
        }

        /// <summary>
        /// Unlike the application-scoped settings above, these user-scoped ones have setters, and a
        /// change lasts past a restart only after Save.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoBaseline
        {
            get { return (bool)this["AutoBaseline"]; }
            set { this["AutoBaseline"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoThreshold
        {
            get { return (bool)this["AutoThreshold"]; }
            set { this["AutoThreshold"] = value; }
        }

        /// <summary>
        /// BaselineStart defaults to 3 and BaselineEnd to 15, and the setters store any int as
        /// given.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int BaselineStart
        {
            get { return (int)this["BaselineStart"]; }
            set { this["BaselineStart"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("15")]
        public int BaselineEnd
        {
            get { return (int)this["BaselineEnd"]; }
            set { this["BaselineEnd"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.2")]
        public double DeltaRnThreshold
        {
            // Every getter unboxes with a cast that matches the property type, so the indexer must
            // hold that type under this name.
            get { return (double)this["DeltaRnThreshold"]; }
            set { this["DeltaRnThreshold"] = value; }
        }

        /// <summary>Largest Cq difference of a plate control from the master plate's.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.5")]
        public double CqVariationThreshold
        {
            get { return (double)this["CqVariationThreshold"]; }
            set { this["CqVariationThreshold"] = value; }
        }

        /// <summary>PCR efficiency in percent.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double PcrEfficiency
        {
            get { return (double)this["PcrEfficiency"]; }
            set { this["PcrEfficiency"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double EfficiencyError
        {
            get { return (double)this["EfficiencyError"]; }
            set { this["EfficiencyError"] = value; }
        }

        /// <summary>
        /// A new assay starts as non-reference unless the user's stored value says otherwise.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsReference
        {
            get { return (bool)this["IsReference"]; }
            set { this["IsReference"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoSelectMasterPlate
        {
            get { return (bool)this["AutoSelectMasterPlate"]; }
            set { this["AutoSelectMasterPlate"] = value; }
        }

        /// <summary>
        /// The rounding digits default to 3 for general values and 6 for standard quantities; both
        /// are application-scoped and have no setter here.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("3")]
        public int MaxRoundingDigits
        {
            get { return (int)this["MaxRoundingDigits"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("6")]
        public int MaxStandardQuantityRoundingDigits
        {
            get { return (int)this["MaxStandardQuantityRoundingDigits"]; }
        }

        /// <summary>
        /// Being user-scoped with a setter, each user keeps a folder of their own once Save is
        /// called.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSaveFolder
        {
            get { return (string)this["LastSaveFolder"]; }
            set { this["LastSaveFolder"] = value; }
        }
    }
}

/*
 * Holds one assay's reporter, quencher, color, naming, standard quantities and per-assay analysis
 * settings (baseline window, Delta Rn threshold, Cq variation, PCR efficiency), and raises
 * property-change notifications. An assay is built either from application-setting defaults or
 * from a zd_Amplicon record, whose values are copied into the properties. A string indexer
 * implements IDataErrorInfo validation, and ValidateCq, ValidateRq and the IsInvalid methods
 * collect its messages. Selection changes are broadcast through the MVVM Light messenger, while
 * SelectInSilentMode changes the flag with no broadcast. Equals, IsIdMatch and HasDyeConflict
 * compare assays, and CopyName derives names for duplicates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using Eco.Model.AnalysisSettings;
using Eco.Model.Export;
using Eco.Model.Messages;
using GalaSoft.MvvmLight.Messaging;
using Lorroza.Enumerations;

namespace Eco.Model
{
    using Eco.Common;

    using Lorroza.Structs;

    /// <summary>
    /// Fields marked NonSerialized are not restored on deserialization, so selection, role and the
    /// three standard-curve values come back as false, null and zero.
    /// </summary>
    [Serializable]
    public class Assay : NotificationObject, IDataErrorInfo, ISelect, IEqual<Assay>, INameIndex
    {
        /// <summary>
        /// Maps each reporter dye to an optical channel index; two assays conflict when their
        /// reporters share an index, so FAM and ChannelA collide, as do HEX with CalRed610 and Cy5
        /// with CalRed640. Reporters not listed never conflict.
        /// </summary>
        static readonly Dictionary<enumReporter, int> DyeChannels = new Dictionary<enumReporter, int>
        {
            {enumReporter.ChannelA, 0},
            {enumReporter.FAM, 0},
            {enumReporter.JOE, 1},
            {enumReporter.CalRed610, 2},
            {enumReporter.HEX, 2},
            {enumReporter.Cy5, 3},
            {enumReporter.CalRed640, 3}
        };

        /// <summary>
        /// Digits kept when rounding the Delta Rn threshold, so 0.12345 reads back as 0.123.
        /// </summary>
        private const int ThresholdPrecision = 3;
        private const string Copies = "copies";
        /// <summary>
        /// Lowest manual threshold the indexer accepts: 0.0005 is rejected, while 0.001 passes.
        /// </summary>
        public const double ThresholdMinimum = 0.001;
        /// <summary>
        /// Read once from application settings when the type is first used. These are mutable
        /// statics, so assays created later take whatever values they hold at that time.
        /// </summary>
        public static int DefaultBaselineStart = Properties.Settings.Default.BaselineStart;
        public static int DefaultBaselineEnd = Properties.Settings.Default.BaselineEnd;
        public static double DefaultDeltaRnThreshold = Properties.Settings.Default.DeltaRnThreshold;
        private const string ELLIPSIS = "...";

        public const string Hyphen = "-";

        [NonSerialized]
        private bool _isSelected;

        [NonSerialized]
        private AssayRole _assayRole;
        private string _name;
        /// <summary>
        /// Starts with a single 0.0 entry, so a new assay already has one quantity slot before any
        /// standards are set.
        /// </summary>
        ObservableCollection<double> _quantities = new ObservableCollection<double> { 0.0 };

        private int _color;

        private enumReporter _reporter;

        private enumQuencher _quencher;

        private bool _isReference;

        private string _quantityUnit;

        private double? _manualDeltaRnThreshold;

        private bool _isAutoBaseline;

        private bool _isAutoThreshold;

        private int? _baselineStart;

        private int? _baselineEnd;

        private HrmSetting _hrmSetting;

        private AlleleBase _base;

        [NonSerialized]
        private int _stdNumPoints;

        [NonSerialized]
        private double _stdStartQty;

        [NonSerialized]
        private double _stdDilutionFactor;

        /// <summary>
        /// Every analysis setting comes from application settings and the unit is copies. Name,
        /// Reporter, Quencher and Base keep their type defaults.
        /// </summary>
        public Assay()
        {
            this.IsAutoBaseline = Properties.Settings.Default.AutoBaseline;
            this.IsAutoThreshold = Properties.Settings.Default.AutoThreshold;
            this.BaselineStart = DefaultBaselineStart;
            this.BaselineEnd = DefaultBaselineEnd;
            this.ManualDeltaRnThreshold = DefaultDeltaRnThreshold;
            this.CqVariationThreshold = Properties.Settings.Default.CqVariationThreshold;
            this.PcrEfficiency = Properties.Settings.Default.PcrEfficiency;
            this.EfficiencyError = Properties.Settings.Default.EfficiencyError;
            this.IsReference = Properties.Settings.Default.IsReference;
            this.QuantityUnit = Assay.Copies;
            this.HrmSetting = new HrmSetting();
        }

        /// <summary>
        /// Copies one amplicon record into a new assay and stores its position as Index.
        /// </summary>
        public Assay(zd_Amplicon zdAmplicon, int index)
        {
            this.Name = zdAmplicon.m_name;
            this.Color = zdAmplicon.m_color;
            this.Reporter = zdAmplicon.m_reporter;
            this.Quencher = zdAmplicon.m_quencher;
            this.IsReference = zdAmplicon.m_reference;
            // The record's efficiency is scaled by 100, so 0.95 becomes 95, which lies inside the
            // (0, 200] range the indexer checks.
            this.PcrEfficiency = zdAmplicon.m_dUserDefinedPcrEfficiency * 100;
            this.EfficiencyError = 0.0;
            this.QuantityUnit = string.IsNullOrEmpty(zdAmplicon.m_StandardQuantityInfo.m_bstrQuantityUnits)
                                    ? Assay.Copies
                                    : zdAmplicon.m_StandardQuantityInfo.m_bstrQuantityUnits;
            // The collection initializer runs after the copy, so a 0.0 is appended at the end: a
            // quantity array of 100 and 10 becomes 100, 10, 0.
            this.Quantities =
                new ObservableCollection<double>(zdAmplicon.m_StandardQuantityInfo.m_psaQuantityArray.Cast<double>())
                    {
                        0.0
                    };

            // Analysis settings
            this.IsAutoBaseline = Properties.Settings.Default.AutoBaseline;
            this.IsAutoThreshold = Properties.Settings.Default.AutoThreshold;
            this.BaselineStart = zdAmplicon.m_amplAnalysisSettings.m_nBaselineStart;
            this.BaselineEnd = zdAmplicon.m_amplAnalysisSettings.m_nBaselineEnd;
            // A NaN threshold in the record falls back to the shared default, so
            // ManualDeltaRnThreshold always has a value after this constructor.
            this.ManualDeltaRnThreshold = double.IsNaN(zdAmplicon.m_amplAnalysisSettings.m_dDeltaRnThreshold)
                                              ? Assay.DefaultDeltaRnThreshold
                                              : zdAmplicon.m_amplAnalysisSettings.m_dDeltaRnThreshold;

            this.CqVariationThreshold = Properties.Settings.Default.CqVariationThreshold;
            this.Index = index;
            this.HrmSetting = new HrmSetting();
        }

        /// <summary>
        /// With a marker, the stored name is prefixed by the marker's name and a hyphen: marker M1
        /// and name A give M1-A.
        /// </summary>
        public string NameMarked
        {
            get
            {
                if (this.Marker == null)
                {
                    return this._name;
                }
                return string.Format("{0}{1}{2}", this.Marker.Name, Assay.Hyphen, this._name);
            }
        }

        public string Name
        {
            get
            {
                if (this.Marker == null)
                {
                    return this._name;
                }
                return this.NameMarked;
            }

            // The value is stored only when it differs from both the raw name and the marked name.
            // Writing the displayed M1-A back therefore does not replace A with the prefixed form.
            set
            {
                if (this._name != value && value != this.NameMarked)
                {
                    this._name = value;
                    this.RaisePropertyChanged(() => this.Name);
                }
            }
        }

        /// <summary>
        /// Raw stored name, without any marker prefix.
        /// </summary>
        public string TrueName
        {
            get
            {
                return this._name;
            }
        }

        public string NameTruncated
        {
            get
            {
                // Marked names get twice the room because the prefix takes space. A 25-character
                // marked name shows its first 20 characters followed by three dots.
                var maxLength = this.Marker == null ? 10 : 20;
                var name = this.Name;
                if (name.Length <= maxLength)
                {
                    return name;
                }
                return String.Concat(name.Substring(0, maxLength), Assay.ELLIPSIS);
            }
        }

        public string ReplicateName
        {
            // Reads AssayRole.Name, so AssayRole must be set; that field is not serialized.
            get { return this.Name + "-" + this.AssayRole.Name; }
        }

        public int Color
        {
            get
            {
                return this._color;
            }

            set
            {
                if (this._color != value)
                {
                    this._color = value;
                    this.RaisePropertyChanged(() => this.Color);
                }
            }
        }

        public enumReporter Reporter
        {
            get
            {
                return this._reporter;
            }

            set
            {
                if (this._reporter != value)
                {
                    this._reporter = value;
                    this.RaisePropertyChanged(() => this.Reporter);
                }
            }
        }

        public enumQuencher Quencher
        {
            get
            {
                return this._quencher;
            }

            set
            {
                if (this._quencher != value)
                {
                    this._quencher = value;
                    this.RaisePropertyChanged(() => this.Quencher);
                }
            }
        }

        public bool IsReference
        {
            get
            {
                return this._isReference;
            }

            set
            {
                if (this._isReference != value)
                {
                    this._isReference = value;
                    this.RaisePropertyChanged(() => this.IsReference);
                }
            }
        }

        /// <summary>
        /// Not checked on write; the indexer reports a null or out-of-range value only when asked.
        /// </summary>
        public double? PcrEfficiency { get; set; }

        public double? EfficiencyError { get; set; }

        public string QuantityUnit
        {
            get
            {
                return this._quantityUnit;
            }

            set
            {
                this._quantityUnit = value;
                this.RaisePropertyChanged(() => this.QuantityUnit);
            }
        }

        public ObservableCollection<double> Quantities
        {
            get
            {
                return this._quantities;
            }

            // Replacing the collection raises a notification for this property. Edits to the items
            // raise only the collection's own change events.
            set
            {
                this._quantities = value;
                this.RaisePropertyChanged(() => this.Quantities);
            }
        }

        /// <summary>
        /// An index at or past the end yields null instead of throwing. With the default single
        /// entry, index 1 returns null.
        /// </summary>
        public double? GetQuantities(int index)
        {
            if (index >= this.Quantities.Count())
            {
                return null;
            }

            return this.Quantities[index];
        }

        // these exist as transient properties, because the user
        // might have deselected them after configuring the standards.
        public int StdNumPoints
        {
            get
            {
                return this._stdNumPoints;
            }

            set
            {
                this._stdNumPoints = value;
                this.RaisePropertyChanged(() => this.StdNumPoints);
            }
        }

        public double StdStartQty
        {
            get
            {
                return this._stdStartQty;
            }

            set
            {
                this._stdStartQty = value;
                this.RaisePropertyChanged(() => this.StdStartQty);
            }
        }

        public double StdDilutionFactor
        {
            get
            {
                return this._stdDilutionFactor;
            }

            set
            {
                this._stdDilutionFactor = value;
                this.RaisePropertyChanged(() => this.StdDilutionFactor);
            }
        }

        // Other Analysis Settings
        public bool IsAutoBaseline
        {
            get
            {
                return this._isAutoBaseline;
            }

            set
            {
                if (this._isAutoBaseline != value)
                {
                    this._isAutoBaseline = value;
                    this.RaisePropertyChanged(() => this.IsAutoBaseline);
                }
            }
        }

        public bool IsAutoThreshold
        {
            get
            {
                return this._isAutoThreshold;
            }

            set
            {
                if (this._isAutoThreshold != value)
                {
                    this._isAutoThreshold = value;
                    this.RaisePropertyChanged(() => this.IsAutoThreshold);
                }
            }
        }

        public int? BaselineStart
        {
            get
            {
                return this._baselineStart;
            }

            set
            {
                if (this._baselineStart != value)
                {
                    this._baselineStart = value;
                    this.RaisePropertyChanged(() => this.BaselineStart);
                }
            }
        }

        public int? BaselineEnd
        {
            get
            {
                return this._baselineEnd;
            }

            set
            {
                if (this._baselineEnd != value)
                {
                    this._baselineEnd = value;
                    this.RaisePropertyChanged(() => this.BaselineEnd);
                }
            }
        }

        public HrmSetting HrmSetting
        {
            get { return this._hrmSetting; }
            set
            {
                // Equals calls HrmSetting.Equals on this value, so it must be non-null when assays
                // are compared.
                this._hrmSetting = value;
                this.RaisePropertyChanged(() => this.HrmSetting);
            }
        }

        public AlleleBase Base
        {
            get
            {
                return this._base;
            }
            set
            {
                if (this._base != value)
                {
                    this._base = value;
                    this.RaisePropertyChanged(() => this.Base);
                }
            }
        }

        public string BaseName
        {
            get
            {
                return this._base.ToString();
            }
        }

        public double DeltaRnThreshold
        {
            get
            {
                // Chooses the automatic or manual value by IsAutoThreshold and rounds it to three
                // digits. In manual mode ManualDeltaRnThreshold must hold a value, because .Value
                // is read.
                return Math.Round(this.IsAutoThreshold ? this.AutoDeltaRnThreshold : this.ManualDeltaRnThreshold.Value, ThresholdPrecision);
            }

            set
            {
                // The automatic value is rounded when it is stored. The manual value is kept as
                // given and rounded only when read, so 0.12345 stays in ManualDeltaRnThreshold
                // while DeltaRnThreshold returns 0.123.
                if (this.IsAutoThreshold)
                {
                    this.AutoDeltaRnThreshold = Math.Round(value, ThresholdPrecision);
                }
                else
                {
                    this.ManualDeltaRnThreshold = value;
                }
            }
        }

        /// <summary>
        /// Raises no change notification and is left out of Equals.
        /// </summary>
        public double AutoDeltaRnThreshold { get; set; }

        public double? ManualDeltaRnThreshold
        {
            get
            {
                return this._manualDeltaRnThreshold;
            }

            set
            {
                this._manualDeltaRnThreshold = value;
                this.RaisePropertyChanged(() => this.ManualDeltaRnThreshold);
            }
        }

        // This probably doesn't belong in the Assay class.  It's in an awkward compromise between
        // an "analysis setting" and a parameter for determining replicate quality.
        public double CqVariationThreshold { get; set; }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }

            set
            {
                // Only a real change broadcasts. The AssaySelection message is sent before
                // PropertyChanged, and the field already holds the new value when it is sent.
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    Messenger.Default.Send(new AssaySelection(this, this._isSelected));
                    this.RaisePropertyChanged(() => this.IsSelected);
                }
            }
        }

        public AssayRole AssayRole
        {
            get
            {
                return this._assayRole;
            }

            set
            {
                this._assayRole = value;
                this.RaisePropertyChanged(() => this.AssayRole);
            }
        }

        // This is a necessary evil to stay in sync with the graph series.
        // It is a loop of events for the purpose of synchronizing state.
        // The state happens to be visibility of Wells in the Assay Graph.
        public void SelectInSilentMode(bool value)
        {
            // Sets the field only, with no message and no PropertyChanged, so neither messenger
            // listeners nor bindings learn of the change.
            this._isSelected = value;
        }

        #region Baseline and Threshold Validation

        public string Error
        {
            get
            {
                // There is no object-level error; all validation is per property through the
                // indexer.
                return string.Empty;
            }
        }

        /// <summary>
        /// Set by the amplicon constructor and not part of Equals.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Runs the baseline, threshold and Cq variation checks and joins their messages. Checks
        /// that pass return null and append nothing, so an empty result means every check passed.
        /// </summary>
        public string ValidateCq()
        {
            var msgBdr = new StringBuilder();
            // ManualBaselineStart reaches the BaselineStart checks because the indexer matches
            // baseline names with Contains.
            msgBdr.Append(this["ManualBaselineStart"]);
            msgBdr.Append(this["ManualBaselineEnd"]);
            msgBdr.Append(this["ManualDeltaRnThreshold"]);
            msgBdr.Append(this["CqVariationThreshold"]);
            return msgBdr.ToString().Trim(new[] { '\n', ' ' });
        }

        /// <summary>
        /// Checks only the relative-quantification inputs: efficiency and its error.
        /// </summary>
        public string ValidateRq()
        {
            var msgBdr = new StringBuilder();
            msgBdr.Append(this["PcrEfficiency"]);
            msgBdr.Append(this["EfficiencyError"]);
            return msgBdr.ToString().Trim(new[] { '\n', ' ' });
        }

        /// <summary>
        /// Returns null when the named property passes, otherwise one newline-terminated message
        /// per failed check. Several checks can fire at once for the same property.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var msgBdr = new StringBuilder();

                if (@"Name" == columnName && string.IsNullOrEmpty(this.Name))
                {
                    msgBdr.AppendLine("Invalid Assay Name");
                }

                if (@"PcrEfficiency" == columnName)
                {
                    if (this.PcrEfficiency == null)
                    {
                        msgBdr.AppendLine("PCR Efficiency must not be blank.");
                    }
                    else if (this.PcrEfficiency <= 0 || this.PcrEfficiency > 200)
                    {
                        msgBdr.AppendLine("PCR Efficiency must be greater-than 0.0 and less-than or equal-to 200.0");
                    }
                }

                if (@"EfficiencyError" == columnName)
                {
                    if (this.EfficiencyError == null)
                    {
                        msgBdr.AppendLine("Efficiency error must not be blank.");
                    }
                    else if (this.EfficiencyError < 0)
                    {
                        msgBdr.AppendLine("Efficiency error must be a positive number.");
                    }
                }

                // Contains is used instead of equality, so both BaselineStart and
                // ManualBaselineStart select this block. A null start gets only the blank message,
                // because lifted comparisons with null are false. A start of 5 with an end of 5
                // reports that start must be less than end.
                if (columnName.Contains("BaselineStart"))
                {
                    if (this.BaselineStart == null)
                    {
                        msgBdr.AppendLine("Baseline Start must not be blank.");
                    }
                    if (this.BaselineStart <= 0)
                    {
                        msgBdr.AppendLine("Baseline Start must be greater than zero.");
                    }
                    if (this.BaselineStart >= Study.MaxBaselineEnd)
                    {
                        msgBdr.AppendLine("Baseline Start must be less than the total PCR thermal cycle number.");
                    }
                    if (this.BaselineStart >= this.BaselineEnd)
                    {
                        msgBdr.AppendLine("Baseline Start must be less than Baseline End.");
                    }
                }

                if (columnName.Contains("BaselineEnd"))
                {
                    if (this.BaselineEnd == null)
                    {
                        msgBdr.AppendLine("Baseline End must not be blank.");
                    }

                    if (this.BaselineEnd <= 0)
                    {
                        msgBdr.AppendLine("Baseline End must be greater than zero.");
                    }

                    // Both limits apply, so the end must stay within Study.MaxBaselineEnd and also
                    // be at most 200; the smaller of the two decides.
                    if (this.BaselineEnd > Study.MaxBaselineEnd)
                    {
                        msgBdr.AppendLine("Baseline End cannot be greater than the total PCR thermal cycle number.");
                    }

                    if (this.BaselineEnd > 200)
                    {
                        msgBdr.AppendLine("Baseline End must be less than or equal to 200.");
                    }
                }

                if (@"ManualDeltaRnThreshold" == columnName)
                {
                    if (this.ManualDeltaRnThreshold == null)
                    {
                        msgBdr.AppendLine("Delta Rn Threshold must not be blank.");
                    }

                    // Lifted comparison: a null threshold skips this check and gets only the blank
                    // message, while 0.0005 triggers it.
                    if (Assay.ThresholdMinimum > this.ManualDeltaRnThreshold)
                    {
                        msgBdr.AppendLine(string.Format("Delta Rn Threshold must not be less than {0}.", Assay.ThresholdMinimum));
                    }
                }

                // Only a negative value is reported; zero passes.
                if (@"CqVariationThreshold" == columnName && 0.0 > this.CqVariationThreshold)
                {
                    msgBdr.AppendLine("Cq Variation Threshold must be greater than zero.");
                }

                if (msgBdr.Length > 0)
                {
                    return msgBdr.ToString();
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// The result is the same whichever assay is the caller. FAM against JOE maps to channels 0
        /// and 1, so there is no conflict.
        /// </summary>
        public bool HasDyeConflict(Assay obj)
        {
            // obj must not be null.
            return DyeChannels.ContainsKey(this.Reporter) && DyeChannels.ContainsKey(obj.Reporter)
                   && DyeChannels[this.Reporter] == DyeChannels[obj.Reporter];
        }

        public Marker Marker { get; set; }

        /// <summary>
        /// Compares Name, which includes any marker prefix, so the same stored name under different
        /// markers does not match.
        /// </summary>
        public bool IsIdMatch(Assay obj)
        {
            if (obj == null)
            {
                return false;
            }
            return this.Name == obj.Name;
        }


        /// <summary>
        /// Defines equality as an exact value match except for selection and AssayRole.
        /// This one is more appropriate for checking dirty flags when loading from disk.
        /// </summary>
        public bool Equals(Assay obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Name includes the marker prefix. Quantities, Index, AutoDeltaRnThreshold and the
            // non-serialized fields are not compared. Both efficiency values pass through
            // RdmlBase.RoundingDigits on each side before comparison.
            return this.Name == obj.Name && this.Color == obj.Color && this.IsReference == obj.IsReference
                   && this.Reporter == obj.Reporter && this.Quencher == obj.Quencher
                   && RdmlBase.RoundingDigits(this.PcrEfficiency).Equals(RdmlBase.RoundingDigits(obj.PcrEfficiency))
                   && RdmlBase.RoundingDigits(this.EfficiencyError).Equals(RdmlBase.RoundingDigits(obj.EfficiencyError))
                   && this.QuantityUnit == obj.QuantityUnit && this.IsAutoBaseline == obj.IsAutoBaseline
                   && this.IsAutoThreshold == obj.IsAutoThreshold && this.BaselineStart == obj.BaselineStart
                   && this.BaselineEnd == obj.BaselineEnd && this.ManualDeltaRnThreshold.Equals(obj.ManualDeltaRnThreshold)
                   && this.CqVariationThreshold.Equals(obj.CqVariationThreshold)
                   && this.HrmSetting.Equals(obj.HrmSetting) && this.Base == obj.Base;
        }

        /// <summary>
        /// Reports DeltaRnThreshold, the effective rounded value for the current mode, not the
        /// stored manual one.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendFormat("AssayName={0}, ", this.Name);
            str.AppendFormat("Color={0}, ", this.Color);
            str.AppendFormat("Reporter={0}, ", this.Reporter);
            str.AppendFormat("Quencher={0}, ", this.Quencher);
            str.AppendFormat("IsReference={0}, ", this.IsReference);
            str.AppendFormat("PcrEfficiency={0}, ", this.PcrEfficiency);
            str.AppendFormat("EfficiencyError={0}, ", this.EfficiencyError);
            str.AppendFormat("QuantityUnit={0}, ", this.QuantityUnit);
            str.AppendFormat("IsAutoBaseline={0}, ", this.IsAutoBaseline);
            str.AppendFormat("IsAutoThreshold={0}, ", this.IsAutoThreshold);
            str.AppendFormat("BaselineStart={0}, ", this.BaselineStart);
            str.AppendFormat("BaselineEnd={0}, ", this.BaselineEnd);
            str.AppendFormat("Threshold={0}, ", this.DeltaRnThreshold);
            str.AppendFormat("CqVariation={0}", this.CqVariationThreshold);
            return str.ToString();
        }

        /// <summary>
        /// True when either baseline bound has any validation message.
        /// </summary>
        public bool IsInvalidBaselines()
        {
            return !string.IsNullOrEmpty(this["BaselineStart"]) || !string.IsNullOrEmpty(this["BaselineEnd"]);
        }

        /// <summary>
        /// Checks only the manual threshold, even while IsAutoThreshold is on.
        /// </summary>
        public bool IsInvalidThreshold()
        {
            return !string.IsNullOrEmpty(this["ManualDeltaRnThreshold"]);
        }

        #region Copy Functionality
        /// <summary>
        /// Appends or increments a copy counter: Assay becomes Assay (Copy 1), and Assay (Copy 2)
        /// becomes Assay (Copy 3).
        /// </summary>
        public static string CopyName(string assayName)
        {
            var i = 1;
            // Built before TryParse overwrites i, so a failed parse still appends (Copy 1): A
            // (Copy x) becomes A (Copy x) (Copy 1).
            var copy = " (Copy " + i + ")";
            if (assayName.Contains(" (Copy "))
            {
                // strip out the old number and increment it...
                var copyIndex = assayName.LastIndexOf(" (Copy ");
                var startNumberIndex = assayName.LastIndexOf(" (Copy ") + " (Copy ".Length;
                var copyNumber = assayName.Substring(startNumberIndex, assayName.Length - startNumberIndex);
                // Drops the last character, taken as the closing parenthesis, and parses the rest;
                // for Assay (Copy 12) that is 12.
                if (int.TryParse(copyNumber.Substring(0, copyNumber.Length - ")".Length), out i))
                {
                    return assayName.Substring(0, copyIndex) + " (Copy " + (++i) + ")";
                }
            }
            return assayName + copy;
        }
        #endregion
    }
}

using System;
using System.IO;
using Eco.Common;
using Eco.Model;
using Eco.ViewModel;
using Microsoft.Win32;

namespace Eco.ExportViewModel
{
    /// <summary>
    /// What every exporter shares: the study and options it exports, where the file goes, the
    /// names of the tables (sheets) and the columns they hold, and how values are written.
    /// </summary>
    public abstract class ExportBase
    {
        #region Table Names

        // Used as DataTable names and as worksheet names, so each is a valid Excel sheet name of at
        // most 31 characters.
        protected const string PlateLayout = "Plate Layout";
        protected const string ThermalProfile = "Thermal Profile";
        protected const string RawData = "Raw Data";
        protected const string RawMeltData = "Raw Melt Data";
        protected const string ComponentData = "Component Data";
        protected const string ComponentMeltData = "Component Melt Data";
        protected const string AmpPlotData = "Amplification Data";
        protected const string MeltDerivData = "Derivative Melt Data";
        protected const string NormalizedMeltData = "Normalized Melt Data";
        protected const string DifferenceMeltData = "Difference Melt Data";
        protected const string Result = "Results";

        #endregion

        #region Columns

        /// <summary>
        /// The columns of the exported tables: the header text and the DataColumn type of each.
        /// Values that GetFormattedValue writes are typed as object, so "N/A" (NaN) and blanks fit.
        /// </summary>
        public enum Column
        {
            [EnumString("Experiment")]
            Experiment,
            [EnumString("Well")]
            Well,
            [EnumString("Exclude")]
            Exclude,
            [EnumString("Plate Control")]
            PlateControl,
            [EnumString("Sample Name")]
            SampleName,
            [EnumString("Assay Name")]
            AssayName,
            [EnumString("Allele Base", typeof(object))]
            AlleleBase,
            [EnumString("Assay Role")]
            AssayRole,
            [EnumString("Reporter", typeof(object))]
            Reporter,
            [EnumString("Quencher", typeof(object))]
            Quencher,
            [EnumString("Channel", typeof(int))]
            Channel,
            [EnumString("Call")]
            Call,
            [EnumString("Call Method")]
            CallMethod,
            [EnumString("Cq", typeof(object))]
            Cq,
            [EnumString("Cq Mean", typeof(object))]
            CqMean,
            [EnumString("Cq Std. Dev", typeof(object))]
            CqStdDev,
            [EnumString("Quantity", typeof(object))]
            Quantity,
            [EnumString("Quantity Mean", typeof(object))]
            QtyMean,
            [EnumString("Quantity Std. Dev", typeof(object))]
            QtyStdDev,
            [EnumString("Quantity Unit")]
            QuantityUnit,
            [EnumString("Delta Cq", typeof(object))]
            DeltaCq,
            [EnumString("Delta Cq Mean", typeof(object))]
            DeltaCqMean,
            [EnumString("Delta Cq Std. Dev", typeof(object))]
            DeltaCqStdDev,
            [EnumString("Delta Delta Cq", typeof(object))]
            DeltaDeltaCq,
            [EnumString("RQ", typeof(object))]
            Rq,
            [EnumString("RQ Min", typeof(object))]
            RqLowerBound,
            [EnumString("RQ Max", typeof(object))]
            RqUpperBound,
            [EnumString("Delta R", typeof(object))]
            DeltaR,
            [EnumString("R", typeof(object))]
            R,
            [EnumString("Threshold Setting")]
            ThresholdSetting,
            [EnumString("Cq Threshold", typeof(object))]
            CqThreshold,
            [EnumString("Baseline Setting")]
            BaselineSetting,
            [EnumString("Baseline Start", typeof(object))]
            BaselineStart,
            [EnumString("Baseline End", typeof(object))]
            BaselineEnd,
            [EnumString("Pre-Melt Start", typeof(object))]
            PreMeltStart,
            [EnumString("Pre-Melt End", typeof(object))]
            PreMeltEnd,
            [EnumString("Post-Melt Start", typeof(object))]
            PostMeltStart,
            [EnumString("Post-Melt End", typeof(object))]
            PostMeltEnd,
            [EnumString("Tm1", typeof(object))]
            Tm1,
            [EnumString("Tm2", typeof(object))]
            Tm2,
            [EnumString("Tm3", typeof(object))]
            Tm3,
            [EnumString("Efficiency (%)")]
            Efficiency,
            [EnumString("PCR Efficiency")]
            PcrEfficiency,
            [EnumString("Error (%)")]
            Error,
            [EnumString("Equation")]
            Equation,
            [EnumString("R2")]
            R2,
            [EnumString("Reference")]
            Reference,
            [EnumString("Stage")]
            Stage,
            [EnumString("Step")]
            Step,
            [EnumString("Temperature (C)")]
            Temperature,
            [EnumString("Duration", typeof(TimeSpan))]
            Duration,
            [EnumString("Cycles", typeof(int))]
            Cycles,
            [EnumString("Additional Information")]
            AdditionalInformation
        }

        #endregion

        #region Fields

        protected Study _study;
        protected StudyViewModel _studyViewModel;
        protected ExportOptions _options;
        /// <summary>
        /// Decimal places of the exported values.
        /// </summary>
        protected int _decimalPlaces;
        /// <summary>
        /// Extension of the written file, with its dot (".xml").
        /// </summary>
        protected string _fileExtension;

        #endregion

        #region Methods

        /// <summary>
        /// Writes the export. With a dialog service the file goes to FullExportPath and problems are
        /// told to the user; without one it goes to TempExportPath. Returns the path written, or an
        /// empty string when nothing was written.
        /// </summary>
        public abstract string Export(IDialogService dialogService, bool launchViewerProcess = true);

        /// <summary>
        /// False for an empty study, and (after telling the user) when the export folder does not exist.
        /// </summary>
        protected bool CanExport(IDialogService dialogService)
        {
            return !_study.IsEmpty && ValidateExportPath(dialogService);
        }

        /// <summary>
        /// False, after telling the user, when the export folder does not exist. Without a dialog
        /// service the export goes to the temporary folder, so there is nothing to check.
        /// </summary>
        protected bool ValidateExportPath(IDialogService dialogService)
        {
            if (dialogService == null || Directory.Exists(_options.ExportDirectory))
            {
                return true;
            }

            dialogService.ShowMessage(
                string.Format("The export location \"{0}\" does not exist.\r\n\r\nChoose an existing folder and try again.", _options.ExportDirectory),
                "Export Error",
                DialogButton.OK,
                DialogImage.Error);
            return false;
        }

        /// <summary>
        /// The chosen folder and file name, with the exporter's extension.
        /// </summary>
        protected string FullExportPath
        {
            get { return Path.Combine(_options.ExportDirectory, _options.ExportFileName + _fileExtension); }
        }

        /// <summary>
        /// The chosen file name, with the exporter's extension, in the temporary folder.
        /// </summary>
        protected string TempExportPath
        {
            get { return Path.Combine(Path.GetTempPath(), _options.ExportFileName + _fileExtension); }
        }

        /// <summary>
        /// True when the program with this ProgID ("Excel.Application") is registered.
        /// </summary>
        protected bool IsApplicationExist(string progId)
        {
            using (RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(progId))
            {
                return registryKey != null;
            }
        }

        /// <summary>
        /// The value of a well rounded to the exporter's decimal places, or NaN (written "N/A")
        /// when there is none. Excluded wells are marked in their own column, so their values are
        /// written as they are.
        /// </summary>
        protected object GetFormattedValue(Well well, double? value)
        {
            return value.HasValue ? Math.Round(value.Value, _decimalPlaces) : double.NaN;
        }

        /// <summary>
        /// Short date and short time, as "5/14/2012 3:07 PM".
        /// </summary>
        protected string GetShortDateTime(DateTime value)
        {
            return value.ToShortDateString() + " " + value.ToShortTimeString();
        }

        #endregion
    }
}

/*
 * Holds the user's export choices as bindable flags: each kind of exportable data has an Include
 * flag for the choice and a CanInclude flag saying whether that choice is offered. The constructor
 * stores the study, starts on Excel and calls InitializeExportOptions. That method derives the
 * CanInclude flags from the study's PCR, melt, HRM and single-read traits and from the graph and
 * reference arguments, then runs DisableExportOptions. DisableExportOptions runs again on every
 * ExportType change, narrowing the offered options for PDF and PowerPoint and clearing Include
 * flags whose option is no longer offered. The Include and CanInclude setters publish changes
 * through RaisePropertyChanged so bound views update.
 */
using Eco.Model;
using Eco.ViewModel;
using GalaSoft.MvvmLight;
using Lorroza.Enumerations;

namespace Eco.ExportViewModel
{
    public class ExportOptions : ViewModelBase
    {
        /// <summary>
        /// The study whose stage and type flags decide which options are offered; it is read again
        /// on each DisableExportOptions call.
        /// </summary>
        private readonly Study _study;
        private EnumExportType _exportType;
        private bool _canShowPlots;
        private bool _includeRawData;
        private bool _canIncludeRawData;
        private bool _includeRawMeltData;
        private bool _canIncludeRawMeltData;
        private bool _includeAmpData;
        private bool _canIncludeAmpData;
        private bool _includeMeltData;
        private bool _canIncludeMeltData;
        private bool _includeNormMeltData;
        private bool _canIncludeNormMeltData;
        private bool _includeDiffMeltData;
        private bool _canIncludeDiffMeltData;
        private bool _includeCompData;
        private bool _canIncludeCompData;
        private bool _includeCompMeltData;
        private bool _canIncludeCompMeltData;
        /// <summary>
        /// Starts true, like _canIncludeThermalProfile, so both options stay offered until
        /// DisableExportOptions sees a PDF or PowerPoint export.
        /// </summary>
        private bool _canIncludeWellPlate = true;
        private bool _includeWellPlate;
        private bool _includeResultsData;
        private bool _canIncludeResultsData;
        private bool _includeThermalProfile;
        private bool _canIncludeThermalProfile = true;

        /// <summary>
        /// Assigns _exportType directly rather than through ExportType, so the option rules first
        /// run inside InitializeExportOptions; graphViewModel is only checked for null, and
        /// hasReference only matters when graphViewModel is non-null.
        /// </summary>
        public ExportOptions(Study study, GraphViewModel graphViewModel = null, bool hasReference = false)
        {
            _study = study;
            _exportType = EnumExportType.Export_Excel;

            InitializeExportOptions(graphViewModel, hasReference);
        }
        /// <summary>
        /// Sets all eleven Include flags to true without consulting the CanInclude flags, so an
        /// option can end up selected while it is not offered.
        /// </summary>
        public void SelectAllOptions()
        {
            IncludeAmpData = true;
            IncludeMeltData = true;
            IncludeCompData = true;
            IncludeCompMeltData = true;
            IncludeRawData = true;
            IncludeRawMeltData = true;
            IncludeNormMeltData = true;
            IncludeDiffMeltData = true;
            IncludeResultsTable = true;
            IncludeWellPlate = true;
            IncludeThermalProfile = true;
        }
        public string ExportFileName { get; set; }
        public string ExportDirectory { get; set; }
        
        public EnumExportType ExportType
        {
            get { return _exportType; }
            set
            {
                // Returning on an unchanged value keeps a repeated assignment from re-running the
                // option rules and re-raising notifications.
                if (_exportType == value) return;
                _exportType = value;
                // The option rules run before ExportType is announced, so the CanInclude
                // notifications go out first and listeners reacting to the type change already see
                // updated flags.
                DisableExportOptions();
                RaisePropertyChanged(() => ExportType);
            }
        }

        public bool CanShowPlots
        {
            // True only for PowerPoint exports when the stored flag is set; an Excel export with
            // the flag set still reads false.
            get { return ExportType == EnumExportType.Export_PowerPoint && _canShowPlots; }
            set
            {
                // Raises no notification itself; DisableExportOptions announces CanShowPlots after
                // each type change.
                _canShowPlots = value;
            }
        }
        public bool IncludeRawData
        {
            get { return _includeRawData; }
            set
            {
                // This setter notifies even when the value is unchanged, as do IncludeRawMeltData,
                // IncludeWellPlate and IncludeThermalProfile; the other Include setters return
                // early on an equal value.
                _includeRawData = value;
                RaisePropertyChanged(()=> IncludeRawData);
            }
        }
        public bool CanIncludeRawData
        {
            get { return _canIncludeRawData; }
            set
            {
                if (_canIncludeRawData == value) return;
                _canIncludeRawData = value;
                RaisePropertyChanged(()=>CanIncludeRawData);
            }
        }
        public bool IncludeRawMeltData
        {
            get { return _includeRawMeltData; }
            set
            {
                _includeRawMeltData = value;
                RaisePropertyChanged(()=>IncludeRawMeltData);
            }
        }
        public bool CanIncludeRawMeltData
        {
            get { return _canIncludeRawMeltData; }
            set
            {
                if (_canIncludeRawMeltData == value) return;
                _canIncludeRawMeltData = value;
                RaisePropertyChanged(()=>CanIncludeRawMeltData);
            }
        }
        public bool IncludeAmpData
        {
            get { return _includeAmpData; }
            set 
            {
                if (_includeAmpData == value) return;
                _includeAmpData = value;
                RaisePropertyChanged(()=>IncludeAmpData);
            }
        }
        public bool CanIncludeAmpData
        {
            get { return _canIncludeAmpData;  }
            set
            {
                if (_canIncludeAmpData == value) return;
                _canIncludeAmpData = value;
                RaisePropertyChanged(()=>CanIncludeAmpData);
            }
        }
        public bool IncludeMeltData
        {
            get { return _includeMeltData; }
            set
            {
                if (_includeMeltData == value) return;
                _includeMeltData = value;
                RaisePropertyChanged(()=>IncludeMeltData);
            }
        }
        public bool CanIncludeMeltData
        {
            get { return _canIncludeMeltData; }
            set
            {
                if (_canIncludeMeltData == value) return;
                _canIncludeMeltData = value;
                RaisePropertyChanged(()=>CanIncludeMeltData);
            }
        }
        public bool IncludeNormMeltData
        {
            get { return _includeNormMeltData; }
            set
            {
                if (_includeNormMeltData == value) return;
                _includeNormMeltData = value;
                RaisePropertyChanged(()=> IncludeNormMeltData);
            }
        }
        public bool CanIncludeNormMeltData
        {
            get { return _canIncludeNormMeltData; }
            set
            {
                if (_canIncludeNormMeltData == value) return;
                _canIncludeNormMeltData = value;
                RaisePropertyChanged(()=>CanIncludeNormMeltData);
            }
        }
        public bool IncludeDiffMeltData
        {
           get { return _includeDiffMeltData; }
            set
            {
                if (_includeDiffMeltData == value) return;
                _includeDiffMeltData = value;
                RaisePropertyChanged(()=>IncludeDiffMeltData);
           }
        }
        public bool CanIncludeDiffMeltData
        {
           get { return _canIncludeDiffMeltData; }
           set
           {
               if (_canIncludeDiffMeltData == value) return;
               _canIncludeDiffMeltData = value;
               RaisePropertyChanged(()=>CanIncludeDiffMeltData);
           }
        }
        public bool IncludeCompData
        {
          get{ return _includeCompData; }
            set
            {
                if (_includeCompData == value) return;
                _includeCompData = value;
                RaisePropertyChanged(()=>IncludeCompData);
            }
        }
        public bool CanIncludeCompData
        {
          get{ return _canIncludeCompData; }
            set
            {
                if (_canIncludeCompData == value) return;
                _canIncludeCompData = value;
                RaisePropertyChanged(()=>CanIncludeCompData);
            }
        }
        public bool IncludeCompMeltData
        {
         get{ return _includeCompMeltData; }
            set
            {
                if (_includeCompMeltData == value) return;
                _includeCompMeltData = value;
                RaisePropertyChanged(()=>IncludeCompMeltData);
            }
        }
        public bool CanIncludeCompMeltData
        {
         get{ return _canIncludeCompMeltData; }
            set
            {
                if (_canIncludeCompMeltData == value) return;
                _canIncludeCompMeltData = value;
                RaisePropertyChanged(()=>CanIncludeCompMeltData);
            }
        }
        public bool IncludeWellPlate
        {
         get{ return _includeWellPlate; }
            set
            {
                _includeWellPlate = value;
                RaisePropertyChanged(()=>IncludeWellPlate);
            }
        }
        public bool CanIncludeWellPlate
        {
         get{ return _canIncludeWellPlate; }
            set
            {
                if (_canIncludeWellPlate == value) return;
                _canIncludeWellPlate = value;
                RaisePropertyChanged(()=>CanIncludeWellPlate);
            }
        }
        public bool IncludeResultsTable
        {
         get{ return _includeResultsData; }
            set
            {
                if (_includeResultsData == value) return;
                _includeResultsData = value;
                RaisePropertyChanged(()=>IncludeResultsTable);
            }
        }
        public bool CanIncludeResultsTable
        {
         get{ return _canIncludeResultsData; }
            set
            {
                if (_canIncludeResultsData == value) return;
                _canIncludeResultsData = value;
                RaisePropertyChanged(()=>CanIncludeResultsTable);
            }
        }
        public bool IncludeThermalProfile
        {
         get{ return _includeThermalProfile; }
            set
            {
                _includeThermalProfile = value;
                RaisePropertyChanged(()=>IncludeThermalProfile);
            }
        }
        public bool CanIncludeThermalProfile
        {
         get{ return _canIncludeThermalProfile; }
            set
            {
                if (_canIncludeThermalProfile == value) return;
                _canIncludeThermalProfile = value;
                RaisePropertyChanged(()=>CanIncludeThermalProfile);
            }
        }

        /// <summary>
        /// Selects the results table first, then lets DisableExportOptions clear that choice if the
        /// table turns out not to be offered.
        /// </summary>
        public void InitializeExportOptions(GraphViewModel graphViewModel, bool hasReference)
        {
            IncludeResultsTable = true;
            // Amplification data is offered only for PCR studies that are not single-read GT
            // experiments; DisableExportOptions reads this flag but never recomputes it.
            CanIncludeAmpData = !_study.IsSingleReadGtExperimentStudy && _study.HasPcrStage;
            // Raw data is withheld for PowerPoint; when called from the constructor the type is
            // Excel, so this depends only on HasPcrStage.
            CanIncludeRawData = _study.HasPcrStage && !(ExportType == EnumExportType.Export_PowerPoint);
            CanShowPlots = true;

            // Without a graph view model, normalized and difference melt data are both offered;
            // with one, both need an HRM study, and difference melt also needs a reference.
            if (graphViewModel == null)
                CanIncludeNormMeltData = CanIncludeDiffMeltData = true;
            else
            {
                CanIncludeNormMeltData = _study.IsHrm;
                CanIncludeDiffMeltData = _study.IsHrm && hasReference;
            }

            // Applies the export-type rules so the initial state matches what an ExportType change
            // would produce.
            DisableExportOptions();
        }

        /// <summary>
        /// Recomputes the type- and stage-dependent CanInclude flags and clears Include flags no
        /// longer offered; CanIncludeAmpData and the normalized and difference melt flags are read
        /// here but left as InitializeExportOptions set them.
        /// </summary>
        private void DisableExportOptions()
        {
           
            // PDF and PowerPoint share the restrictions below; other export types leave
            // shouldDisable false.
            bool shouldDisable = ExportType == EnumExportType.Export_PDF || ExportType == EnumExportType.Export_PowerPoint;

            CanIncludeWellPlate = CanIncludeThermalProfile = !shouldDisable;
            // Melt-based options follow the melt stage, and their choices are cleared when there
            // is no melt stage so no earlier selection survives.
            CanIncludeCompMeltData = CanIncludeRawMeltData = CanIncludeMeltData = _study.HasMeltStage;
            if (!_study.HasMeltStage)
                IncludeCompMeltData = IncludeRawMeltData = IncludeMeltData = false;
            CanIncludeCompData = _study.HasPcrStage && !_study.IsSingleReadGtExperimentStudy;
            if(!CanIncludeCompData)
                IncludeCompData = false;
            if(!CanIncludeAmpData)
                IncludeAmpData = false;
            // Overrides the value set above: raw melt data also needs a type other than PDF or
            // PowerPoint. The non-short-circuit & on two bools gives the same result as &&.
            CanIncludeRawMeltData = !shouldDisable & _study.HasMeltStage;
            CanIncludeRawData = _study.HasPcrStage && !(ExportType == EnumExportType.Export_PowerPoint);
            // The results table is withheld only when all three hold: HRM study, PowerPoint
            // export, and neither normalized nor difference melt data offered. With an HRM study,
            // PowerPoint, a graph view model and no reference, CanIncludeNormMeltData is true, so
            // the table stays offered.
            CanIncludeResultsTable = !_study.IsHrm || (ExportType!=EnumExportType.Export_PowerPoint  || (CanIncludeNormMeltData || CanIncludeDiffMeltData));
            if(!CanIncludeResultsTable)
                IncludeResultsTable = false;
            // For PDF and PowerPoint these four choices are cleared outright; raw data is cleared
            // under PDF even though CanIncludeRawData there follows HasPcrStage.
            if (shouldDisable)
            {
               IncludeRawData = IncludeRawMeltData = IncludeWellPlate = IncludeThermalProfile = false;
            }
            // CanShowPlots depends on ExportType but its setter raises nothing, so it is announced
            // here.
            RaisePropertyChanged(() => CanShowPlots);
        }

    }
}

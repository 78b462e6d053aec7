using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eco.Model;
using Eco.Model.Analysis;
using GalaSoft.MvvmLight;

namespace Eco.ViewModel
{
    /// <summary>
    /// The state of one graph: which graph the current selections give, the <see cref="GraphInfo"/> the graph
    /// control draws (curves of the filtered well rows, the standard curves, the RQ result or a message), and the
    /// selection and highlight it shares with the well tables.
    /// </summary>
    public class GraphViewModel : ViewModelBase
    {
        #region Fields

        private readonly MainViewModel _mainViewModel;
        private GraphInfo.GraphType _currentGraphType = GraphInfo.GraphType.Blank;
        private GraphInfo _graphInfo;
        private ColorBy _currentColorSelection;
        private ObservableCollection<int> _selectedRows = new ObservableCollection<int>();
        private int _highlightedRow = -1;
        private IEnumerable<RowData> _activeRows;
        private bool _canRender = true;

        #endregion

        #region Constructors

        public GraphViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            CurrentAmplificationPlotTypeSelection = AmplificationPlotType.NormalizedFluorescence;
            CurrentRoxAmplificationPlotTypeSelection = RoxAmplificationPlotType.NormalizedFluorescence;
            CurrentScaleSelection = GraphInfo.GraphScaleSystem.Linear;
            CurrentRqPlotTypeSelection = GraphInfo.GraphType.RqSample;
            CurrentMeltPlotTypeSelection = GraphInfo.GraphType.MeltData;
            CurrentResultMeltPlotTypeSelection = GraphInfo.GraphType.NormalizedMeltingCurve;
            IsNotSingleReadGt = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when rows are selected on the graph (<see cref="SelectedRows"/> set through its binding), so that
        /// the well tables follow; not for <see cref="SelectRows"/>.
        /// </summary>
        public event EventHandler<RowsChangedEventArgs> RowSelectionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// True while the view model changes a selection itself, so that views do not take it for the user's.
        /// </summary>
        public static bool SelectionChanging { get; private set; }

        /// <summary>
        /// While false (until the window has rendered), no GraphInfo is built.
        /// </summary>
        public bool CanRender
        {
            get { return _canRender; }
            set { _canRender = value; }
        }

        public GraphInfo GraphInfo
        {
            get { return _graphInfo; }
            private set
            {
                _graphInfo = value;
                RaisePropertyChanged(() => GraphInfo);
            }
        }

        public GraphInfo.GraphType CurrentGraphType
        {
            get { return _currentGraphType; }
        }

        public ColorBy CurrentColorSelection
        {
            get { return _currentColorSelection; }
            set
            {
                _currentColorSelection = value;
                RaisePropertyChanged(() => CurrentColorSelection);
                Update();
            }
        }

        /// <summary>Amplification plot without ROX: R or ΔR.</summary>
        public AmplificationPlotType CurrentAmplificationPlotTypeSelection { get; set; }

        /// <summary>Amplification plot with ROX: Rn or ΔRn.</summary>
        public RoxAmplificationPlotType CurrentRoxAmplificationPlotTypeSelection { get; set; }

        /// <summary>Linear or logarithmic Y axis of the amplification and RQ graphs.</summary>
        public GraphInfo.GraphScaleSystem CurrentScaleSelection { get; set; }

        /// <summary>RqSample or RqAssay.</summary>
        public GraphInfo.GraphType CurrentRqPlotTypeSelection { get; set; }

        /// <summary>MeltData (derivative) or ComponentMeltData.</summary>
        public GraphInfo.GraphType CurrentMeltPlotTypeSelection { get; set; }

        /// <summary>NormalizedMeltingCurve or DifferenceMeltingCurve.</summary>
        public GraphInfo.GraphType CurrentResultMeltPlotTypeSelection { get; set; }

        public bool IsNotSingleReadGt { get; set; }

        /// <summary>
        /// Ids of the well slots selected on the graph; setting it raises RowSelectionChanged.
        /// </summary>
        public ObservableCollection<int> SelectedRows
        {
            get { return _selectedRows; }
            set
            {
                _selectedRows = value ?? new ObservableCollection<int>();
                RaisePropertyChanged(() => SelectedRows);
                var handler = RowSelectionChanged;
                if (handler != null)
                {
                    handler(this, new RowsChangedEventArgs { Rows = _selectedRows });
                }
            }
        }

        /// <summary>
        /// The rows drawn by the current graph.
        /// </summary>
        public IEnumerable<RowData> ActiveRows
        {
            get { return _activeRows; }
            private set
            {
                _activeRows = value;
                RaisePropertyChanged(() => ActiveRows);
            }
        }

        /// <summary>
        /// Id of the highlighted well slot, -1 for none.
        /// </summary>
        public int HighlightedRow
        {
            get { return _highlightedRow; }
            set
            {
                _highlightedRow = value;
                RaisePropertyChanged(() => HighlightedRow);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Selects the rows of these well slot ids on the graph (from the well table); raises no RowSelectionChanged.
        /// </summary>
        public void SelectRows(ObservableCollection<int> wellSlotIds)
        {
            SelectionChanging = true;
            try
            {
                _selectedRows = wellSlotIds ?? new ObservableCollection<int>();
                RaisePropertyChanged(() => SelectedRows);
            }
            finally
            {
                SelectionChanging = false;
            }
        }

        public WellRow GetWellRowByID(int wellSlotId)
        {
            var study = _mainViewModel.Study;
            return study == null ? null : study.WellRows.FirstOrDefault(row => row.WellSlot.Id == wellSlotId);
        }

        public void SetCurrentGraphType(GraphInfo.GraphType graphType)
        {
            _currentGraphType = graphType;
            Update();
        }

        public void SetAmplificationPlotAndGraphType()
        {
            var study = _mainViewModel.Study;
            bool isDeltaR = study != null && study.HasRoxNormalization
                                ? CurrentRoxAmplificationPlotTypeSelection == RoxAmplificationPlotType.NormalizedFluorescence
                                : CurrentAmplificationPlotTypeSelection == AmplificationPlotType.NormalizedFluorescence;
            SetCurrentGraphType(isDeltaR ? GraphInfo.GraphType.AmplificationPlotDeltaR : GraphInfo.GraphType.AmplificationPlotR);
        }

        public void SetMeltPlotType()
        {
            SetCurrentGraphType(CurrentMeltPlotTypeSelection);
        }

        public void SetDerivativeMeltPlotType()
        {
            SetCurrentGraphType(_mainViewModel.GraphViewModel.CurrentResultMeltPlotTypeSelection);
        }

        public void SetRqPlotAndGraphType()
        {
            SetCurrentGraphType(CurrentRqPlotTypeSelection);
        }

        public void SetClusterPlotType()
        {
            SetCurrentGraphType(GraphInfo.GraphType.ClusterPlot);
        }

        /// <summary>
        /// Builds the GraphInfo of the current graph type from the study as it is now.
        /// </summary>
        public void Update()
        {
            if (!_canRender)
            {
                return;
            }

            var study = _mainViewModel.Study;
            var info = new GraphInfo(_currentGraphType, study != null && study.HasRoxNormalization);
            if (study != null && !study.IsEmpty && _currentGraphType != GraphInfo.GraphType.Blank)
            {
                info.ScaleSystem = IsScalable(_currentGraphType) ? CurrentScaleSelection : GraphInfo.GraphScaleSystem.Linear;
                info.PlotableItem = GetPlotableItem(study, _currentGraphType);
                if (_currentGraphType == GraphInfo.GraphType.ClusterPlot)
                {
                    info.ClusterControls = study.ControlTypes;
                }
            }

            GraphInfo = info;
        }

        /// <summary>
        /// Updates the melt result graph (normalized or difference curves) to the melt result selection of the
        /// main graph; other graphs are left as they are.
        /// </summary>
        public void Update2()
        {
            if (_currentGraphType == GraphInfo.GraphType.NormalizedMeltingCurve
                || _currentGraphType == GraphInfo.GraphType.DifferenceMeltingCurve)
            {
                SetDerivativeMeltPlotType();
            }
        }

        /// <summary>
        /// Draws the current graph anew at its full extent.
        /// </summary>
        public void UndoZoom()
        {
            Update();
        }

        /// <summary>
        /// The graphs whose "Graph type" combo chooses a linear or logarithmic Y axis.
        /// </summary>
        private static bool IsScalable(GraphInfo.GraphType graphType)
        {
            return graphType == GraphInfo.GraphType.AmplificationPlotR || graphType == GraphInfo.GraphType.AmplificationPlotDeltaR
                   || graphType == GraphInfo.GraphType.RqSample || graphType == GraphInfo.GraphType.RqAssay;
        }

        private object GetPlotableItem(Study study, GraphInfo.GraphType graphType)
        {
            switch (graphType)
            {
                case GraphInfo.GraphType.Result:
                    var standardCurves = study.Analysis as IEnumerable<StandardCurveAnalysis>;
                    return standardCurves != null && standardCurves.Any() ? standardCurves.ToList() : "No standard curve to display.";
                case GraphInfo.GraphType.RqSample:
                case GraphInfo.GraphType.RqAssay:
                    return (object)(study.Analysis as RelativeQuantityAnalysis) ?? "No relative quantity result to display.";
            }

            var rows = GetFilteredRows(study)
                .Select(row => GetRowData(row, graphType))
                .Where(rowData => rowData != null && rowData.Fluorescences != null)
                .ToList();
            foreach (var rowData in rows)
            {
                rowData.SetColorBy(CurrentColorSelection);
            }

            ActiveRows = rows;
            return rows;
        }

        /// <summary>
        /// The study's well rows of the selected assays, samples and experiments that are not excluded.
        /// </summary>
        private IEnumerable<WellRow> GetFilteredRows(Study study)
        {
            return study.WellRows.Where(row => !row.WellSlot.Well.Excluded
                                               && study.Assays.Any(assay => assay.IsSelected && assay.Name == row.WellSlot.Assay.Name)
                                               && (row.WellSlot.Well.Sample == null || row.WellSlot.Well.Sample.IsSelected)
                                               && study.AllExperiments.Any(experiment => experiment.IsSelected && experiment.Name == row.ExperimentName));
        }

        private static RowData GetRowData(WellRow row, GraphInfo.GraphType graphType)
        {
            switch (graphType)
            {
                case GraphInfo.GraphType.ComponentData:
                case GraphInfo.GraphType.RawData:
                    return row.ComponentPcrData;
                case GraphInfo.GraphType.ComponentMeltData:
                    return row.ComponentPcrMeltData;
                case GraphInfo.GraphType.AmplificationPlotR:
                    return row.AmplificationRnData;
                case GraphInfo.GraphType.AmplificationPlotDeltaR:
                case GraphInfo.GraphType.ClusterPlot:
                    return row.AmplificationDeltaRnData;
                case GraphInfo.GraphType.MeltData:
                    return row.MeltCurveData;
                case GraphInfo.GraphType.NormalizedMeltingCurve:
                    return row.NormalizedMeltData;
                case GraphInfo.GraphType.DifferenceMeltingCurve:
                    return row.DifferenceMeltData;
                default:
                    return null;
            }
        }

        #endregion
    }
}

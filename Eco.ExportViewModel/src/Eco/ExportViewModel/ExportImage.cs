using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Eco.Common;
using Eco.Model.Analysis;
using Eco.ViewModel;
using EcoGraphLibrary;

namespace Eco.ExportViewModel
{
    /// <summary>
    /// Saves a picture (".png") of each graph the options choose, drawn as the graph view draws it.
    /// </summary>
    public class ExportImage : ExportBase
    {
        private const int PictureWidth = 900;

        private const int PictureHeight = 600;

        private readonly MainViewModel _mainViewModel;

        /// <summary>
        /// Loads the study's well data, as the Excel export does.
        /// </summary>
        public ExportImage(MainViewModel mainViewModel, ExportOptions exportOptions)
        {
            _mainViewModel = mainViewModel;
            _studyViewModel = mainViewModel.StudyViewModel;
            _study = mainViewModel.Study;
            _options = exportOptions;
            _fileExtension = ".png";
            _study.LoadWellDataFromExperiments();
        }

        /// <summary>
        /// Writes one picture per chosen graph, named after the export file name and the graph
        /// title, and returns the folder that holds them. Nothing is written for an empty study or
        /// a folder that does not exist. No viewer is started afterwards.
        /// </summary>
        public override string Export(IDialogService dialogService, bool launchViewerProcess = true)
        {
            if (!CanExport(dialogService))
            {
                return string.Empty;
            }

            string directory = ((dialogService != null) ? _options.ExportDirectory : Path.GetTempPath());
            SavePictures(directory);
            return directory;
        }

        /// <summary>
        /// Saves the pictures into the folder and returns each graph's title with its file, in
        /// the order of the options. A graph with nothing to plot is left out.
        /// </summary>
        internal IList<KeyValuePair<string, string>> SavePictures(string directory)
        {
            var pictures = new List<KeyValuePair<string, string>>();
            // A graph view model of its own, so the graph shown in the main window stays as it is.
            var graphViewModel = new GraphViewModel(_mainViewModel);
            foreach (GraphInfo.GraphType graphType in GetChosenGraphTypes(graphViewModel))
            {
                graphViewModel.SetCurrentGraphType(graphType);
                GraphInfo graphInfo = graphViewModel.GraphInfo;
                if (graphInfo.PlotableItem == null)
                {
                    continue;
                }
                string path = Path.Combine(directory, _options.ExportFileName + " - " + graphInfo.GraphTitle + _fileExtension);
                SavePicture(graphInfo, path);
                pictures.Add(new KeyValuePair<string, string>(graphInfo.GraphTitle, path));
            }
            return pictures;
        }

        /// <summary>
        /// The graphs of the chosen data: raw, component, component melt, amplification, derivative
        /// melt, normalized and difference melt, then the result graph of the study type.
        /// </summary>
        private IList<GraphInfo.GraphType> GetChosenGraphTypes(GraphViewModel graphViewModel)
        {
            var graphTypes = new List<GraphInfo.GraphType>();
            if (_options.IncludeRawData)
            {
                graphTypes.Add(GraphInfo.GraphType.RawData);
            }
            if (_options.IncludeCompData)
            {
                graphTypes.Add(GraphInfo.GraphType.ComponentData);
            }
            if (_options.IncludeCompMeltData)
            {
                graphTypes.Add(GraphInfo.GraphType.ComponentMeltData);
            }
            if (_options.IncludeAmpData)
            {
                graphTypes.Add(GraphInfo.GraphType.AmplificationPlotDeltaR);
            }
            if (_options.IncludeMeltData)
            {
                graphTypes.Add(GraphInfo.GraphType.MeltData);
            }
            if (_options.IncludeNormMeltData)
            {
                graphTypes.Add(GraphInfo.GraphType.NormalizedMeltingCurve);
            }
            if (_options.IncludeDiffMeltData)
            {
                graphTypes.Add(GraphInfo.GraphType.DifferenceMeltingCurve);
            }
            if (_options.IncludeResultsTable)
            {
                GraphInfo.GraphType resultGraphType = GraphInfo.GraphType.Blank;
                if (_study.IsStdCurve)
                {
                    resultGraphType = GraphInfo.GraphType.Result;
                }
                else if (_study.IsRq)
                {
                    resultGraphType = graphViewModel.CurrentRqPlotTypeSelection;
                }
                else if (_study.IsHrm)
                {
                    resultGraphType = graphViewModel.CurrentResultMeltPlotTypeSelection;
                }
                else if (_study.IsGenotyping)
                {
                    resultGraphType = GraphInfo.GraphType.ClusterPlot;
                }
                // An HRM result graph may already be there as a chosen melt graph.
                if (resultGraphType != GraphInfo.GraphType.Blank && !graphTypes.Contains(resultGraphType))
                {
                    graphTypes.Add(resultGraphType);
                }
            }
            return graphTypes;
        }

        /// <summary>
        /// Draws the graph into a graph control of its own and saves what the chart shows. RQ
        /// results are drawn on the Pego chart, everything else on the Pesgo.
        /// </summary>
        private void SavePicture(GraphInfo graphInfo, string path)
        {
            var graph = new EcoGraph { AnalysisSetting = _study.AnalysisSetting };
            graph.GraphInfo = graphInfo;
            Control chart = (graphInfo.PlotableItem is RelativeQuantityAnalysis) ? graph.Pego : graph.Pesgo;
            chart.Size = new Size(PictureWidth, PictureHeight);
            using (Bitmap bitmap = new Bitmap(PictureWidth, PictureHeight))
            {
                chart.DrawToBitmap(bitmap, new Rectangle(0, 0, PictureWidth, PictureHeight));
                bitmap.Save(path, ImageFormat.Png);
            }
        }
    }
}

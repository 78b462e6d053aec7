/*
 * Writes a study's data as a SpreadsheetML workbook. GatherData first fills a DataSet with one
 * DataTable per selected export option, and Export then turns each table into a worksheet: a
 * shared study header followed by that table's body. While gathering, it also records per
 * experiment and table the melt temperatures, the column count to print and the largest cycle
 * count. The writers read these back, so the tables must be gathered before any body is written.
 * Some tables are written one experiment at a time. The normalized and difference melt tables
 * embed marker rows that tell the writer where each cycle-header block starts and how it is
 * numbered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Eco.Common;
using Eco.Model;
using Eco.Model.Analysis;
using log4net;
using Microsoft.Win32;
using Enums = Lorroza.Enumerations;
using Eco.ViewModel;

namespace Eco.ExportViewModel
{
	/// <summary>
	/// Sheets and cells are written as raw XML text through a StreamWriter. Text taken from strings
	/// and DataTables is XML-escaped with SecurityElement.Escape, and numbers are formatted with
	/// the invariant culture so a decimal comma never reaches a Number cell.
	/// </summary>
	public class ExportExcel : ExportBase
	{
		/// <summary>
		/// Bold maps to ss:StyleID="1", the only style declared in the workbook's Styles block;
		/// None writes no style attribute.
		/// </summary>
		private enum StyleType
		{
			None,
			Bold
		}

		/// <summary>
		/// Well rows sharing a fluorescence count, keyed by experiment name and well name.
		/// </summary>
		private class WellRowCollection : SortedDictionary<string, WellRowData>
		{
			/// <summary>
			/// Point count shared by every entry; it equals the key under which GetSortedCycles
			/// stores the collection.
			/// </summary>
			public int NumFluorescences { get; set; }

			public WellRowCollection(int numFluorescences)
			{
				NumFluorescences = numFluorescences;
			}
		}

		/// <summary>
		/// Pairs a well row with the melt curve chosen for the sheet (normalized or difference) and
		/// the offset used to number that curve's cycle columns.
		/// </summary>
		private class WellRowData
		{
			public WellRow WellRow { get; set; }

			public RowData RowData { get; set; }

			/// <summary>
			/// Added to the 1-based point index when cycle headers are labelled, so an offset of 25
			/// makes the first column "Cycle 26".
			/// </summary>
			public int CycleOffset { get; set; }

			public int NumFluorescences
			{
				get
				{
					return RowData.Fluorescences.Length;
				}
			}

			/// <summary>
			/// The tab keeps the experiment part and the well part apart, so experiment "A" with
			/// well "B1" and experiment "AB" with well "1" give different keys ("A\tB1" and
			/// "AB\t1").
			/// </summary>
			public string SortableKey
			{
				get
				{
					return WellRow.ExperimentName + "\t" + WellRow.Name;
				}
			}

			public WellRowData(WellRow wellRow, RowData rowData, int cycleOffset)
			{
				WellRow = wellRow;
				RowData = rowData;
				CycleOffset = cycleOffset;
			}
		}

		/// <summary>
		/// Receives the same messages that are shown in dialogs when Excel cannot open the file or
		/// the column warning is raised.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(typeof(ExportExcel));

		private const string EstimatedProgramLength = "Estimated Program Length";

		private const string ActualProgramLength = "Total Program Length";

		private const string TotalCycleCount = "Total Cycle Count";

		private const string ExcelApplication = "Excel.Application";

		private const int MagnitudeCompensator = 10;

		private const string ColumnHeaderIndicator = "xx_NewColumn_xx";

		/// <summary>
		/// Largest point count seen by AddCycleColumnHeader across all tables;
		/// CheckForExcel2003MaxColumn compares it with its limit. It counts cycle columns only, not
		/// the leading text columns.
		/// </summary>
		private int _highestColumnCount;

		/// <summary>
		/// Cache behind ThermalCycleSortedExperiments; null until first use.
		/// </summary>
		private IEnumerable<Experiment> _sortedExperiments;

		/// <summary>
		/// Maps experiment name plus table name to the number of columns to print for that
		/// experiment: its point count plus the four leading columns. The first row with data
		/// decides the value. For example, an experiment with 60 melt points gets 64, so
		/// GetColumnCount stops before the extra cycle columns added for a longer experiment.
		/// </summary>
		private readonly Dictionary<string, int> _columnsTable = new Dictionary<string, int>();

		/// <summary>
		/// Maps experiment name plus table name to the x-values (Xticks) of the first curve stored
		/// for that pair; WriteMeltTemperature prints them above the data. Entries are only added,
		/// never replaced or removed, so they last for the life of the instance.
		/// </summary>
		private readonly Dictionary<string, double[]> _temperatureTable = new Dictionary<string, double[]>();

		/// <summary>
		/// LoadWellDataFromExperiments runs here so the well rows, raw data and curves are in place
		/// before GatherData reads them. Seven decimal places is the rounding used for every
		/// fluorescence value and for R².
		/// </summary>
		public ExportExcel(StudyViewModel studyViewModel, ExportOptions exportOptions)
		{
			_studyViewModel = studyViewModel;
			_study = _studyViewModel.Study;
			_options = exportOptions;
			_decimalPlaces = 7;
			_fileExtension = ".xml";
			_study.LoadWellDataFromExperiments();
		}

		/// <summary>
		/// Returns the written path, or an empty string when the study is empty or
		/// ValidateExportPath rejects the target. Every table that GatherData returns becomes one
		/// worksheet named after the table, whose rows are the study header followed by that
		/// table's body.
		/// </summary>
		public override string Export(IDialogService dialogService, bool launchViewerProcess = true)
		{
			if (_study.IsEmpty)
			{
				return string.Empty;
			}

			if (!ValidateExportPath(dialogService))
			{
				return string.Empty;
			}
			// With a dialog service the file goes to the full export path; without one it goes to
			// the temporary export path.
			string path = (dialogService != null) ? FullExportPath : TempExportPath;
			// The second argument is false, so an existing file at the path is overwritten rather
			// than appended to.
			using (StreamWriter streamWriter = new StreamWriter(path, false))
			{
				streamWriter.WriteLine("<?xml version=\"1.0\"?>\r\n<?mso-application progid=\"Excel.Sheet\"?>\r\n<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\"\r\n xmlns:o=\"urn:schemas-microsoft-com:office:office\"\r\n xmlns:x=\"urn:schemas-microsoft-com:office:excel\"\r\n xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"\r\n xmlns:html=\"http://www.w3.org/TR/REC-html40\">");
				// Declares style ID 1 as bold; every bold header row and bold cell below refers to
				// this ID.
				streamWriter.WriteLine("<ss:Styles>\r\n\t\t\t\t\t\t\t\t\t    <ss:Style ss:ID=\"1\">\r\n\t\t\t\t\t\t\t\t\t       <ss:Font ss:Bold=\"1\"/>\r\n\t\t\t\t\t\t\t\t\t    </ss:Style>\r\n\t\t\t\t\t\t\t\t\t</ss:Styles>");
				// Gathering must come before the sheet loop: it fills _temperatureTable,
				// _columnsTable and _highestColumnCount, which the body writers and the Excel
				// launch read.
				DataSet dataSet = GatherData();
				foreach (DataTable table in dataSet.Tables)
				{
					streamWriter.WriteLine($"<Worksheet ss:Name=\"{table.TableName}\">");
					streamWriter.WriteLine("<Table>");
					// Every worksheet repeats the same study and experiment header before its own
					// content.
					WriteHeaderInfo(streamWriter, _studyViewModel.StudyName);
					WriteEntireBody(streamWriter, table);
					streamWriter.WriteLine("</Table>");
					streamWriter.WriteLine("</Worksheet>");
				}
				streamWriter.WriteLine("</Workbook>");
				streamWriter.Close();
			}
			// Launching happens after the using block has disposed the writer, so the file is
			// complete on disk when Excel is started.
			if (launchViewerProcess)
			{
				LauchExcel(FullExportPath, dialogService);
			}
			return path;
		}

		/// <summary>
		/// Appends two label/value rows after an experiment's thermal profile steps. The cycle
		/// count sums NumberOfCycles over PCR stages only: a PCR stage of 40 cycles, a PCR stage of
		/// 5 and a hold stage give 45. First throws if the name matches no experiment, so
		/// experimentName must be one of the study's experiments, as it is when it comes from
		/// ThermalCycleSortedExperiments.
		/// </summary>
		private void WriteProgramLengthAndCycle(StreamWriter stream, string experimentName)
		{
			Experiment experiment = _study.AllExperiments.First(item => item.Name == experimentName);
			stream.WriteLine("<Row>");
			WriteCell(stream, "String", "Total Program Length");
			WriteCell(stream, "String", GetProgramLength(experiment));
			stream.WriteLine("</Row>");
			stream.WriteLine("<Row>");
			WriteCell(stream, "String", "Total Cycle Count");
			int pcrCycleCount = experiment.PlateLayout.ThermalProfileStages.Where(stage => stage.StageType == Enums.enumStageType.PCR).Sum(stage => stage.NumberOfCycles);
			WriteCell(stream, "Number", pcrCycleCount.ToString());
			stream.WriteLine("</Row>");
		}

		/// <summary>
		/// Returns "N/A" for a run with no finish time (FinishRun left at DateTime.MinValue).
		/// Otherwise it joins the nonzero hour, minute and second parts of FinishRun minus
		/// StartRun: 1 h 0 min 5 s gives "1 Hour 5 Seconds", because Pluralize drops the zero
		/// minutes.
		/// </summary>
		protected string GetProgramLength(Experiment experiment)
		{
			if (experiment.FinishRun == DateTime.MinValue)
			{
				return "N/A";
			}
			TimeSpan timeSpan = experiment.FinishRun.Subtract(experiment.StartRun);
			return string.Format("{0}{1}{2}", Pluralize(timeSpan.Hours, "Hour", prefixSpace: false), Pluralize(timeSpan.Minutes, "Minute"), Pluralize(timeSpan.Seconds, "Second"));
		}

		/// <summary>
		/// Returns an empty string for zero. Otherwise it returns the value, the unit and an "s"
		/// for values above 1, with a leading space unless prefixSpace is false: (2, "Minute")
		/// gives " 2 Minutes" and (1, "Hour", false) gives "1 Hour".
		/// </summary>
		private string Pluralize(int value, string singular, bool prefixSpace = true)
		{
			if (value == 0)
			{
				return string.Empty;
			}
			return $"{((!prefixSpace) ? string.Empty : " ")}{value} {singular}{((value > 1) ? "s" : string.Empty)}";
		}

		/// <summary>
		/// Tables accepted by CanWriteExperimentIndividually are written as one block per
		/// experiment, in ThermalCycleSortedExperiments order, each followed by a blank row. Every
		/// other table is written once, with all experiments' rows together.
		/// </summary>
		private void WriteEntireBody(StreamWriter stream, DataTable table)
		{
			if (CanWriteExperimentIndividually(table))
			{
				// The HRM reference table is written once above all experiment blocks of the
				// difference melt sheet; WriteHrmReferenceData itself returns at once for non-HRM
				// studies.
				if (table.TableName == DifferenceMeltData)
				{
					WriteHrmReferenceData(stream);
				}
				foreach (Experiment thermalCycleSortedExperiment in ThermalCycleSortedExperiments)
				{
					WriteSubBody(stream, table, thermalCycleSortedExperiment.Name);
					stream.WriteLine("<Row/>");
				}
				return;
			}
			WriteSubBody(stream, table);
		}

		/// <summary>
		/// Writes one block: a bold experiment title when a name is given, the pre-data rows, the
		/// data, then the post-data rows. The normalized and difference melt tables go through
		/// WriteHrmContent, which reads the marker rows. Every other table gets a header row of
		/// column names and plain rows.
		/// </summary>
		private void WriteSubBody(StreamWriter stream, DataTable table, string experimentName = null)
		{
			if (!string.IsNullOrEmpty(experimentName))
			{
				stream.WriteLine("<Row ss:StyleID=\"1\">");
				WriteCell(stream, experimentName);
				stream.WriteLine("</Row>");
			}
			WritePreDataContent(stream, table, experimentName);
			if (table.TableName == NormalizedMeltData || table.TableName == DifferenceMeltData)
			{
				WriteHrmContent(stream, table, experimentName);
			}
			else
			{
				WriteHeaderColumns(stream, table, experimentName);
				WriteContent(stream, table, experimentName);
			}
			WritePostDataContent(stream, table, experimentName);
		}

		/// <summary>
		/// Chooses what goes above the data by table name. Melt tables print their saved
		/// temperatures under the key experimentName plus table name, the same key
		/// SaveMeltTemperatures used during gathering. The results sheet gets the analysis
		/// summaries instead, and each of these writes nothing when the study type does not apply.
		/// </summary>
		private void WritePreDataContent(StreamWriter stream, DataTable table, string experimentName)
		{
			string tableName = table.TableName;
			if (tableName == RawMeltData || tableName == ComponentMeltData || tableName == MeltDerivData)
			{
				WriteMeltTemperature(stream, experimentName + table.TableName);
			}
			else if (tableName == NormalizedMeltData || tableName == DifferenceMeltData)
			{
				// For HRM studies the normalized and difference sheets print no temperature row.
				if (!_study.IsHrm)
				{
					WriteMeltTemperature(stream, experimentName + table.TableName);
				}
			}
			else if (tableName == Result)
			{
				WriteStandardCurveData(stream);
				WriteRqReferenceData(stream);
				WriteRqSettings(stream);
				WriteHrmReferenceData(stream);
			}
		}

		/// <summary>
		/// Only the thermal profile sheet has trailing rows; for other tables this writes nothing.
		/// </summary>
		private void WritePostDataContent(StreamWriter stream, DataTable table, string experimentName)
		{
			if (table.TableName == ThermalProfile)
			{
				WriteProgramLengthAndCycle(stream, experimentName);
			}
		}

		/// <summary>
		/// Writes one summary row per standard curve analysis under a bold header, then a blank
		/// row. It writes nothing when the study is not a standard curve study or has no analyses.
		/// </summary>
		private void WriteStandardCurveData(StreamWriter stream)
		{
			if (!_study.IsStdCurve)
			{
				return;
			}
			IEnumerable<StandardCurveAnalysis> analyses = StandardCurveAnalysis.AnalyzeStudy(_study);
			if (!analyses.Any())
			{
				return;
			}
			stream.WriteLine("<Row ss:StyleID=\"1\">");
			WriteCell(stream, "String", ExportBase.Column.AssayName.GetText());
			WriteCell(stream, "String", ExportBase.Column.QuantityUnit.GetText());
			WriteCell(stream, "String", ExportBase.Column.Efficiency.GetText());
			WriteCell(stream, "String", ExportBase.Column.Error.GetText());
			WriteCell(stream, "String", ExportBase.Column.Equation.GetText());
			WriteCell(stream, "String", ExportBase.Column.R2.GetText());
			stream.WriteLine("</Row>");
			foreach (StandardCurveAnalysis item in analyses)
			{
				stream.WriteLine("<Row>");
				WriteCell(stream, "String", item.Setting.Name);
				WriteCell(stream, "String", item.Setting.QuantityUnit);
				// A new validator is built for each analysis row. When its message type is
				// CanContinue, or the efficiency is negative, efficiency, error and R² show as N/A
				// through WriteCellDouble and the equation shows as the text N/A.
				AnalysisValidator analysisValidator = new AnalysisValidator(_study);
				if (analysisValidator.Message.Type == AnalysisValidatorMessage.AnalysisValidationType.CanContinue || item.StandardCurve.Efficiency < 0.0)
				{
					WriteCellDouble(stream, double.NaN);
					WriteCellDouble(stream, double.NaN);
					WriteCell(stream, "String", "N/A");
					WriteCellDouble(stream, double.NaN);
				}
				else
				{
					// Efficiency and its error are scaled to percent and rounded to two places:
					// 0.98347 gives 98.35.
					WriteCellDouble(stream, Math.Round(item.StandardCurve.Efficiency * 100.0, 2));
					WriteCellDouble(stream, Math.Round(item.StandardCurve.CalculateEfficiencyError() * 100.0, 2));
					WriteCell(stream, "String", item.StandardCurve.GetEquationString());
					// R² keeps the seven decimal places set in the constructor.
					WriteCellDouble(stream, Math.Round(item.StandardCurve.CalculateRSquared(), _decimalPlaces));
				}
				stream.WriteLine("</Row>");
			}
			stream.WriteLine("<Row/>");
		}

		/// <summary>
		/// For RQ studies, writes method, algorithm, reference assays and reference sample as
		/// label/value rows followed by a blank row; for other study types it writes nothing.
		/// </summary>
		private void WriteRqReferenceData(StreamWriter stream)
		{
			if (_study.IsRq)
			{
				WriteRow(stream, "RQ Analysis Method", _study.AnalysisSetting.RqSetting.IsSingleplexMethod ? "Singleplex" : "Multiplex");
				WriteRow(stream, "RQ Algorithm", _study.AnalysisSetting.RqSetting.RqAlgorithm.GetEnumDescription());
				WriteRqReferenceAssays(stream);
				WriteRow(stream, "Reference Sample", GetReferenceSample());
				stream.WriteLine("<Row/>");
			}
		}

		/// <summary>
		/// Lists every assay with its PCR efficiency and error. A missing value is written as 0,
		/// because GetValueOrDefault returns the default of the nullable's type.
		/// </summary>
		private void WriteRqSettings(StreamWriter stream)
		{
			if (_study.IsRq)
			{
				WriteSectionHeader(stream, ExportBase.Column.AssayName.GetText(), ExportBase.Column.PcrEfficiency.GetText(), ExportBase.Column.Error.GetText());
				foreach (Assay assay in _study.Assays)
				{
					stream.WriteLine("<Row>");
					WriteCell(stream, "String", assay.Name);
					WriteCell(stream, "Number", assay.PcrEfficiency.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
					WriteCell(stream, "Number", assay.EfficiencyError.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
					stream.WriteLine("</Row>");
				}
				stream.WriteLine("<Row/>");
			}
		}

		/// <summary>
		/// Puts the label and every reference assay name on one row, one name per cell. The label
		/// becomes plural only for two or more reference assays; with none, the row holds just the
		/// singular label.
		/// </summary>
		private void WriteRqReferenceAssays(StreamWriter stream)
		{
			stream.WriteLine("<Row>");
			WriteCell(stream, "String", (_study.Assays.Count(assay => assay.IsReference) > 1) ? "Reference Assays" : "Reference Assay");
			foreach (Assay item in _study.Assays.Where(assay => assay.IsReference))
			{
				WriteCell(stream, "String", item.Name);
			}
			stream.WriteLine("</Row>");
		}

		/// <summary>
		/// Returns the name of the first sample flagged as reference, or an empty string if none
		/// is.
		/// </summary>
		private string GetReferenceSample()
		{
			foreach (Sample item in _study.Samples.Where(sample => sample.IsReference))
			{
				return item.Name;
			}
			return string.Empty;
		}

		/// <summary>
		/// For HRM studies, lists each assay with the reference name of a matching reference well.
		/// Only the first experiment's plate is searched. A well matches when it is a reference
		/// well whose first slot holds an assay of the same name; without a match the cell reads
		/// N/A.
		/// </summary>
		private void WriteHrmReferenceData(StreamWriter stream)
		{
			if (!_study.IsHrm)
			{
				return;
			}
			stream.WriteLine("<Row ss:StyleID=\"1\">");
			WriteCell(stream, "String", ExportBase.Column.AssayName.GetText());
			WriteCell(stream, "String", ExportBase.Column.Reference.GetText());
			stream.WriteLine("</Row>");
			foreach (Assay assay in _study.Assays)
			{
				stream.WriteLine("<Row>");
				WriteCell(stream, "String", assay.Name);
				Well referenceWell = _study.AllExperiments[0].PlateLayout.Wells.FirstOrDefault(well => well.IsReference && well.WellSlots[0] != null && well.WellSlots[0].Assay != null && well.WellSlots[0].Assay.Name == assay.Name);
				WriteCell(stream, "String", referenceWell != null ? referenceWell.ReferenceName : "N/A");
				stream.WriteLine("</Row>");
			}
			stream.WriteLine("<Row/>");
		}

		/// <summary>
		/// True for the thermal profile and the five melt tables (raw, component, derivative,
		/// normalized, difference). These tables are written per experiment, their leading
		/// Experiment column is skipped on output, and GetColumnCount can trim their columns per
		/// experiment.
		/// </summary>
		private bool CanWriteExperimentIndividually(DataTable table)
		{
			if (!(table.TableName == ThermalProfile) && !(table.TableName == ComponentMeltData) && !(table.TableName == RawMeltData) && !(table.TableName == MeltDerivData) && !(table.TableName == NormalizedMeltData))
			{
				return table.TableName == DifferenceMeltData;
			}
			return true;
		}

		/// <summary>
		/// Shows the column-limit warning first. It then opens the file in Excel when the
		/// Excel.Application ProgID is available. Otherwise the user is told the file was exported
		/// but cannot be opened here, and the same text is logged.
		/// </summary>
		private void LauchExcel(string filename, IDialogService dialogService)
		{
			CheckForExcel2003MaxColumn(filename, dialogService);
			if (IsApplicationExist("Excel.Application"))
			{
				new Process
				{
					StartInfo = 
					{
						FileName = "Excel",
						Arguments = "\"" + filename + "\""
					}
				}.Start();
				return;
			}
			string message = $"{filename} has been exported, but cannot be opened on this computer.  To view file, transfer to a computer with Excel installed.";
			dialogService.ShowMessage(message, "Export Excel", DialogButton.OK, DialogImage.Error);
			_log.Error(message);
		}

		/// <summary>
		/// Builds one table per enabled option in a fixed order, which becomes the worksheet order
		/// of the workbook. Besides the returned DataSet, it fills the instance's temperature,
		/// column-count and highest-cycle state that the writers depend on. The normalized and
		/// difference melt tables take the grouped path that inserts marker rows; the other curve
		/// tables are filled row by row.
		/// </summary>
		public DataSet GatherData()
		{
			DataSet dataSet = new DataSet();
			if (_options.IncludeWellPlate)
			{
				GetWellPlateContent(dataSet);
			}
			if (_options.IncludeThermalProfile)
			{
				GetThermalProfileContent(dataSet);
			}
			if (_options.IncludeRawData)
			{
				GetDataContent(dataSet, RawDataTable);
			}
			if (_options.IncludeRawMeltData)
			{
				GetDataContent(dataSet, RawMeltDataTable);
			}
			if (_options.IncludeCompData)
			{
				GetDataContent(dataSet, ComponentDataTable);
			}
			if (_options.IncludeCompMeltData)
			{
				GetDataContent(dataSet, ComponentMeltDataTable);
			}
			if (_options.IncludeAmpData)
			{
				GetDataContent(dataSet, AmpPlotTable);
			}
			if (_options.IncludeMeltData)
			{
				GetDataContent(dataSet, MeltDerivTable);
			}
			if (_options.IncludeNormMeltData)
			{
				GetDataContentBySortedCycle(dataSet, NormMeltTable);
			}
			if (_options.IncludeDiffMeltData)
			{
				GetDataContentBySortedCycle(dataSet, DiffMeltTable);
			}
			if (_options.IncludeResultsTable)
			{
				GetResultContent(dataSet);
			}
			return dataSet;
		}

		/// <summary>
		/// Adds one row per step of every stage of every experiment. Step numbers restart at 1 in
		/// each stage. Temperatures are stored as text with two decimals (95 gives "95.00"). The
		/// hold time is cast to whole seconds before becoming a TimeSpan, so 30.7 s becomes
		/// 00:00:30.
		/// </summary>
		private void GetThermalProfileContent(DataSet dataSet)
		{
			DataTable thermalProfileTable = ThermalProfileTable;
			foreach (Experiment thermalCycleSortedExperiment in ThermalCycleSortedExperiments)
			{
				foreach (ThermalProfileStage thermalProfileStage in thermalCycleSortedExperiment.PlateLayout.ThermalProfileStages)
				{
					int stepNumber = 1;
					foreach (ThermalProfileStep thermalProfileStep in thermalProfileStage.ThermalProfileSteps)
					{
						int column = 0;
						DataRow row = thermalProfileTable.NewRow();
						row[column++] = thermalCycleSortedExperiment.Name;
						row[column++] = thermalProfileStage.Name;
						row[column++] = "Step " + stepNumber++;
						row[column++] = thermalProfileStep.Temperature.ToString("0.00");
						row[column++] = new TimeSpan(0, 0, 0, (int)thermalProfileStep.HoldTime);
						row[column] = thermalProfileStage.NumberOfCycles;
						thermalProfileTable.Rows.Add(row);
					}
				}
			}
			dataSet.Tables.Add(thermalProfileTable);
		}

		/// <summary>
		/// For each experiment and well, an empty well yields a row holding only the experiment and
		/// well names. Otherwise, each of the study's well rows for that experiment and well yields
		/// one row built by GetDataRow.
		/// </summary>
		private void GetResultContent(DataSet dataSet)
		{
			DataTable resultsTable = GetResultsTable();
			foreach (Experiment thermalCycleSortedExperiment in ThermalCycleSortedExperiments)
			{
				foreach (Well well in thermalCycleSortedExperiment.PlateLayout.Wells)
				{
					if (WriteEmptyWell(well, resultsTable, thermalCycleSortedExperiment.Name))
					{
						continue;
					}
					foreach (WellRow item in from wellRow in _study.WellRows
						where wellRow.ExperimentName == thermalCycleSortedExperiment.Name && wellRow.WellSlot.Well.Name == well.Name
						select wellRow)
					{
						DataRow dataRow = GetDataRow(well, item, resultsTable);
						resultsTable.Rows.Add(dataRow);
					}
				}
			}
			dataSet.Tables.Add(resultsTable);
		}

		/// <summary>
		/// Dispatches on study type in the same order as GetResultsTable, so the row layout matches
		/// the table's columns. Each branch casts the well row to that study type's subclass, so
		/// the study's well rows must be of that subclass or the cast throws.
		/// </summary>
		private DataRow GetDataRow(Well well, WellRow item, DataTable table)
		{
			Assay assayByName = _study.AnalysisSetting.Study.GetAssayByName(item.WellSlot.Assay.Name);
			DataRow dataRow = table.NewRow();
			if (_study.IsStdCurve)
			{
				return GetStdCurveDataRow(assayByName, well, dataRow, (StdCurveWellRow)item);
			}
			if (_study.IsRq)
			{
				return GetRqDataRow(assayByName, well, dataRow, (RqWellRow)item);
			}
			if (_study.IsHrm)
			{
				return GetHrmDataRow(assayByName, well, dataRow, (HrmWellRow)item);
			}
			if (_study.IsGenotyping)
			{
				return GetGenotypingDataRow(assayByName, well, dataRow, (GenotypingWellRow)item);
			}
			return null;
		}

		/// <summary>
		/// Each results property returns a new table named Result. The study type checks run in the
		/// same order as in GetDataRow.
		/// </summary>
		private DataTable GetResultsTable()
		{
			if (_study.IsStdCurve)
			{
				return StdCurveResultsTable;
			}
			if (_study.IsRq)
			{
				return RqResultsTable;
			}
			if (_study.IsHrm)
			{
				return HrmResultsTable;
			}
			if (_study.IsGenotyping)
			{
				return GenotypingResultsTable;
			}
			return null;
		}

		/// <summary>
		/// Column order here must match the positional writes in GetStdCurveDataRow; adding or
		/// moving a column means changing both.
		/// </summary>
		private DataTable StdCurveResultsTable
		{
			get
			{
				DataTable dataTable = new DataTable(Result);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.PlateControl);
				AddDataColumn(dataTable, ExportBase.Column.SampleName);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				AddDataColumn(dataTable, ExportBase.Column.AssayRole);
				AddDataColumn(dataTable, ExportBase.Column.Cq);
				AddDataColumn(dataTable, ExportBase.Column.CqMean);
				AddDataColumn(dataTable, ExportBase.Column.CqStdDev);
				AddDataColumn(dataTable, ExportBase.Column.Quantity);
				AddDataColumn(dataTable, ExportBase.Column.QtyMean);
				AddDataColumn(dataTable, ExportBase.Column.QtyStdDev);
				AddDataColumn(dataTable, ExportBase.Column.ThresholdSetting);
				AddDataColumn(dataTable, ExportBase.Column.CqThreshold);
				AddDataColumn(dataTable, ExportBase.Column.BaselineSetting);
				AddDataColumn(dataTable, ExportBase.Column.BaselineStart);
				AddDataColumn(dataTable, ExportBase.Column.BaselineEnd);
				AddDataColumn(dataTable, ExportBase.Column.Tm1);
				AddDataColumn(dataTable, ExportBase.Column.Tm2);
				AddDataColumn(dataTable, ExportBase.Column.Tm3);
				AddDataColumn(dataTable, ExportBase.Column.AdditionalInformation);
				return dataTable;
			}
		}

		/// <summary>
		/// Fills cells by a running index, so each write lands in the column at the same position
		/// in StdCurveResultsTable. Numeric values pass through GetFormattedValue together with the
		/// well. Threshold and baseline modes come from the assay settings as Auto or Manual.
		/// </summary>
		private DataRow GetStdCurveDataRow(Assay cqSetting, Well well, DataRow row, StdCurveWellRow item)
		{
			int column = 0;
			row[column++] = item.ExperimentName;
			row[column++] = item.Name;
			row[column++] = item.Excluded ? "Excluded" : string.Empty;
			row[column++] = item.WellSlot.IsPlateControl ? ExportBase.Column.PlateControl.GetText() : string.Empty;
			row[column++] = item.SampleName;
			row[column++] = item.WellSlot.Assay.Name;
			row[column++] = item.WellSlot.AssayRole.Name;
			row[column++] = GetFormattedValue(well, item.Cq);
			row[column++] = GetFormattedValue(well, item.CqMean);
			row[column++] = GetFormattedValue(well, item.CqStdDev);
			row[column++] = GetFormattedValue(well, item.Quantity);
			row[column++] = GetFormattedValue(well, item.QuantityMean);
			row[column++] = GetFormattedValue(well, item.QuantityStdDev);
			row[column++] = cqSetting.IsAutoThreshold ? "Auto" : "Manual";
			row[column++] = GetFormattedValue(well, item.CqThreshold);
			row[column++] = cqSetting.IsAutoBaseline ? "Auto" : "Manual";
			row[column++] = GetFormattedValue(well, item.BaselineStart);
			row[column++] = GetFormattedValue(well, item.BaselineEnd);
			row[column++] = GetFormattedValue(well, item.Tm1);
			row[column++] = GetFormattedValue(well, item.Tm2);
			row[column++] = GetFormattedValue(well, item.Tm3);
			row[column] = GetStdCurveAdditionalInfo(item);
			return row;
		}

		/// <summary>
		/// Combines the two warnings. Both flags set gives "Outside Dynamic Curve Range; Cq
		/// Variation Out of Range", only the Cq flag gives just its message, and neither gives an
		/// empty string.
		/// </summary>
		private string GetStdCurveAdditionalInfo(StdCurveWellRow item)
		{
			string rangeMessage = item.IsUnknownSampleOutOfRange ? "Outside Dynamic Curve Range" : string.Empty;
			string variationMessage = item.IsCqVariationOutOfRange ? "Cq Variation Out of Range" : string.Empty;
			string separator = string.IsNullOrEmpty(rangeMessage) ? string.Empty : "; ";
			return rangeMessage + separator + variationMessage;
		}

		/// <summary>
		/// RQ rows carry only the Cq variation warning.
		/// </summary>
		private string GetRqAdditionalInfo(WellRow item)
		{
			if (!item.IsCqVariationOutOfRange)
			{
				return string.Empty;
			}
			return "Cq Variation Out of Range";
		}

		/// <summary>
		/// Positional counterpart of GetRqDataRow; the two lists must stay in the same order.
		/// </summary>
		private DataTable RqResultsTable
		{
			get
			{
				DataTable dataTable = new DataTable(Result);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.PlateControl);
				AddDataColumn(dataTable, ExportBase.Column.SampleName);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				AddDataColumn(dataTable, ExportBase.Column.AssayRole);
				AddDataColumn(dataTable, ExportBase.Column.Cq);
				AddDataColumn(dataTable, ExportBase.Column.CqMean);
				AddDataColumn(dataTable, ExportBase.Column.CqStdDev);
				AddDataColumn(dataTable, ExportBase.Column.DeltaCq);
				AddDataColumn(dataTable, ExportBase.Column.DeltaCqMean);
				AddDataColumn(dataTable, ExportBase.Column.DeltaCqStdDev);
				AddDataColumn(dataTable, ExportBase.Column.DeltaDeltaCq);
				AddDataColumn(dataTable, ExportBase.Column.Rq);
				AddDataColumn(dataTable, ExportBase.Column.ThresholdSetting);
				AddDataColumn(dataTable, ExportBase.Column.CqThreshold);
				AddDataColumn(dataTable, ExportBase.Column.RqLowerBound);
				AddDataColumn(dataTable, ExportBase.Column.RqUpperBound);
				AddDataColumn(dataTable, ExportBase.Column.BaselineSetting);
				AddDataColumn(dataTable, ExportBase.Column.BaselineStart);
				AddDataColumn(dataTable, ExportBase.Column.BaselineEnd);
				AddDataColumn(dataTable, ExportBase.Column.Tm1);
				AddDataColumn(dataTable, ExportBase.Column.Tm2);
				AddDataColumn(dataTable, ExportBase.Column.Tm3);
				AddDataColumn(dataTable, ExportBase.Column.AdditionalInformation);
				return dataTable;
			}
		}

		/// <summary>
		/// Same layout rule as GetStdCurveDataRow, with delta Cq, delta-delta Cq, RQ and its bounds
		/// in place of the quantity columns.
		/// </summary>
		private DataRow GetRqDataRow(Assay cqSetting, Well well, DataRow row, RqWellRow item)
		{
			int column = 0;
			row[column++] = item.ExperimentName;
			row[column++] = item.Name;
			row[column++] = item.Excluded ? "Excluded" : string.Empty;
			row[column++] = item.WellSlot.IsPlateControl ? ExportBase.Column.PlateControl.GetText() : string.Empty;
			row[column++] = item.SampleName;
			row[column++] = item.WellSlot.Assay.Name;
			row[column++] = item.WellSlot.AssayRole.Name;
			row[column++] = GetFormattedValue(well, item.Cq);
			row[column++] = GetFormattedValue(well, item.CqMean);
			row[column++] = GetFormattedValue(well, item.CqStdDev);
			row[column++] = GetFormattedValue(well, item.DeltaCq);
			row[column++] = GetFormattedValue(well, item.DeltaCqMean);
			row[column++] = GetFormattedValue(well, item.DeltaCqStdDev);
			row[column++] = GetFormattedValue(well, item.DeltaDeltaCq);
			row[column++] = GetFormattedValue(well, item.Rq);
			row[column++] = cqSetting.IsAutoThreshold ? "Auto" : "Manual";
			row[column++] = GetFormattedValue(well, item.CqThreshold);
			row[column++] = GetFormattedValue(well, item.RqLowerBound);
			row[column++] = GetFormattedValue(well, item.RqUpperBound);
			row[column++] = cqSetting.IsAutoBaseline ? "Auto" : "Manual";
			row[column++] = GetFormattedValue(well, item.BaselineStart);
			row[column++] = GetFormattedValue(well, item.BaselineEnd);
			row[column++] = GetFormattedValue(well, item.Tm1);
			row[column++] = GetFormattedValue(well, item.Tm2);
			row[column++] = GetFormattedValue(well, item.Tm3);
			row[column] = GetRqAdditionalInfo(item);
			return row;
		}

		/// <summary>
		/// HRM results have no plate-control column. They add call and call method, plus the
		/// assay's pre- and post-melt ranges.
		/// </summary>
		private DataTable HrmResultsTable
		{
			get
			{
				DataTable dataTable = new DataTable(Result);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.SampleName);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				AddDataColumn(dataTable, ExportBase.Column.AssayRole);
				AddDataColumn(dataTable, ExportBase.Column.Call);
				AddDataColumn(dataTable, ExportBase.Column.CallMethod);
				AddDataColumn(dataTable, ExportBase.Column.Cq);
				AddDataColumn(dataTable, ExportBase.Column.CqMean);
				AddDataColumn(dataTable, ExportBase.Column.CqStdDev);
				AddDataColumn(dataTable, ExportBase.Column.ThresholdSetting);
				AddDataColumn(dataTable, ExportBase.Column.CqThreshold);
				AddDataColumn(dataTable, ExportBase.Column.BaselineSetting);
				AddDataColumn(dataTable, ExportBase.Column.BaselineStart);
				AddDataColumn(dataTable, ExportBase.Column.BaselineEnd);
				AddDataColumn(dataTable, ExportBase.Column.PreMeltStart);
				AddDataColumn(dataTable, ExportBase.Column.PreMeltEnd);
				AddDataColumn(dataTable, ExportBase.Column.PostMeltStart);
				AddDataColumn(dataTable, ExportBase.Column.PostMeltEnd);
				AddDataColumn(dataTable, ExportBase.Column.Tm1);
				AddDataColumn(dataTable, ExportBase.Column.Tm2);
				AddDataColumn(dataTable, ExportBase.Column.Tm3);
				AddDataColumn(dataTable, ExportBase.Column.AdditionalInformation);
				return dataTable;
			}
		}

		/// <summary>
		/// Single-read genotyping studies replace the Cq, threshold and baseline block with a
		/// single R column. GetGenotypingDataRow branches on the same flag, so the positions line
		/// up.
		/// </summary>
		private DataTable GenotypingResultsTable
		{
			get
			{
				DataTable dataTable = new DataTable(Result);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.SampleName);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				AddDataColumn(dataTable, ExportBase.Column.AlleleBase);
				AddDataColumn(dataTable, ExportBase.Column.AssayRole);
				AddDataColumn(dataTable, ExportBase.Column.Call);
				AddDataColumn(dataTable, ExportBase.Column.CallMethod);
				if (!_study.IsSingleReadGtExperimentStudy)
				{
					AddDataColumn(dataTable, ExportBase.Column.Cq);
					AddDataColumn(dataTable, ExportBase.Column.CqMean);
					AddDataColumn(dataTable, ExportBase.Column.CqStdDev);
					AddDataColumn(dataTable, ExportBase.Column.DeltaR);
					AddDataColumn(dataTable, ExportBase.Column.ThresholdSetting);
					AddDataColumn(dataTable, ExportBase.Column.CqThreshold);
					AddDataColumn(dataTable, ExportBase.Column.BaselineSetting);
					AddDataColumn(dataTable, ExportBase.Column.BaselineStart);
					AddDataColumn(dataTable, ExportBase.Column.BaselineEnd);
				}
				else
				{
					AddDataColumn(dataTable, ExportBase.Column.R);
				}
				AddDataColumn(dataTable, ExportBase.Column.AdditionalInformation);
				return dataTable;
			}
		}

		/// <summary>
		/// The pre- and post-melt values come from the assay's HRM setting rather than from the
		/// well row, so every well of one assay shows the same four values.
		/// </summary>
		private DataRow GetHrmDataRow(Assay cqSetting, Well well, DataRow row, HrmWellRow item)
		{
			int column = 0;
			row[column++] = item.ExperimentName;
			row[column++] = item.Name;
			row[column++] = item.Excluded ? "Excluded" : string.Empty;
			row[column++] = item.SampleName;
			row[column++] = item.WellSlot.Assay.Name;
			row[column++] = item.WellSlot.AssayRole.Name;
			row[column++] = item.WellSlot.CallTypeName;
			row[column++] = item.WellSlot.CallTypeMode;
			row[column++] = GetFormattedValue(well, item.Cq);
			row[column++] = GetFormattedValue(well, item.CqMean);
			row[column++] = GetFormattedValue(well, item.CqStdDev);
			row[column++] = cqSetting.IsAutoThreshold ? "Auto" : "Manual";
			row[column++] = GetFormattedValue(well, item.CqThreshold);
			row[column++] = cqSetting.IsAutoBaseline ? "Auto" : "Manual";
			row[column++] = GetFormattedValue(well, item.BaselineStart);
			row[column++] = GetFormattedValue(well, item.BaselineEnd);
			row[column++] = GetFormattedValue(well, item.WellSlot.Assay.HrmSetting.PreMeltStart);
			row[column++] = GetFormattedValue(well, item.WellSlot.Assay.HrmSetting.PreMeltEnd);
			row[column++] = GetFormattedValue(well, item.WellSlot.Assay.HrmSetting.PostMeltStart);
			row[column++] = GetFormattedValue(well, item.WellSlot.Assay.HrmSetting.PostMeltEnd);
			row[column++] = GetFormattedValue(well, item.Tm1);
			row[column++] = GetFormattedValue(well, item.Tm2);
			row[column++] = GetFormattedValue(well, item.Tm3);
			return row;
		}

		/// <summary>
		/// The assay's base is written right after the assay name, matching the position of
		/// AlleleBase in GenotypingResultsTable, and the single-read flag selects the same branch
		/// as the table.
		/// </summary>
		private DataRow GetGenotypingDataRow(Assay cqSetting, Well well, DataRow row, GenotypingWellRow wellRow)
		{
			int column = 0;
			row[column++] = wellRow.ExperimentName;
			row[column++] = wellRow.Name;
			row[column++] = wellRow.Excluded ? "Excluded" : string.Empty;
			row[column++] = wellRow.SampleName;
			row[column++] = wellRow.WellSlot.Assay.Name;
			row[column++] = wellRow.WellSlot.Assay.Base;
			row[column++] = wellRow.WellSlot.AssayRole.Name;
			row[column++] = wellRow.WellSlot.CallTypeName;
			row[column++] = wellRow.WellSlot.CallTypeMode;
			if (!_study.IsSingleReadGtExperimentStudy)
			{
				row[column++] = GetFormattedValue(well, wellRow.Cq);
				row[column++] = GetFormattedValue(well, wellRow.CqMean);
				row[column++] = GetFormattedValue(well, wellRow.CqStdDev);
				row[column++] = GetFormattedValue(well, wellRow.DeltaR);
				row[column++] = wellRow.WellSlot.Assay.IsAutoThreshold ? "Auto" : "Manual";
				row[column++] = GetFormattedValue(well, wellRow.CqThreshold);
				row[column++] = wellRow.WellSlot.Assay.IsAutoBaseline ? "Auto" : "Manual";
				row[column++] = GetFormattedValue(well, wellRow.BaselineStart);
				row[column++] = GetFormattedValue(well, wellRow.BaselineEnd);
			}
			else
			{
				row[column++] = GetFormattedValue(well, wellRow.R);
			}
			return row;
		}

		/// <summary>
		/// Columns vary with study type: plate control only outside HRM and genotyping, allele base
		/// only for genotyping, quantity only for standard curve. GetWellPlateContent tests the
		/// same conditions, so its positional writes stay aligned.
		/// </summary>
		private DataTable WellPlateTable
		{
			get
			{
				DataTable dataTable = new DataTable(PlateLayout);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				if (!_study.IsHrm && !_study.IsGenotyping)
				{
					AddDataColumn(dataTable, ExportBase.Column.PlateControl);
				}
				AddDataColumn(dataTable, ExportBase.Column.SampleName);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				if (_study.IsGenotyping)
				{
					AddDataColumn(dataTable, ExportBase.Column.AlleleBase);
				}
				AddDataColumn(dataTable, ExportBase.Column.AssayRole);
				AddDataColumn(dataTable, ExportBase.Column.Reporter);
				AddDataColumn(dataTable, ExportBase.Column.Quencher);
				if (_study.IsStdCurve)
				{
					AddDataColumn(dataTable, ExportBase.Column.Quantity);
				}
				return dataTable;
			}
		}

		/// <summary>
		/// Writes one row per well slot, so a well with two slots appears twice; empty wells get a
		/// row holding only their names.
		/// </summary>
		private void GetWellPlateContent(DataSet dataSet)
		{
			DataTable wellPlateTable = WellPlateTable;
			foreach (Experiment thermalCycleSortedExperiment in ThermalCycleSortedExperiments)
			{
				foreach (Well well in thermalCycleSortedExperiment.PlateLayout.Wells)
				{
					if (WriteEmptyWell(well, wellPlateTable, thermalCycleSortedExperiment.Name))
					{
						continue;
					}
					foreach (WellSlot wellSlot in well.WellSlots)
					{
						int column = 0;
						DataRow dataRow = wellPlateTable.NewRow();
						dataRow[column++] = thermalCycleSortedExperiment.Name;
						dataRow[column++] = well.Name;
						dataRow[column++] = well.Excluded ? "Excluded" : string.Empty;
						if (!_study.IsHrm && !_study.IsGenotyping)
						{
							dataRow[column++] = well.IsPlateControl ? "Plate Control" : string.Empty;
						}
						dataRow[column++] = (well.Sample == null) ? string.Empty : well.Sample.Name;
						dataRow[column++] = wellSlot.Assay.Name;
						if (_study.IsGenotyping)
						{
							dataRow[column++] = wellSlot.Assay.Base;
						}
						dataRow[column++] = wellSlot.AssayRole.Name;
						dataRow[column++] = wellSlot.Assay.Reporter;
						dataRow[column++] = wellSlot.Assay.Quencher;
						// Only standard wells get a quantity. For other wells in a standard curve
						// study the cell stays DBNull, which WriteContent prints as an empty cell.
						if (_study.IsStdCurve && wellSlot.AssayRole.IsStandard)
						{
							dataRow[column] = GetFormattedValue(well, wellSlot.Quantity);
						}
						wellPlateTable.Rows.Add(dataRow);
					}
				}
			}
			dataSet.Tables.Add(wellPlateTable);
		}

		/// <summary>
		/// Fills a curve table row by row for every experiment and well. One header flag is carried
		/// across all experiments and wells, so the cycle columns come from the first row that has
		/// data, and each later row writes its points by position into them. Raw and raw melt data
		/// are read for every well; the other tables skip empty wells after adding their name-only
		/// row.
		/// </summary>
		private void GetDataContent(DataSet dataSet, DataTable table)
		{
			bool cycleHeaderAdded = false;
			foreach (Experiment thermalCycleSortedExperiment in ThermalCycleSortedExperiments)
			{
				foreach (Well well in thermalCycleSortedExperiment.PlateLayout.Wells)
				{
					// The table getters build a new table on each call, so these comparisons use
					// only the name.
					if (table.TableName == RawDataTable.TableName)
					{
						cycleHeaderAdded = GetRawData(table, cycleHeaderAdded, thermalCycleSortedExperiment.Name, well.Name);
					}
					else if (table.TableName == RawMeltDataTable.TableName)
					{
						cycleHeaderAdded = GetRawMeltData(table, cycleHeaderAdded, thermalCycleSortedExperiment.Name, well.Name);
					}
					else if (!WriteEmptyWell(well, table, thermalCycleSortedExperiment.Name))
					{
						cycleHeaderAdded = CollectNonRawData(table, cycleHeaderAdded, thermalCycleSortedExperiment.Name, well.Name);
					}
				}
			}
			dataSet.Tables.Add(table);
		}

		/// <summary>
		/// Writes the normalized or difference melt rows group by group, from the largest point
		/// count to the smallest. Because the largest group comes first, the first marker row adds
		/// at least as many cycle columns as any later row needs positions.
		/// </summary>
		private void GetDataContentBySortedCycle(DataSet dataSet, DataTable table)
		{
			SortedDictionary<int, WellRowCollection> sortedCycles = GetSortedCycles(dataSet, table);
			foreach (KeyValuePair<int, WellRowCollection> cycleGroup in sortedCycles.Reverse())
			{
				// The header flag is reset for each group and each experiment in it. Each
				// therefore adds its own marker row, which its experiment's sheet reads, and any
				// cycle columns it needs.
				bool cycleHeaderAdded = false;
				string experimentName = null;
				foreach (KeyValuePair<string, WellRowData> wellEntry in cycleGroup.Value)
				{
					if (wellEntry.Value.WellRow.ExperimentName != experimentName)
					{
						experimentName = wellEntry.Value.WellRow.ExperimentName;
						cycleHeaderAdded = false;
					}
					SetDataContentBySortedCycle(table, wellEntry.Value, ref cycleHeaderAdded);
				}
			}
			dataSet.Tables.Add(table);
		}

		/// <summary>
		/// Rows without curve data, or with no points, are skipped. The first curve stored for an
		/// experiment decides its melt temperature row. GetCycleValues adds the marker row on its
		/// first call after the flag was reset.
		/// </summary>
		private void SetDataContentBySortedCycle(DataTable table, WellRowData wellRowData, ref bool cycleHeaderAdded)
		{
			int cycleOffset = wellRowData.CycleOffset;
			WellRow wellRow = wellRowData.WellRow;
			RowData rowData = wellRowData.RowData;
			if (rowData != null && rowData.Fluorescences.Any())
			{
				SaveMeltTemperatures(wellRow.ExperimentName + table.TableName, rowData.Xticks);
				int column = 0;
				DataRow dataRow = table.NewRow();
				dataRow[column++] = wellRow.ExperimentName;
				dataRow[column++] = wellRow.Name;
				dataRow[column++] = wellRow.Excluded ? "Excluded" : string.Empty;
				dataRow[column++] = wellRow.WellSlot.Assay.Name;
				cycleHeaderAdded = GetCycleValues(table, dataRow, cycleHeaderAdded, column, rowData, cycleOffset);
			}
		}

		/// <summary>
		/// Groups well rows by the point count of their normalized or difference curve, and returns
		/// null for any other table. Rows come from a cross join of experiments, non-empty wells
		/// and all well rows, filtered by experiment and well name, so they follow experiment order
		/// and then plate order. Rows whose component melt curve or selected curve is missing are
		/// left out.
		/// </summary>
		private SortedDictionary<int, WellRowCollection> GetSortedCycles(DataSet dataSet, DataTable table)
		{
			if (table.TableName != NormMeltTable.TableName && table.TableName != DiffMeltTable.TableName)
			{
				return null;
			}
			SortedDictionary<int, WellRowCollection> sortedCycles = new SortedDictionary<int, WellRowCollection>();
			RowData rowData = null;
			IEnumerable<WellRow> allWellRows = GetTotalWellRowsIncludingRox(table);
			foreach (WellRow item in from i in (from experiment in ThermalCycleSortedExperiments
				from well in experiment.PlateLayout.Wells
				where !IsEmptyWell(well)
				select new
				{
					experiment,
					well
				}).SelectMany(i => allWellRows, (i, wellRow) => new
				{
					experiment = i.experiment,
					well = i.well,
					wellRow = wellRow
				})
				where i.wellRow.ExperimentName == i.experiment.Name && i.wellRow.WellSlot.Well.Name == i.well.Name
				select i.wellRow)
			{
				if (table.TableName == NormMeltTable.TableName)
				{
					rowData = item.NormalizedMeltData;
				}
				else if (table.TableName == DiffMeltTable.TableName)
				{
					rowData = item.DifferenceMeltData;
				}
				if (item.ComponentPcrMeltData != null && rowData != null)
				{
					// The offset is ten times the gap between the first x-value of this curve and
					// that of the component melt curve, rounded: 72.5 against 70.0 gives 25, so
					// this block's headers start at Cycle 26.
					int cycleOffset = (int)Math.Round(10.0 * (rowData.Xticks[0] - item.ComponentPcrMeltData.Xticks[0]));
					WellRowData wellRowData = new WellRowData(item, rowData, cycleOffset);
					// Each point count gets its own collection the first time it is seen. Within a
					// group an experiment-and-well key may occur only once, since
					// SortedDictionary.Add throws on a repeated key.
					if (!sortedCycles.TryGetValue(wellRowData.NumFluorescences, out var cycleGroup))
					{
						cycleGroup = new WellRowCollection(wellRowData.NumFluorescences);
						sortedCycles.Add(wellRowData.NumFluorescences, cycleGroup);
					}
					// Rows within a group are ordered by experiment name, then by well name, so
					// the same well of two experiments gets two rows.
					cycleGroup.Add(wellRowData.SortableKey, wellRowData);
				}
			}
			return sortedCycles;
		}

		/// <summary>
		/// Returns the well rows for one experiment and well, with ROX rows included for the
		/// component data table.
		/// </summary>
		private List<WellRow> CollectWellRows(DataTable table, string experimentName, string wellName)
		{
			IEnumerable<WellRow> totalWellRowsIncludingRox = GetTotalWellRowsIncludingRox(table);
			return (from wellRow in totalWellRowsIncludingRox
				where wellRow.ExperimentName == experimentName && wellRow.WellSlot.Well.Name == wellName
				select wellRow).ToList();
		}

		/// <summary>
		/// A well counts as empty when it is null, has no slot list, or has zero slots.
		/// </summary>
		private bool IsEmptyWell(Well well)
		{
			if (well == null || well.WellSlots == null)
			{
				return true;
			}
			return well.WellSlots.Count == 0;
		}

		/// <summary>
		/// Adds one row per matching well row and threads the header flag through, so only the
		/// first row with data creates cycle columns.
		/// </summary>
		private bool CollectNonRawData(DataTable table, bool cycleHeaderAdded, string experimentName, string wellName)
		{
			IEnumerable<WellRow> totalWellRowsIncludingRox = GetTotalWellRowsIncludingRox(table);
			foreach (WellRow item in from wellRow in totalWellRowsIncludingRox
				where wellRow.ExperimentName == experimentName && wellRow.WellSlot.Well.Name == wellName
				select wellRow)
			{
				cycleHeaderAdded = SetDataContent(experimentName, table, cycleHeaderAdded, item);
			}
			return cycleHeaderAdded;
		}

		/// <summary>
		/// For the component data table of a study with ROX normalization, returns a copy of the
		/// well rows with the ROX rows appended, so the study's own collection is left unchanged.
		/// Otherwise it returns the study's collection itself.
		/// </summary>
		private IEnumerable<WellRow> GetTotalWellRowsIncludingRox(DataTable table)
		{
			ObservableCollection<WellRow> wellRows = _study.WellRows;
			if (table.TableName == ComponentData && _study.HasRoxNormalization)
			{
				wellRows = new ObservableCollection<WellRow>(_study.WellRows);
				foreach (WellRow roxWellRow in _study.WellTable.RoxWellRows)
				{
					wellRows.Add(roxWellRow);
				}
			}
			return wellRows;
		}

		/// <summary>
		/// Adds one row per raw data entry of the given experiment and well, labelled by the
		/// entry's channel id.
		/// </summary>
		private bool GetRawData(DataTable table, bool cycleHeaderAdded, string experimentName, string wellName)
		{
			foreach (RawData item in _study.WellTable.RawDatas.Where(rawData => rawData.Well.Experiment.Name == experimentName && rawData.Well.Name == wellName))
			{
				cycleHeaderAdded = SetRawDataContent(experimentName, table, cycleHeaderAdded, item);
			}
			return cycleHeaderAdded;
		}

		/// <summary>
		/// Same as GetRawData but over the raw melt entries, whose rows also save melt
		/// temperatures.
		/// </summary>
		private bool GetRawMeltData(DataTable table, bool cycleHeaderAdded, string experimentName, string wellName)
		{
			foreach (RawData item in _study.WellTable.RawMeltDatas.Where(rawData => rawData.Well.Experiment.Name == experimentName && rawData.Well.Name == wellName))
			{
				cycleHeaderAdded = SetRawMeltDataContent(experimentName, table, cycleHeaderAdded, item);
			}
			return cycleHeaderAdded;
		}

		/// <summary>
		/// Fills the four leading cells and picks the curve by table name. Component tables use the
		/// reporter as the fourth cell; the others use the assay name. Normalized and difference
		/// curves get the same offset formula as GetSortedCycles, and other curves get an offset of
		/// 0. The row is added only when the curve has points.
		/// </summary>
		private bool SetDataContent(string experimentName, DataTable table, bool cycleHeaderAdded, WellRow item)
		{
			int column = 0;
			int cycleOffset = 0;
			RowData rowData = null;
			DataRow dataRow = table.NewRow();
			if (table.TableName == ComponentDataTable.TableName || table.TableName == ComponentMeltDataTable.TableName)
			{
				dataRow[column++] = item.ExperimentName;
				dataRow[column++] = item.Name;
				dataRow[column++] = item.Excluded ? "Excluded" : string.Empty;
				dataRow[column++] = item.WellSlot.Assay.Reporter;
				rowData = (table.TableName == ComponentDataTable.TableName) ? item.ComponentPcrData : item.ComponentPcrMeltData;
				SaveMeltTemperatures(experimentName + table.TableName, rowData.Xticks);
			}
			else if (table.TableName == AmpPlotTable.TableName || table.TableName == MeltDerivTable.TableName || table.TableName == NormMeltTable.TableName || table.TableName == DiffMeltTable.TableName)
			{
				dataRow[column++] = item.ExperimentName;
				dataRow[column++] = item.Name;
				dataRow[column++] = item.Excluded ? "Excluded" : string.Empty;
				dataRow[column++] = item.WellSlot.Assay.Name;
				if (table.TableName == AmpPlotTable.TableName)
				{
					rowData = item.AmplificationDeltaRnData;
				}
				else if (table.TableName == MeltDerivTable.TableName)
				{
					rowData = item.MeltCurveData;
				}
				else if (table.TableName == NormMeltTable.TableName)
				{
					rowData = item.NormalizedMeltData;
					if (item.ComponentPcrMeltData != null && item.NormalizedMeltData != null)
					{
						cycleOffset = (int)Math.Round(10.0 * (item.NormalizedMeltData.Xticks[0] - item.ComponentPcrMeltData.Xticks[0]));
					}
				}
				else if (table.TableName == DiffMeltTable.TableName)
				{
					rowData = item.DifferenceMeltData;
					if (item.ComponentPcrMeltData != null && item.DifferenceMeltData != null)
					{
						cycleOffset = (int)Math.Round(10.0 * (item.DifferenceMeltData.Xticks[0] - item.ComponentPcrMeltData.Xticks[0]));
					}
				}
				if (rowData != null)
				{
					SaveMeltTemperatures(experimentName + table.TableName, rowData.Xticks);
				}
			}
			if (rowData != null && rowData.Fluorescences.Any())
			{
				cycleHeaderAdded = GetCycleValues(table, dataRow, cycleHeaderAdded, column, rowData, cycleOffset);
				// 40 points give 44; only the first row with data for each experiment and table is
				// recorded.
				if (!_columnsTable.ContainsKey(experimentName + table.TableName))
				{
					_columnsTable.Add(experimentName + table.TableName, rowData.Fluorescences.Count() + 4);
				}
			}
			return cycleHeaderAdded;
		}

		/// <summary>
		/// This saves no temperatures. The raw data sheet is written with all experiments together
		/// and prints no temperature row.
		/// </summary>
		private bool SetRawDataContent(string experimentName, DataTable table, bool cycleHeaderAdded, RawData rawData)
		{
			int column = 0;
			DataRow dataRow = table.NewRow();
			dataRow[column++] = experimentName;
			dataRow[column++] = rawData.Well.Name;
			dataRow[column++] = rawData.Well.Excluded ? "Excluded" : string.Empty;
			dataRow[column++] = rawData.ChannelId;
			if (rawData.Fluorescences.Any())
			{
				cycleHeaderAdded = GetCycleRawData(table, dataRow, cycleHeaderAdded, column, rawData);
				if (!_columnsTable.ContainsKey(experimentName + table.TableName))
				{
					_columnsTable.Add(experimentName + table.TableName, rawData.Fluorescences.Count() + 4);
				}
			}
			return cycleHeaderAdded;
		}

		/// <summary>
		/// Temperatures are saved before the point check, so an entry with no points can still
		/// supply the temperature row.
		/// </summary>
		private bool SetRawMeltDataContent(string experimentName, DataTable table, bool cycleHeaderAdded, RawData rawData)
		{
			int column = 0;
			DataRow dataRow = table.NewRow();
			dataRow[column++] = experimentName;
			dataRow[column++] = rawData.Well.Name;
			dataRow[column++] = rawData.Well.Excluded ? "Excluded" : string.Empty;
			dataRow[column++] = rawData.ChannelId;
			SaveMeltTemperatures(experimentName + table.TableName, rawData.Xticks);
			if (rawData.Fluorescences.Any())
			{
				cycleHeaderAdded = GetCycleRawData(table, dataRow, cycleHeaderAdded, column, rawData);
				if (!_columnsTable.ContainsKey(experimentName + table.TableName))
				{
					_columnsTable.Add(experimentName + table.TableName, rawData.Fluorescences.Count() + 4);
				}
			}
			return cycleHeaderAdded;
		}

		/// <summary>
		/// Adds numeric columns named Cycle offset+1 through offset+cycles, skipping names that
		/// already exist, so repeated calls only widen the table. For the normalized and difference
		/// tables it also appends a marker row: experiment name, marker text, point count and
		/// offset, the last two as text in string columns. WriteHrmContent later parses this row.
		/// Returns whether any points were counted, and records the largest count for the Excel
		/// check.
		/// </summary>
		private bool AddCycleColumnHeader(DataTable table, string experimentName, int cycles, int cycleOffset = 0)
		{
			for (int i = 1; i <= cycles; i++)
			{
				string columnName = "Cycle " + (cycleOffset + i);
				if (!table.Columns.Contains(columnName))
				{
					table.Columns.Add(columnName, typeof(double));
				}
			}
			if (table.TableName == NormMeltTable.TableName || table.TableName == DiffMeltTable.TableName)
			{
				int column = 0;
				DataRow dataRow = table.NewRow();
				dataRow[column++] = experimentName;
				// This literal equals ColumnHeaderIndicator, and WriteHrmContent compares against
				// the same text.
				dataRow[column++] = "xx_NewColumn_xx";
				dataRow[column++] = cycles.ToString();
				dataRow[column] = cycleOffset.ToString();
				table.Rows.Add(dataRow);
			}
			_highestColumnCount = Math.Max(_highestColumnCount, cycles);
			return cycles > 0;
		}

		/// <summary>
		/// Column order matches the six positional writes in GetThermalProfileContent.
		/// </summary>
		private DataTable ThermalProfileTable
		{
			get
			{
				DataTable dataTable = new DataTable(ThermalProfile);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Stage);
				AddDataColumn(dataTable, ExportBase.Column.Step);
				AddDataColumn(dataTable, ExportBase.Column.Temperature);
				AddDataColumn(dataTable, ExportBase.Column.Duration);
				AddDataColumn(dataTable, ExportBase.Column.Cycles);
				return dataTable;
			}
		}

		/// <summary>
		/// Curve tables start with four text columns. Cycle columns are appended while gathering,
		/// so point values start at index 4.
		/// </summary>
		private DataTable ComponentDataTable
		{
			get
			{
				DataTable dataTable = new DataTable(ComponentData);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.Reporter);
				return dataTable;
			}
		}

		private DataTable ComponentMeltDataTable
		{
			get
			{
				DataTable dataTable = new DataTable(ComponentMeltData);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.Reporter);
				return dataTable;
			}
		}

		/// <summary>
		/// The fourth column holds the channel id where the other curve tables hold a reporter or
		/// an assay name.
		/// </summary>
		private DataTable RawDataTable
		{
			get
			{
				DataTable dataTable = new DataTable(RawData);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.Channel);
				return dataTable;
			}
		}

		private DataTable RawMeltDataTable
		{
			get
			{
				DataTable dataTable = new DataTable(RawMeltData);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.Channel);
				return dataTable;
			}
		}

		private DataTable AmpPlotTable
		{
			get
			{
				DataTable dataTable = new DataTable(AmpPlotData);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				return dataTable;
			}
		}

		private DataTable MeltDerivTable
		{
			get
			{
				DataTable dataTable = new DataTable(MeltDerivData);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				return dataTable;
			}
		}

		/// <summary>
		/// These four leading columns also carry the marker rows, whose third and fourth cells hold
		/// counts as text.
		/// </summary>
		private DataTable NormMeltTable
		{
			get
			{
				DataTable dataTable = new DataTable(NormalizedMeltData);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				return dataTable;
			}
		}

		private DataTable DiffMeltTable
		{
			get
			{
				DataTable dataTable = new DataTable(DifferenceMeltData);
				AddDataColumn(dataTable, ExportBase.Column.Experiment);
				AddDataColumn(dataTable, ExportBase.Column.Well);
				AddDataColumn(dataTable, ExportBase.Column.Exclude);
				AddDataColumn(dataTable, ExportBase.Column.AssayName);
				return dataTable;
			}
		}

		/// <summary>
		/// Writes the curve's points into consecutive columns from firstColumn, rounded to seven
		/// places (1234.567891234 gives 1234.5678912), then adds the row. An excluded well gets
		/// DBNull for every point. Cycle columns, and any marker row, are created only while the
		/// flag is false, with row[0] supplying the experiment name. The marker is added before the
		/// row, so it sits above the data it describes.
		/// </summary>
		private bool GetCycleValues(DataTable table, DataRow row, bool cycleHeaderAdded, int firstColumn, RowData rowData, int cycleOffset)
		{
			int cycleCount = rowData.Fluorescences.Count();
			double[] fluorescences = rowData.Fluorescences;
			bool excluded = rowData.WellSlot.Well.Excluded;
			if (!cycleHeaderAdded)
			{
				cycleHeaderAdded = AddCycleColumnHeader(table, row[0].ToString(), cycleCount, cycleOffset);
			}
			for (int j = 0; j < cycleCount; j++)
			{
				if (excluded)
				{
					row[j + firstColumn] = DBNull.Value;
				}
				else
				{
					row[j + firstColumn] = Math.Round(fluorescences[j], _decimalPlaces);
				}
			}
			table.Rows.Add(row);
			return cycleHeaderAdded;
		}

		/// <summary>
		/// Same as GetCycleValues for raw data, always with offset 0; exclusion is read from the
		/// raw entry's own well.
		/// </summary>
		private bool GetCycleRawData(DataTable table, DataRow row, bool cycleHeaderAdded, int firstColumn, RawData rawData)
		{
			int cycleCount = rawData.Fluorescences.Count();
			double[] fluorescences = rawData.Fluorescences;
			bool excluded = rawData.Well.Excluded;
			if (!cycleHeaderAdded)
			{
				cycleHeaderAdded = AddCycleColumnHeader(table, row[0].ToString(), cycleCount);
			}
			for (int j = 0; j < cycleCount; j++)
			{
				if (excluded)
				{
					row[j + firstColumn] = DBNull.Value;
				}
				else
				{
					row[j + firstColumn] = Math.Round(fluorescences[j], _decimalPlaces);
				}
			}
			table.Rows.Add(row);
			return cycleHeaderAdded;
		}

		/// <summary>
		/// Both the column name and its .NET type come from the enum member. The type later decides
		/// whether DataType marks the column's cells as Number.
		/// </summary>
		protected void AddDataColumn(DataTable table, ExportBase.Column column)
		{
			DataColumn dataColumn = new DataColumn(column.GetText(), EnumStringAttribute.GetType(column));
			table.Columns.Add(dataColumn);
		}

		/// <summary>
		/// For an empty well, adds a row with only the experiment and well name and returns true,
		/// so callers skip the well. Otherwise it adds nothing and returns false.
		/// </summary>
		private bool WriteEmptyWell(Well well, DataTable table, string experimentName)
		{
			if (IsEmptyWell(well))
			{
				DataRow dataRow = table.NewRow();
				dataRow[0] = experimentName;
				dataRow[1] = well.Name;
				table.Rows.Add(dataRow);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes a "Melt Temperatures" row when temperatures were saved under the key. Three empty
		/// cells follow the label because the sheets using it print three leading columns (well,
		/// exclude, and reporter, channel or assay) before the points, so each temperature sits
		/// above its point. A blank row follows in every case.
		/// </summary>
		private void WriteMeltTemperature(StreamWriter stream, string key)
		{
			if (_temperatureTable.ContainsKey(key))
			{
				double[] temperatures = _temperatureTable[key];
				if (temperatures.Length != 0)
				{
					stream.WriteLine("<Row>");
					WriteCell(stream, "String", "Melt Temperatures");
					WriteCell(stream, "String", string.Empty);
					WriteCell(stream, "String", string.Empty);
					foreach (double temperature in temperatures)
					{
						WriteCell(stream, "Number", temperature.ToString(CultureInfo.InvariantCulture));
					}
					stream.WriteLine("</Row>");
				}
			}
			stream.WriteLine("<Row/>");
		}

		/// <summary>
		/// Keeps the first array stored for a key; later calls for the same experiment and table
		/// are ignored.
		/// </summary>
		private void SaveMeltTemperatures(string key, double[] temperatures)
		{
			if (!_temperatureTable.ContainsKey(key))
			{
				_temperatureTable.Add(key, temperatures);
			}
		}

		/// <summary>
		/// Returns an empty array rather than null for an unknown key.
		/// </summary>
		protected double[] GetMeltTemperatures(string key)
		{
			if (!_temperatureTable.ContainsKey(key))
			{
				return new double[0];
			}
			return _temperatureTable[key];
		}

		/// <summary>
		/// Writes the study block (name, type, ROX state) and a blank row. It then writes a bold
		/// experiment header and one row per experiment with start and finish times. The plate type
		/// column appears only outside HRM and genotyping studies, in both the header and the rows.
		/// A run with no finish time shows N/A.
		/// </summary>
		private void WriteHeaderInfo(StreamWriter stream, string exportName)
		{
			stream.WriteLine("<Row>");
			WriteCell(stream, "String", "Study Name", StyleType.Bold);
			WriteCell(stream, "String", exportName);
			stream.WriteLine("</Row>");
			stream.WriteLine("<Row>");
			WriteCell(stream, "String", "Study Type", StyleType.Bold);
			WriteCell(stream, "String", _study.StudyTypeDescription);
			stream.WriteLine("</Row>");
			stream.WriteLine("<Row>");
			WriteCell(stream, "String", "ROX Normalization", StyleType.Bold);
			WriteCell(stream, "String", _study.HasRoxNormalization ? "Enabled" : "Disabled");
			stream.WriteLine("</Row>");
			stream.WriteLine("<Row/>");
			stream.WriteLine("<Row ss:StyleID=\"1\">");
			WriteCell(stream, "String", "Experiment Name");
			if (!_study.IsHrm && !_study.IsGenotyping)
			{
				WriteCell(stream, "String", "Plate Type");
			}
			WriteCell(stream, "String", "Run Start");
			WriteCell(stream, "String", "Run Finish");
			stream.WriteLine("</Row>");
			foreach (Experiment thermalCycleSortedExperiment in ThermalCycleSortedExperiments)
			{
				stream.WriteLine("<Row>");
				WriteCell(stream, "String", thermalCycleSortedExperiment.Name);
				if (!_study.IsHrm && !_study.IsGenotyping)
				{
					WriteCell(stream, "String", GetPlateType(thermalCycleSortedExperiment));
				}
				WriteCell(stream, "String", GetShortDateTime(thermalCycleSortedExperiment.StartRun));
				WriteCell(stream, "String", (thermalCycleSortedExperiment.FinishRun == DateTime.MinValue) ? "N/A" : GetShortDateTime(thermalCycleSortedExperiment.FinishRun));
				stream.WriteLine("</Row>");
			}
			stream.WriteLine("<Row/>");
		}

		/// <summary>
		/// Returns an empty string unless the study has a master plate; then each experiment is
		/// labelled by whether its own layout is the master plate.
		/// </summary>
		private string GetPlateType(Experiment experiment)
		{
			if (_study.IsMasterPlateExist())
			{
				if (!experiment.PlateLayout.IsMasterPlate)
				{
					return "Daughter Plate";
				}
				return "Mother Plate";
			}
			return string.Empty;
		}

		/// <summary>
		/// Orders experiments by name when all have the same melt cycle count, otherwise by melt
		/// cycle count from highest to lowest. The cached value is a deferred LINQ query, so each
		/// enumeration sorts the current AllExperiments again; only the choice of ordering is fixed
		/// at first use.
		/// </summary>
		private IEnumerable<Experiment> ThermalCycleSortedExperiments
		{
			get
			{
				if (_sortedExperiments == null)
				{
					if (SameMeltCycles())
					{
						_sortedExperiments = _study.AllExperiments.OrderBy(experiment => experiment.Name);
					}
					else
					{
						_sortedExperiments = _study.AllExperiments.OrderByDescending(experiment => experiment.MeltCycleCount);
					}
				}
				return _sortedExperiments;
			}
		}

		/// <summary>
		/// Compares every experiment with the first; AllExperiments[0] requires at least one
		/// experiment.
		/// </summary>
		private bool SameMeltCycles()
		{
			int meltCycles = _study.AllExperiments[0].MeltCycleCount;
			return _study.AllExperiments.All(experiment => experiment.MeltCycleCount == meltCycles);
		}

		/// <summary>
		/// Writes the bold column-name row only when the table has rows. Per-experiment blocks skip
		/// the Experiment column and stop at the experiment's own column count.
		/// </summary>
		private void WriteHeaderColumns(StreamWriter stream, DataTable table, string experimentName)
		{
			if (table.Rows.Count > 0)
			{
				int columnCount = GetColumnCount(table, experimentName);
				int firstColumn = CanWriteExperimentIndividually(table) ? 1 : 0;
				stream.WriteLine("<Row ss:StyleID=\"1\">");
				for (int i = firstColumn; i < columnCount; i++)
				{
					DataColumn dataColumn = table.Columns[i];
					WriteCell(stream, dataColumn.ColumnName);
				}
				stream.WriteLine("</Row>");
			}
		}

		/// <summary>
		/// Returns all columns when no experiment is given or none was recorded for it. For
		/// example, a table widened to 84 columns by a longer experiment still prints 44 columns
		/// for an experiment recorded at 40 points.
		/// </summary>
		private int GetColumnCount(DataTable table, string experimentName)
		{
			if (string.IsNullOrEmpty(experimentName) || !_columnsTable.ContainsKey(experimentName + table.TableName))
			{
				return table.Columns.Count;
			}
			return _columnsTable[experimentName + table.TableName];
		}

		/// <summary>
		/// Always writes a String cell with no style; the value is XML-escaped.
		/// </summary>
		private static void WriteCell(StreamWriter stream, string value)
		{
			stream.Write("<Cell>");
			stream.Write("<Data ss:Type=\"String\">");
			stream.Write(System.Security.SecurityElement.Escape(value));
			stream.Write("</Data>");
			stream.WriteLine("</Cell>");
		}

		/// <summary>
		/// Writes the rows that belong to the experiment, or every row when none is given, taking
		/// the column count from GetColumnCount. Cells holding double.MaxValue or NaN print as N/A.
		/// DBNull or null prints as an empty string cell. Everything else is typed by DataType,
		/// with numbers in the invariant culture.
		/// </summary>
		private void WriteContent(StreamWriter stream, DataTable table, string experimentName)
		{
			int firstColumn = CanWriteExperimentIndividually(table) ? 1 : 0;
			foreach (DataRow row in table.Rows)
			{
				if (string.IsNullOrEmpty(experimentName) || !((string)row[0] != experimentName))
				{
					stream.WriteLine("<Row>");
					int columnCount = GetColumnCount(table, experimentName);
					for (int i = firstColumn; i < columnCount; i++)
					{
						DataColumn dataColumn = table.Columns[i];
						stream.Write("<Cell>");
						if (row[dataColumn] is double && ((double)row[dataColumn] == double.MaxValue || double.IsNaN((double)row[dataColumn])))
						{
							stream.Write("<Data ss:Type=\"String\">");
							stream.Write("N/A");
						}
						else if (row[dataColumn] == DBNull.Value || row[dataColumn] == null)
						{
							stream.Write("<Data ss:Type=\"String\">");
							stream.Write("");
						}
						else
						{
							string dataType = DataType(dataColumn);
							stream.Write($"<Data ss:Type=\"{dataType}\">");
							stream.Write(System.Security.SecurityElement.Escape(dataType == "Number" ? Convert.ToString(row[dataColumn], CultureInfo.InvariantCulture) : row[dataColumn].ToString()));
						}
						stream.Write("</Data>");
						stream.WriteLine("</Cell>");
					}
					stream.WriteLine("</Row>");
				}
			}
		}

		/// <summary>
		/// Writes an experiment's rows of the normalized or difference melt table, driven by the
		/// marker rows. Each marker sets the point count and offset for the rows after it and
		/// starts a new sub-header, with a blank row before every marker after the first. A data
		/// row prints well, exclude and assay, then that many numbers from column 4. If a marker's
		/// count or offset fails to parse, the rest of the table is not written.
		/// </summary>
		private void WriteHrmContent(StreamWriter stream, DataTable table, string experimentName)
		{
			int startIndex = 1;
			int cycleCount = 0;
			int cycleOffset = 0;
			bool isFirstMarker = true;
			foreach (DataRow row in table.Rows)
			{
				if (!string.IsNullOrEmpty(experimentName) && (string)row[0] != experimentName)
				{
					continue;
				}
				if (row[1].ToString() == "xx_NewColumn_xx")
				{
					if (!int.TryParse(row[2].ToString(), out cycleCount) || !int.TryParse(row[3].ToString(), out cycleOffset))
					{
						break;
					}
					if (isFirstMarker)
					{
						isFirstMarker = false;
					}
					else
					{
						stream.WriteLine("<Row/>");
					}
					WriteHrmSubHeader(stream, startIndex, cycleCount, cycleOffset);
				}
				else
				{
					stream.WriteLine("<Row>");
					int column = 1;
					WriteCell(stream, row[column++].ToString());
					WriteCell(stream, row[column++].ToString());
					WriteCell(stream, row[column++].ToString());
					for (int i = 1; i <= cycleCount; i++)
					{
						stream.Write("<Cell>");
						stream.Write("<Data ss:Type=\"Number\">");
						// Excluded wells hold DBNull, which converts to an empty string here.
						stream.Write(Convert.ToString(row[column++], CultureInfo.InvariantCulture));
						stream.Write("</Data>");
						stream.WriteLine("</Cell>");
					}
					stream.WriteLine("</Row>");
				}
			}
		}

		/// <summary>
		/// Labels the points Cycle offset+startIndex through offset+numCycles; with start 1, 40
		/// points and offset 25, that is Cycle 26 to Cycle 65. The three text labels match the
		/// three leading cells of each data row.
		/// </summary>
		private void WriteHrmSubHeader(StreamWriter stream, int startIndex, int numCycles, int cycleOffset)
		{
			stream.WriteLine("<Row ss:StyleID=\"1\">");
			WriteCell(stream, "Well");
			WriteCell(stream, "Exclude");
			WriteCell(stream, "Assay Name");
			for (int i = startIndex; i <= numCycles; i++)
			{
				string columnName = "Cycle " + (cycleOffset + i);
				WriteCell(stream, columnName);
			}
			stream.WriteLine("</Row>");
		}

		/// <summary>
		/// Writes a two-cell label/value row used for the RQ settings.
		/// </summary>
		private void WriteRow(StreamWriter stream, string column1, string column2)
		{
			stream.WriteLine("<Row>");
			WriteCell(stream, "String", column1);
			WriteCell(stream, "String", column2);
			stream.WriteLine("</Row>");
		}

		private void WriteSectionHeader(StreamWriter stream, string column1, string column2, string column3)
		{
			stream.WriteLine("<Row ss:StyleID=\"1\">");
			WriteCell(stream, "String", column1);
			WriteCell(stream, "String", column2);
			WriteCell(stream, "String", column3);
			stream.WriteLine("</Row>");
		}

		/// <summary>
		/// dataType becomes the ss:Type attribute verbatim, so callers pass "String" or "Number";
		/// Bold adds the style ID declared in Export. The data is escaped. Text in a Number cell
		/// must parse as a number, which is why callers format numbers with the invariant culture.
		/// </summary>
		private void WriteCell(StreamWriter stream, string dataType, string data, StyleType styleType = StyleType.None)
		{
			string styleAttribute = "";
			if (styleType == StyleType.Bold)
			{
				styleAttribute = " ss:StyleID=\"1\"";
			}
			stream.Write("<Cell{0}>", styleAttribute);
			stream.Write($"<Data ss:Type=\"{dataType}\">");
			stream.Write(System.Security.SecurityElement.Escape(data));
			stream.Write("</Data>");
			stream.WriteLine("</Cell>");
		}

		/// <summary>
		/// Infinity, NaN and double.MaxValue print as the text N/A; every other value prints as an
		/// invariant-culture number.
		/// </summary>
		private void WriteCellDouble(StreamWriter stream, double value)
		{
			if (double.IsInfinity(value) || double.IsNaN(value) || value == double.MaxValue)
			{
				WriteCell(stream, "String", "N/A");
			}
			else
			{
				WriteCell(stream, "Number", value.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// int, long, float and double columns are Number; every other type, including TimeSpan, is
		/// String.
		/// </summary>
		private string DataType(DataColumn column)
		{
			string dataType = "String";
			if (column.DataType == typeof(int) || column.DataType == typeof(double) || column.DataType == typeof(float) || column.DataType == typeof(long))
			{
				dataType = "Number";
			}
			return dataType;
		}

		/// <summary>
		/// Warns only when the registry check matches and the largest cycle count recorded during
		/// gathering is above 253. That count excludes the leading text columns.
		/// </summary>
		private void CheckForExcel2003MaxColumn(string filename, IDialogService dialogService)
		{
			if (IsExcel2003Exist && _highestColumnCount > 253)
			{
				string message = $"The number of columns exported for {filename} exceeds Microsoft Office Excel 2003 maximum column limit.  Only the the first 256 columns will be displayed.";
				dialogService.ShowMessage(message, "Export Excel", DialogButton.OK, DialogImage.Error);
				_log.Error(message);
			}
		}

		/// <summary>
		/// Reads the default value of HKEY_CLASSES_ROOT\Excel.Application\CurVer and compares it
		/// with a fixed ProgID string; a missing key or value gives false. Both keys are disposed
		/// by their using blocks.
		/// </summary>
		private bool IsExcel2003Exist
		{
			get
			{
				using (RegistryKey excelKey = Registry.ClassesRoot.OpenSubKey("Excel.Application"))
				{
					if (excelKey != null)
					{
						using (RegistryKey curVerKey = excelKey.OpenSubKey("CurVer"))
						{
							if (curVerKey != null && (string)curVerKey.GetValue("") == "Excel.Application.11")
							{
								return true;
							}
						}
					}
					return false;
				}
			}
		}
	}
}

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PlateLayoutTemplate
{
    /// <summary>
    /// Class to represent a complete file.
    /// 
    /// In addition to the sections, the instance of this class provides the top level functions:
    ///   Import - reads the file
    ///   Export - writes the file
    /// </summary>
    public class PlateTemplate
    {
        /// <summary>
        /// Gets or sets the experiment type.
        /// </summary>
        /// <value>The type of the experiment.</value>
        public ExperimentType PlateType { get; set; }

        /// <summary>
        /// Gets or sets the list of assays.
        /// </summary>
        /// <value>The assays.</value>
        public List<PlateAssay> Assays { get; set; }

        /// <summary>
        /// Gets or sets the list of markers, used for GT Experiment.
        /// </summary>
        /// <value>The markers.</value>
        public List<PlateMarker> Markers { get; set; }

        /// <summary>
        /// Gets or sets the list of samples.
        /// </summary>
        /// <value>The samples.</value>
        public List<PlateSample> Samples { get; set; }

        /// <summary>
        /// Gets or sets the list of wells.
        /// </summary>
        /// <value>The wells.</value>
        public List<PlateWell> Wells { get; set; }

        /// <summary>
        /// Gets or sets the list of control types associated with the template.  This section is only required when the experiment type is HRM or GT, in which the control type is specified.
        /// </summary>
        /// <value>The control types.</value>
        public List<PlateControlType> ControlTypes { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateLayoutTemplate.PlateTemplate"/> class.
        /// </summary>
        public PlateTemplate() : this(ExperimentType.StdCurve)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateLayoutTemplate.PlateTemplate"/> class.
        /// </summary>
        /// <param name="experimentType">The experiment type.</param>
        public PlateTemplate(ExperimentType experimentType)
        {
            PlateType = experimentType;

            Assays = new List<PlateAssay>();
            Markers = new List<PlateMarker>();
            Samples = new List<PlateSample>();
            Wells = new List<PlateWell>();
            ControlTypes = new List<PlateControlType>();
        }

        /// <summary>
        /// Method to export (write) the plate template to a file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void Export(string filename)
        {
            // Section order on export is: experiment type, assays or markers, samples, control
            // types, wells. Import must read the same sequence.
            var txt = new List<string>() { PlateType.ToEnumCsvRow() };

            // Genotyping files carry markers in place of assays; the other list is not written.
            txt.AddRange(PlateType != ExperimentType.Genotyping ? Assays.ToCsvRows(PlateType) : Markers.ToCsvRows(PlateType));

            txt.AddRange(Samples.ToCsvRows(PlateType));

            // Control types are written only for HRM and GT, so the section is absent for the
            // other types.
            if (IsControlTypeApplicable)
            {
                txt.AddRange(ControlTypes.ToCsvRows(PlateType));
            }

            txt.AddRange(Wells.ToCsvRows(PlateType));

            // Writes with StreamWriter's default encoding and overwrites any existing file.
            var sw = new StreamWriter(filename);
            try
            {
                foreach (var l in txt)
                {
                    sw.WriteLine(l);
                }
            }
            finally
            {
                if (sw != null)
                {
                    sw.Dispose();
                }
            }
        }


        /// <summary>
        /// Method to import a plate template from a file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="errorMessages">list of messages returned.</param>
        /// <returns>PlateTemplate</returns>
        public static PlateTemplate Import(string filename, out List<string> errorMessages)
        {
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var sr = new StreamReader(fs))
                {
                    errorMessages = new List<string>();
                    // Stops at once if the first row cannot be read, since every later section
                    // depends on the experiment type.
                    var expTypeTxt = (string)sr.FromCsvRow<ExperimentType>(errorMessages);
                    if (errorMessages.Any())
                    {
                        return null;
                    }

                    // An invalid type still falls back to Standard Curve, so parsing continues and
                    // further errors are collected.
                    var expType = ExperimentTypeHandler.GetValue(expTypeTxt, errorMessages);

                    // Sections are read in file order inside the initializer; the reader's
                    // position depends on this order.
                    PlateTemplate plateTemplate = expType == ExperimentType.Genotyping
                                                      ? new PlateTemplate
                                                            {
                                                                PlateType = expType,
                                                                Markers = sr.FromCsvRows<PlateMarker>(expType, errorMessages),
                                                                Samples = sr.FromCsvRows<PlateSample>(expType, errorMessages),
                                                                Wells = sr.FromCsvRows<PlateWell>(expType, errorMessages)
                                                            }
                                                      : new PlateTemplate
                                                            {
                                                                PlateType = expType,
                                                                Assays = sr.FromCsvRows<PlateAssay>(expType, errorMessages),
                                                                Samples = sr.FromCsvRows<PlateSample>(expType, errorMessages),
                                                                Wells = sr.FromCsvRows<PlateWell>(expType, errorMessages)
                                                            };

                    if (plateTemplate.IsControlTypeApplicable)
                    {
                        // Control types are read after wells here, while Export writes them before
                        // wells, so a file exported for HRM or GT is not read back in the same
                        // section order.
                        plateTemplate.ControlTypes = sr.FromCsvRows<PlateControlType>(expType, errorMessages);
                    }

                    // Validation runs even when parse errors exist, and the template is returned
                    // either way; callers must check errorMessages.
                    var validator = new Validator(plateTemplate);
                    validator.Validate(errorMessages);

                    return plateTemplate;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is control type applicable.   If true, the control type section should be included.
        /// </summary>
        /// <value><c>true</c> if this instance is control type applicable; otherwise, <c>false</c>.</value>
        public bool IsControlTypeApplicable
        {
            get
            {
                // Only High Resolution Melt and Genotyping experiments specify control types.
                return PlateType == ExperimentType.HRM || PlateType == ExperimentType.Genotyping;
            }
        }
    }
}

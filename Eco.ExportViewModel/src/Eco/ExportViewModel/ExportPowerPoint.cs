using System;
using System.Collections.Generic;
using System.IO;
using Eco.Common;
using Eco.ViewModel;
using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace Eco.ExportViewModel
{
    /// <summary>
    /// A PowerPoint presentation with one slide per chosen graph: the graph's title over a rule,
    /// and its picture below. PowerPoint itself makes and saves the file.
    /// </summary>
    public class ExportPowerPoint : ExportBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ExportPowerPoint));

        private const string PowerPointApplication = "PowerPoint.Application";

        // Positions and sizes in points, on the 720 x 540 slide.
        private const float Margin = 36f;

        private const float ContentWidth = 648f;

        private const float TitleTop = 18f;

        private const float TitleHeight = 40f;

        private const float RuleTop = 62f;

        private const float PictureTop = 72f;

        private const float PictureHeight = 432f;

        private readonly ExportImage _pictures;

        public ExportPowerPoint(MainViewModel mainViewModel, ExportOptions exportOptions)
        {
            _pictures = new ExportImage(mainViewModel, exportOptions);
            _studyViewModel = mainViewModel.StudyViewModel;
            _study = mainViewModel.Study;
            _options = exportOptions;
            _fileExtension = ".pptx";
        }

        /// <summary>
        /// Nothing is written for an empty study, a folder that does not exist, or a computer
        /// without PowerPoint (the user is told). With launchViewerProcess the presentation stays
        /// open in PowerPoint; otherwise PowerPoint is closed once the file is saved.
        /// </summary>
        public override string Export(IDialogService dialogService, bool launchViewerProcess = true)
        {
            if (!CanExport(dialogService))
            {
                return string.Empty;
            }

            string path = ((dialogService != null) ? FullExportPath : TempExportPath);
            if (!IsApplicationExist(PowerPointApplication))
            {
                string text = $"{path} cannot be exported on this computer.  To export a presentation, use a computer with PowerPoint installed.";
                if (dialogService != null)
                {
                    dialogService.ShowMessage(text, "Export PowerPoint", DialogButton.OK, DialogImage.Error);
                }
                _log.Error(text);
                return string.Empty;
            }

            // The pictures go to a folder of their own, removed once PowerPoint has embedded them.
            string pictureDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pictureDirectory);
            try
            {
                IList<KeyValuePair<string, string>> pictures = _pictures.SavePictures(pictureDirectory);
                Application application = (Application)Activator.CreateInstance(Type.GetTypeFromProgID(PowerPointApplication));
                Presentation presentation = application.Presentations.Add(launchViewerProcess ? MsoTriState.msoTrue : MsoTriState.msoFalse);
                for (int i = 0; i < pictures.Count; i++)
                {
                    Slide slide = presentation.Slides.Add(i + 1, PpSlideLayout.ppLayoutBlank);
                    AddTitle(slide, pictures[i].Key);
                    slide.Shapes.AddPicture(pictures[i].Value, MsoTriState.msoFalse, MsoTriState.msoTrue, Margin, PictureTop, ContentWidth, PictureHeight);
                }
                presentation.SaveAs(path);
                if (!launchViewerProcess)
                {
                    presentation.Close();
                    application.Quit();
                }
            }
            finally
            {
                Directory.Delete(pictureDirectory, true);
            }
            return path;
        }

        /// <summary>
        /// The title in 24 pt Arial, left aligned, with a grey rule under it.
        /// </summary>
        private static void AddTitle(Slide slide, string title)
        {
            Shape textbox = slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, Margin, TitleTop, ContentWidth, TitleHeight);
            TextRange textRange = textbox.TextFrame.TextRange;
            textRange.Text = title;
            textRange.Font.Name = "Arial";
            textRange.Font.Size = 24f;
            textRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignLeft;

            Shape rule = slide.Shapes.AddLine(Margin, RuleTop, Margin + ContentWidth, RuleTop);
            // RGB is packed as 0x00BBGGRR.
            rule.Line.ForeColor.RGB = 0x808080;
            rule.Line.Weight = 1.5f;
        }
    }
}

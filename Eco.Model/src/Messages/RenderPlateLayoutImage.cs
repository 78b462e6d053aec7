namespace Eco.Model.Messages
{
    /// <summary>
    /// A message that tells the server image to render itself and save to OutputPath
    /// </summary>
    public class RenderPlateLayoutImage
    {
        public string OutputPath { get; set; }

        public Experiment Experiment { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        /// <summary>
        /// Height and width are in the order height, then width.
        /// </summary>
        public RenderPlateLayoutImage(string outputPath, Experiment experiment, int height, int width)
        {
            OutputPath = outputPath;
            Experiment = experiment;
            Height = height;
            Width = width;
        }
    }
}

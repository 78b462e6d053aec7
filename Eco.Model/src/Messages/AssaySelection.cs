namespace Eco.Model.Messages
{
    /// <summary>
    /// Message published when an assay is selected or deselected.
    /// </summary>
    public class AssaySelection
    {
        public Assay Assay { get; set; }
        public bool IsSelected { get; set; }

        public AssaySelection(Assay assay, bool isSelected)
        {
            this.Assay = assay;
            this.IsSelected = isSelected;
        }
    }
}

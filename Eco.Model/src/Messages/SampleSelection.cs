/*
 * Message pairing a sample with whether it is now selected or deselected.
 */
namespace Eco.Model.Messages
{
    public class SampleSelection
    {
        public Sample Sample { get; set; }

        public bool IsSelected { get; set; }

        public SampleSelection(Sample sample, bool isSelected)
        {
            Sample = sample;
            IsSelected = isSelected;
        }
    }
}

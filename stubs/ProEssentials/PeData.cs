// Stand-in for the commercial chart renderer Gigasoft ProEssentials: only the members this program calls.
// It keeps the values set and draws nothing more than a plain control.
namespace Gigasoft.ProEssentials
{
    public class PeData
    {
        /// <summary>X[subset, point].</summary>
        public PeArray2D<float> X { get; } = new PeArray2D<float>();
        /// <summary>Y[subset, point].</summary>
        public PeArray2D<float> Y { get; } = new PeArray2D<float>();
        public int Points { get; set; }
        public int Subsets { get; set; }
        public PeArray<int> SubsetsToShow { get; } = new PeArray<int>();
        public double NullDataValue { get; set; }
        public double NullDataValueX { get; set; }
        public int SpeedBoost { get; set; }
    }
}

using System.Windows.Controls;
using Eco.Model;

namespace Eco.View
{
    /// <summary>
    /// Base of the plate's well tiles (WellImage, WellImage2): the well shown and its selection.
    /// </summary>
    public abstract class WellImageControl : UserControl
    {
        /// <summary>
        /// The well this tile shows; PlateLayout reads it to map a tile to its well.
        /// </summary>
        internal Well _well;

        public abstract bool IsSelected { get; set; }
    }
}

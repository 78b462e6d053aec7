using System.Collections.Generic;
using Eco.ViewModel;


namespace EcoGraphLibrary
{
    public interface IGraphRenderSupport
    {
        void Render(GraphInfo obj);

        /// <summary>
        /// This method helps query whether some well (the id as in input) is actually plotted.
        /// </summary>
        IEnumerable<int> GetIdsRendered();

        /// <summary>
        /// Set the items (wells) to plot. 
        /// </summary>
        /// <param name="series">A collection of wells to plot</param>
        void SetVisibleItems(IEnumerable<int> series);

        /// <summary>
        /// A negative subset clears the highlight; in dual mode its pair partner is highlighted
        /// too.
        /// </summary>
        void HighlightItem(int subset);

        /// <summary>
        /// The max number of points rendered for all subsets.
        /// </summary>
        /// <returns>The max of number points for all subsets.</returns>
        int GetMaxNumPoints();

        /// <summary>
        /// The number of subsets that is actually plotted.
        /// </summary>
        /// <returns>The number of subsets that is actually plotted</returns>
        int GetNumSubsets();

    }
}

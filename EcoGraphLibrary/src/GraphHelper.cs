/*
 * Static helpers for the two ProEssentials controls an EcoGraph holds, Pesgo and Pego: switching
 * which one is visible, clearing data and annotation coordinates, rebuilding and repainting the
 * image, setting the title and axis labels, and undoing zoom. The render classes in this document
 * call CleanPesgo before loading new data and RefreshPesgo after changing colors or subset
 * visibility.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Eco.Model;
using Eco.Model.Analysis;
using Eco.ViewModel;
namespace EcoGraphLibrary
{
	public class GraphHelper
	{
		public static void ShowPego(EcoGraph graph)
		{
			graph.Pesgo.Visible = false;
			graph.Pego.Visible = true;
		}
	
		public static void ShowPesgo(EcoGraph graph)
		{
			graph.Pego.Visible = false;
			graph.Pesgo.Visible = true;
		}
		/// <summary>
		/// Same clearing as CleanPesgo, except that the current zoom is kept.
		/// </summary>
		public static void CleanPesgoSafe(EcoGraph graph)
		{
			Pesgo pp = graph.Pesgo;
			pp.PeData.X.Clear();
			pp.PeData.Y.Clear();
			
			pp.PeAnnotation.Graph.X.Clear();
			pp.PeAnnotation.Graph.Y.Clear();
			
			pp.PeAnnotation.Table.Show = false;
		}
		
		public static void CleanPesgo(EcoGraph graph)
		{
			Pesgo pp = graph.Pesgo;
			pp.PeData.X.Clear();
			pp.PeData.Y.Clear();
			
			pp.PeAnnotation.Graph.X.Clear();
			pp.PeAnnotation.Graph.Y.Clear();
			
			pp.PeAnnotation.Table.Show = false;
			pp.PeFunction.UndoZoom();
			
		}
		
		public static void CleanPego(EcoGraph graph)
		{
			Pego po = graph.Pego;
			po.PeData.X.Clear();
			po.PeData.Y.Clear();
			
			po.PeAnnotation.Graph.X.Clear();
			po.PeAnnotation.Graph.Y.Clear();
			
			po.PeFunction.UndoZoom();
			
		}
		
		/// <summary>
		/// Rebuilds the cached chart image and invalidates the control so that changed colors and
		/// subset visibility are repainted.
		/// </summary>
		public static void RefreshPesgo(EcoGraph graph)
		{
			Pesgo pp = graph.Pesgo;
            pp.PeFunction.ReinitializeResetImage();
			pp.PeFunction.ResetImage(0, 0);
			pp.Invalidate();
		}
		
		public static void RefreshPego(EcoGraph graph)
		{
			Pego pp = graph.Pego;
            pp.PeFunction.ReinitializeResetImage();
			pp.PeFunction.ResetImage(0, 0);
			pp.Invalidate();
		}
		
		/// <summary>
		/// A null GraphInfo leaves the title and labels as they are.
		/// </summary>
		public static void UpdatePesgoAnnotation(EcoGraph graph, GraphInfo annotation)
		{
			Pesgo pp = graph.Pesgo;
			if(annotation != null)
			{
				pp.PeString.MainTitle = annotation.GraphTitle;
				pp.PeString.XAxisLabel = annotation.XLabel;
				pp.PeString.YAxisLabel = annotation.YLabel;
			}
		}
        
		public static void UpdatePegoAnnotation(EcoGraph graph, GraphInfo annotation)
		{
			Pego pp = graph.Pego;
			if(annotation != null)
			{
				pp.PeString.MainTitle = annotation.GraphTitle;
				pp.PeString.XAxisLabel = annotation.XLabel;
				pp.PeString.YAxisLabel = annotation.YLabel;
			}
		}

        /// <summary>
        /// When zooming is disabled, it is switched to HorzAndVert only around the UndoZoom call
        /// and then set back to None.
        /// </summary>
        public static void ResetPesgo(EcoGraph graph)
        {
            if (Gigasoft.ProEssentials.Enums.AllowZooming.None == graph.Pesgo.PeUserInterface.Allow.Zooming)
            {
                graph.Pesgo.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.HorzAndVert;
                graph.Pesgo.PeFunction.UndoZoom();
                graph.Pesgo.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.None;
            }
            else
            {
                graph.Pesgo.PeFunction.UndoZoom();
            }
        }

    }
}

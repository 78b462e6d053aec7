/*
 * Holds the display settings for one graph: its kind, title, axis labels and Y-axis scale, plus
 * the plotted item, the lassoed indices and the cluster controls. The type-based constructor fills
 * in the title and labels from a fixed table. The copy constructor carries most of these settings
 * over from another instance. Equality looks only at type, title, scale and the two labels, so two
 * instances plotting different data can still be equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eco.Common;
using Eco.Model;

namespace Eco.ViewModel
{
    public class GraphInfo
    {
        /// <summary>
        /// Typed as object, so any value fits; ComparePlotableItems only matches it when it is an
        /// ObservableCollection&lt;RowData&gt;.
        /// </summary>
        public object PlotableItem;
        /// <summary>
        /// Neither constructor sets this list, so it stays null until assigned through the
        /// property.
        /// </summary>
        private List<int> _lassoedPlotsOrCurves;
        public List<int> LassoedPlotsOrCurves
        {
            get { return _lassoedPlotsOrCurves; }
            set { _lassoedPlotsOrCurves = value; }
        }
        /// <summary>
        /// Determines Y-axis scale type
        /// </summary>
        public GraphScaleSystem ScaleSystem { get; set; }
        public GraphType Type { get; set; }
        public string GraphTitle { get; set; }
        public string XLabel { get; set; }
        public string YLabel { get; set; }

        /// <summary>
        /// The copy constructor assigns this reference directly, so a copy and its source share one
        /// collection.
        /// </summary>
        private ObservableCollection<ControlType> _clusterControls;

        public ObservableCollection<ControlType> ClusterControls
        {
            get { return _clusterControls; }
            set { _clusterControls = value; }
        }
        /// <summary>
        /// Null is the first member and so the default value; an instance built from a null source
        /// keeps Null here.
        /// </summary>
        public enum GraphScaleSystem
        {
            Null, Linear, Log10
        }
        /// <summary>
        /// Defines different types of graphs.
        /// </summary>
        public enum GraphType
        {
            ComponentData,
            ComponentMeltData,
            AmplificationPlotR,
            AmplificationPlotDeltaR,
            RawData,
            MeltData,
            PlateLayout,
            ThermalProfile,
            Result,
            RqSample,
            RqAssay,
            NormalizedMeltingCurve,
            DifferenceMeltingCurve,
            ClusterPlot,
            Blank
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graphType"></param>
        /// <param name="hasRoxNormalization"></param>
        public GraphInfo(GraphType graphType, bool hasRoxNormalization)
        {
            PlotableItem = null;
            Type = graphType;
            // Every instance built from a type starts on a linear scale, whatever the graph type.
            ScaleSystem = GraphScaleSystem.Linear;
            // Each case sets title and labels for one type; PlateLayout and ThermalProfile leave
            // all three null, while Blank sets them to empty strings.
            switch (graphType)
            {
                case GraphType.ComponentData:
                    GraphTitle = "Component Data";
                    XLabel = "Cycle";
                    YLabel = "Fluorescence";
                    break;
                case GraphType.ComponentMeltData:
                    GraphTitle = "Component Melt";
                    XLabel = "Temperature (°C)";
                    YLabel = "Fluorescence";
                    break;
                case GraphType.AmplificationPlotR:
                    GraphTitle = "Component PCR";
                    XLabel = "Cycle";
                    // Only the two amplification types read hasRoxNormalization: with it true this
                    // label is "Rn", with it false "R", and the delta case below gives "ΔRn" or
                    // "ΔR" the same way.
                    YLabel = hasRoxNormalization ? "Rn" : "R";
                    break;
                case GraphType.AmplificationPlotDeltaR:
                    GraphTitle = "Amplification Plot";
                    XLabel = "Cycle";
                    YLabel = hasRoxNormalization ? "ΔRn" : "ΔR";
                    break;
                case GraphType.ClusterPlot:
                    GraphTitle = "Cluster Plot";
                    XLabel = "Allele 1";
                    YLabel = "Allele 2";
                    break;
                case GraphType.RawData:
                    GraphTitle = "Raw Data";
                    XLabel = "Cycle";
                    YLabel = "Fluorescence";
                    break;
                case GraphType.MeltData:
                    GraphTitle = "Derivative Melt";
                    XLabel = "Temperature (°C)";
                    YLabel = "Derivative Fluorescence";
                    break;
                case GraphType.Result:
                    GraphTitle = "Standard Curve";
                    XLabel = "Quantity";
                    YLabel = "Cq";
                    break;
                case GraphType.RqSample:
                    GraphTitle = "RQ vs Sample";
                    XLabel = "Sample";
                    YLabel = "Relative Expression";
                    break;
                case GraphType.RqAssay:
                    GraphTitle = "RQ vs Assay";
                    XLabel = "Assay";
                    YLabel = "Relative Expression";
                    break;
                case GraphType.NormalizedMeltingCurve:
                    GraphTitle = "Normalized Melting Curve";
                    XLabel = "Temperature (°C)";
                    YLabel = "Normalized Fluorescence";
                    break;
                case GraphType.DifferenceMeltingCurve:
                    GraphTitle = "Difference Melting Curve";
                    XLabel = "Temperature (°C)";
                    YLabel = "Normalized Fluorescence minus Reference";
                    break;
                case GraphType.Blank:
                    // Chained assignment gives all three properties the same empty string.
                    GraphTitle = XLabel = YLabel = string.Empty;
                    break;
                case GraphType.PlateLayout:
                case GraphType.ThermalProfile:
                    break;
            }
        }

        /// <summary>
        /// Constructor 2
        /// </summary>
        /// <param name="graphInfo"></param>
        public GraphInfo(GraphInfo graphInfo)
        {
            // On null input nothing is assigned, so Type stays ComponentData (value 0),
            // ScaleSystem stays Null and every reference property stays null.
            if (graphInfo != null)
            {
                GraphTitle = graphInfo.GraphTitle;
                // Reference types are assigned, not cloned, so the copy points at the same plotted
                // item as its source.
                PlotableItem = graphInfo.PlotableItem;
                ScaleSystem = graphInfo.ScaleSystem;
                Type = graphInfo.Type;
                ClusterControls = graphInfo.ClusterControls;
                XLabel = graphInfo.XLabel;
                YLabel = graphInfo.YLabel;
            }
        }

        /// <summary>
        /// Comparer
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // The as cast yields null for any object that is not a GraphInfo, which then returns
            // false.
            GraphInfo graphInfo = obj as GraphInfo;
            if (graphInfo == null)
            {
                return false;
            }
            // Because graphInfo is typed GraphInfo, this call resolves to the typed overload below
            // rather than recursing into this method.
            return this.Equals(graphInfo);
        }

        /// <summary>
        /// Comparer 2
        /// </summary>
        /// <param name="graphInfo"></param>
        /// <returns></returns>
        public bool Equals(GraphInfo graphInfo)
        {
            // The cast to object makes the null test bypass the overloaded == operator, which
            // would otherwise call back into Equals; PlotableItem, ClusterControls and
            // LassoedPlotsOrCurves are not compared.
            return ((object)graphInfo != null) &&
                (this.Type == graphInfo.Type) &&
                (this.GraphTitle == graphInfo.GraphTitle) &&
                (this.ScaleSystem == graphInfo.ScaleSystem) &&
                (this.XLabel == graphInfo.XLabel) &&
                (this.YLabel == graphInfo.YLabel);
        }
        /// <summary>
        /// Compares the given item with PlotableItem element by element, treating each as an
        /// ObservableCollection&lt;RowData&gt;.
        /// </summary>
        private bool ComparePlotableItems(object plotableItem)
        {
            var self = plotableItem as ObservableCollection<RowData>;
            var self2 = PlotableItem as ObservableCollection<RowData>;
            // Two nulls count as equal, including when neither value is such a collection; one
            // null against one collection gives false.
            if (self == null && self2 == null)
            {
                return true;
            }
            else if (self != null && self2 != null && self.Count == self2.Count)
            {
                // With counts equal, say 3 and 3, elements at indices 0, 1 and 2 are compared in
                // order with != and the first mismatch returns false.
                for (int i = 0, l = self.Count; i < l; i++)
                {
                    if (self[i] != self2[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Equals eq. op.
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        public static bool operator ==(GraphInfo obj1, GraphInfo obj2)
        {
            // Handles both arguments being null, or being the same instance, before any member
            // access.
            if (Object.ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            // The casts to Object keep this check from calling this operator again; exactly one
            // null argument gives false.
            if ((Object)obj1 == null || (Object)obj2 == null)
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Not equals op.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator !=(GraphInfo x, GraphInfo y)
        {
            // Defined as the negation of ==, so the two operators always agree, including for null
            // arguments.
            return !(x == y);
        }

        /// <summary>
        /// Hash
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }
}

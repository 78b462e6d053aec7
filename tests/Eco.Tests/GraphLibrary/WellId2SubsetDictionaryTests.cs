/*
 * Checks the two-way mapping between well ids and series indexes: for line plots each well gets
 * its own series in list order, and for cluster plots consecutive wells share one series. Ids or
 * indexes that have no match give NotFound, or drop out when lists are mapped.
 */
using System.Collections.Generic;
using EcoGraphLibrary;
using Xunit;

namespace Eco.Tests.GraphLibrary
{
    public class WellId2SubsetDictionaryTests
    {
        [Fact]
        public void LinePlotWellsMapToSeriesInPlotOrderAndBack()
        {
            // A series index is the well's position in the given list: 12 → 0, 5 → 1, 30 → 2.
            var dict = WellId2SubsetDictionary.CreateDictionary(new[] { 12, 5, 30 });

            Assert.Equal(new[] { 1, 2, 0 }, new[] { dict.MapWellToSeries(5), dict.MapWellToSeries(30), dict.MapWellToSeries(12) });
            Assert.Equal(30, dict.MapSeriesToWell(2));
            Assert.Equal(WellId2SubsetDictionary.NotFound, dict.MapWellToSeries(99));
            // Index 3 is one past the three series.
            Assert.Equal(WellId2SubsetDictionary.NotFound, dict.MapSeriesToWell(3));
            // Visible wells that are not plotted drop out of the series list.
            Assert.Equal(new[] { 2, 0 }, dict.MapWellToSeries(new[] { 30, 99, 12 }));
            // Series 7 does not exist, so only 1 → 5 and 0 → 12 remain, in input order.
            Assert.Equal(new[] { 5, 12 }, dict.MapSeriesToWell(new[] { 1, 7, 0 }));
        }

        [Fact]
        public void ClusterPlotWellPairsShareOneSeriesAndMapBackToTheFirstWell()
        {
            // The wells form the pairs (7, 8) and (20, 21), which become series 0 and 1.
            var dict = WellId2SubsetDictionary.CreateDictionaryForCluster(new List<int> { 7, 8, 20, 21 });

            Assert.Equal(new[] { 0, 0, 1, 1 }, dict.MapWellToSeries(new[] { 7, 8, 20, 21 }));
            // A lassoed cluster point selects the first well of its pair.
            Assert.Equal(new[] { 7, 20 }, dict.MapSeriesToWell(new[] { 0, 1 }));
        }
    }
}

using System.Collections.Generic;
using Eco.Common;
using Lorroza.Enumerations;

namespace Eco.Model
{
    /// <summary>
    /// One fluorescence curve for one well and one channel, identified by well name and channel.
    /// </summary>
    [System.Serializable]
    public class RawData : IEqual<RawData>
    {
        /// <summary>
        /// Gets or sets the well.
        /// </summary>
        /// <value>The well.</value>
        public Well Well { get; set; }

        /// <summary>
        /// Gets or sets the channel id.
        /// </summary>
        /// <value>The channel id.</value>
        public int ChannelId { get; set; }

        /// <summary>
        /// Gets or sets the fluorescences.
        /// </summary>
        /// <value>The fluorescences.</value>
        public double[] Fluorescences { get; set; }

        /// <summary>
        /// Gets or sets the xticks.
        /// </summary>
        /// <value>The xticks.</value>
        public double[] Xticks { get; set; }


        /// <summary>
        /// Gets PCR raw data.
        /// </summary>
        /// <param name="well">The well.</param>
        /// <param name="rawDatas">The raw datas.</param>
        /// <param name="fileHandle">The file handle.</param>
        /// <param name="resultType">Type of the result.</param>
        public static void GetRawData(Well well, IList<RawData> rawDatas, int fileHandle, enumResultType resultType)
        {
            // These locals are filled through ref arguments on each call; only adatacount is read
            // afterwards.
            var channelIndex = 0;
            var unusableCount = 0;
            var adatacount = 0;
            var zoneNumber = 0;

            // Channel count depends on the result type, so melt and amplification can return
            // different numbers.
            var maxAmpchannels = DataInterface.zd_GetResultCount(fileHandle, well.Index, resultType);
            for (int channelId = 0; channelId < maxAmpchannels; channelId++)
            {
                // ChannelId is one-based while the data interface loop index is zero-based.
                var rawData = new RawData {Well = well, ChannelId = channelId + 1};
                var ampHandle = DataInterface.zd_GetResultDetailsEx(fileHandle,
                                                                    well.Index,
                                                                    resultType,
                                                                    channelId,
                                                                    ref channelIndex,
                                                                    ref unusableCount,
                                                                    ref zoneNumber,
                                                                    ref adatacount);

                // The buffer is sized from the count just returned, so the curve call must come
                // after the details call.
                rawData.Fluorescences = new double[adatacount];
                DataInterface.zd_GetResultCurve(fileHandle, ampHandle, rawData.Fluorescences, adatacount);

                // Only melt curves get temperature x values; for other result types Xticks stays
                // null.
                if (resultType == enumResultType.Melt)
                {
                    rawData.Xticks = RowData.GetMeltTemperatures(fileHandle, well.Index, channelId, resultType);
                }
                rawDatas.Add(rawData);
            }
        }

        /// <summary>
        /// Determines whether the specified RawData is equal to the current RawData.
        /// </summary>
        /// <param name="obj">The <see cref = "System.Object" /> to compare with the current <see cref = "System.Object" />.</param>
        /// <returns>
        /// True if the specified <see cref = "object" /> is equal to the current
        /// <see cref = "RawData" />; otherwise, false.
        /// </returns>
        public bool IsIdMatch(RawData obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Compares only well name and channel, so curves with different fluorescence still
            // match; a null Well throws here.
            return Well.Name == obj.Well.Name && ChannelId == obj.ChannelId;
        }

        /// <summary>
        /// Determines whether the specified <see cref="RawData"/> is equal to the current <see cref="RawData"/>.
        /// </summary>
        /// <param name="obj">The <see cref="RawData"/> to compare with the current <see cref="RawData"/>.</param>
        /// <returns>
        /// True if the specified <see cref="RawData"/> is equal to the current
        /// <see cref="RawData"/>; otherwise, false.
        /// </returns>
        public bool Equals(RawData obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Well.Name == obj.Well.Name && ChannelId == obj.ChannelId;
        }
    }
}

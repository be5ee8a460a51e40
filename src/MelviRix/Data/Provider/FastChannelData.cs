/*
 * Stores one channel's samples as raw 16-bit values and converts them only when read, each as raw
 * x Scale + Offset, into a new list of doubles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
    public class FastChannelData : IChannel
    {
        #region definition
        private List<short> rawData = new List<short>();
        public double Scale { get; set; } = 1;
        public double Offset { get; set; }
        #endregion

        #region public method
        /// <summary>
        /// Pads with zeros up to startNo, overwrites the stored samples that data overlaps, and
        /// inserts the rest. E.g. 4 stored, startNo 2, 3 new: overlap min(3, 4 - 2) = 2, two
        /// removed, three inserted, 5 in total.
        /// </summary>
        public void AppendData(long startNo, List<short> data)
        {
            while (rawData.Count < startNo) rawData.Add(0);
            int overlap = Math.Min(data.Count, rawData.Count - (int)startNo);
            rawData.RemoveRange((int)startNo, overlap);
            rawData.InsertRange((int)startNo, data);
        }

        public void CompressData()
        {
            rawData.TrimExcess();
        }

        public IList GetDataList()
        {
            List<double> list = new List<double>(rawData.Count);
            foreach (short raw in rawData) list.Add(raw * Scale + Offset);
            return list;
        }
        #endregion
    }
}

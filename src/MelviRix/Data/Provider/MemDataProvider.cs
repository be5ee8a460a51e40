/*
 * Keeps a file's metadata in memory: start time, sample interval, tag descriptions and one channel
 * per tag, as public fields that a reader fills and callers read directly.
 */
using System;
using System.Collections.Generic;
using MelviRix.Data.Core;

namespace MelviRix.Data.Provider
{
    public class MemDataProvider
    {
        #region definition
        public bool fastMode;
        public bool dataStatusExist;
        public List<DataMark> marks = new List<DataMark>();
        public List<TagInfo> tags = new List<TagInfo>();
        public List<IChannel> channels = new List<IChannel>();
        public int maxDataNum;
        public DateTime startTime;
        public double interval;
        #endregion

        #region public method
        public int TagNum
        {
            get
            {
                return tags.Count;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the index is outside the channel list.
        /// </summary>
        public IChannel GetChannel(int index)
        {
            return (index >= 0 && index < channels.Count) ? channels[index] : null;
        }
        #endregion

        #region protected method
        protected void CreateChannels(List<TagInfo> tags, long tags2, DateTime start, double interval, int dataNum, bool dataStatusExist, bool fastMode)
        {
            startTime = start;
            this.interval = interval;
            // A fresh list with one FastChannelData per tag, in argument order, so channel i
            // matches tag i and a later call leaves no channels from an earlier file.
            channels = new List<IChannel>();
            foreach (TagInfo tag in tags)
            {
                channels.Add(new FastChannelData());
            }
        }
        #endregion
    }
}

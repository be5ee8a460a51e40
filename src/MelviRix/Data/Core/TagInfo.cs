/*
 * Plain field-only records: a TagInfo describes one tag and holds a reference to its ChannelInfo,
 * which carries the unit, ranges and alarm settings.
 */
namespace MelviRix.Data.Core
{
    public class TagInfo
    {
        public short index;
        public string tagNo;
        public string tagComment;
        public short decimalPoint;
        public int devIndex;
        public int devChNo;
        public int dataType;
        /// <summary>
        /// The example and the tests read the unit through this reference, so a reader has to set
        /// it for every tag.
        /// </summary>
        public ChannelInfo channelInfo;
    }

    public class ChannelInfo
    {
        public int no;
        public int type;
        public string unit;
        public short decimalPoint;
        public string tagNo;
        public string tagComment;
        public double min;
        public double max;
        public double rangeMin;
        public double rangeMax;
        public double origMin;
        public double origMax;
        public short[] alarmTypes;
        public double[] alarmValues;
    }
}

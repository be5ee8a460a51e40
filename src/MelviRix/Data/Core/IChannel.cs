/*
 * Channel contract: shrink the stored data, and return its values as a list.
 */
using System.Collections;

namespace MelviRix.Data.Core
{
    public interface IChannel
    {
        void CompressData();
        IList GetDataList();
    }
}

/*
 * Empty class, held in a list by the in-memory provider.
 */
namespace MelviRix.Data.Core
{
    public class DataMark
    {
    }
}

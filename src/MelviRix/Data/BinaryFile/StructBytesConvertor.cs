/*
 * Copies structs to and from byte arrays in the marshaler's layout, pinning each array so its
 * address stays fixed while the native copy reads or writes through it.
 */
using System.Runtime.InteropServices;

namespace MelviRix.Data.BinaryFile
{
    public static class StructBytesConvertor
    {
        #region public method
        public static byte[] StructToBytes<T>(T structure) where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf<T>()];
            GCHandle pinned = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            // false because the array is newly allocated and holds no earlier marshaled data to
            // release.
            Marshal.StructureToPtr(structure, pinned.AddrOfPinnedObject(), false);
            pinned.Free();
            return bytes;
        }

        public static T BytesToStruct<T>(byte[] bytes, int offset) where T : struct
        {
            GCHandle pinned = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T structure = Marshal.PtrToStructure<T>(pinned.AddrOfPinnedObject() + offset);
            pinned.Free();
            return structure;
        }
        #endregion
    }
}

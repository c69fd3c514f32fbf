using System.IO;
using System.Runtime.InteropServices;

namespace PELBEVAN.Utilities
{
    public static class ReadWriteStruct
    {
        public static void WriteTo<T>(BinaryWriter writer, T value)  where T : struct
        {
            // The buffer size comes from marshalling layout, not the managed size, so the
            // attributes on T decide the record width.
            byte[] buffer = new byte[Marshal.SizeOf(value)];
            GCHandle Gch = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                // Passing false means the unmanaged fields already in the buffer are not freed
                // before the write.
                Marshal.StructureToPtr(value, Gch.AddrOfPinnedObject(), false);
            }
            finally
            {
                Gch.Free();
            }

            writer.Write(buffer);
        }

        public static T ReadFrom<T>(BinaryReader reader) where T : struct
        {
            // A short read at end of stream returns fewer bytes, which would leave PtrToStructure
            // reading past the end of the buffer, so it is refused.
            byte[] buffer = reader.ReadBytes(Marshal.SizeOf(typeof(T)));
            if (buffer.Length < Marshal.SizeOf(typeof(T)))
                throw new EndOfStreamException();
            GCHandle Gch = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            try
            {
                return (T)Marshal.PtrToStructure(Gch.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                Gch.Free();
            }
        }
    }
}

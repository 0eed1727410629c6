using System.Runtime.InteropServices;

namespace DalroBex
{
    public partial class Listener
    {
        /// <summary>
        /// Writes the two-byte type code and then the value's own bytes, the layout ReadValue reads
        /// back with ReadScalarValue after the code.
        /// </summary>
        public static void WriteScalarValue<T>(Span<byte> destination, UInt16 typeCode, T value) where T : struct
        {
            MemoryMarshal.Cast<byte, UInt16>(destination)[0] = typeCode;
            MemoryMarshal.Write(destination.Slice(2), in value);
        }
    }
}

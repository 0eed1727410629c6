/*
 * An array with an offset and a length; copying the struct copies the array reference, not its
 * bytes.
 */
namespace App.ResourceLocations
{
    struct ByteBuffer
    {
        public byte[] Payload;
        public int PayloadOffset;
        public int PayloadLength;
    }
}

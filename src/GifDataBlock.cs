/*
 * One GIF data sub-block: its size byte and the bytes it carries.
 */
namespace Calrora
{
    internal struct GifDataBlock
    {
        public byte blockSize;
        public byte[] textData;
    }
}

/*
 * Fields of a GIF application extension, with its payload held as data sub-blocks.
 */
using System.Collections.Generic;

namespace Calrora
{
    internal struct GifApplicationExtension
    {
        public byte extensionIntroducer;
        public byte extensionLabel;
        public byte blockSize;
        public List<GifDataBlock> applicationDataList;
    }
}

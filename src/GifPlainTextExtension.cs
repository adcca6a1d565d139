/*
 * Fields of a GIF plain text extension, with its text held as data sub-blocks.
 */
using System.Collections.Generic;

namespace Calrora
{
    internal struct GifPlainTextExtension
    {
        public byte extensionIntroducer;
        public byte plainTextLabel;
        public byte blockSize;
        public List<GifDataBlock> plainTextDataList;
    }
}

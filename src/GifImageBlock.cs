/*
 * A parsed GIF image descriptor: the frame's position and size, flags, an optional local color
 * table and the compressed pixel data as sub-blocks.
 */
using System.Collections.Generic;

namespace Calrora
{
    internal struct GifImageBlock
    {
        public byte imageSeparator;
        public ushort imageLeftPosition;
        public ushort imageTopPosition;
        public ushort imageWidth;
        public ushort imageHeight;
        public bool doesLocalColorTableExist;
        public bool isInterlacingEnabled;
        public bool doesLocalSortFlagExist;
        public int localColorTableSize;
        public List<byte[]> localColorTable;
        /// <summary>
        /// In GIF, this sets the initial code width of the LZW-compressed data in imageDataList.
        /// </summary>
        public byte lzwMinimumCodeSize;
        public List<GifDataBlock> imageDataList;
    }
}

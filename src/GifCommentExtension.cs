/*
 * Fields of a GIF comment extension: introducer and label bytes, then its comment sub-blocks.
 */
using System.Collections.Generic;

namespace Calrora
{
    internal struct GifCommentExtension
    {
        public byte extensionIntroducer;
        public byte commentLabel;
        public List<GifDataBlock> commentDataList;
    }
}

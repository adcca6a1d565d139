/*
 * A parsed GIF graphics control extension, holding how a frame is disposed, its delay and an
 * optional transparent color index.
 */
namespace Calrora
{
    internal struct GifGraphicsControlExtension
    {
        public byte extensionIntroducer;
        public byte graphicsControlLabel;
        public byte blockSize;
        /// <summary>
        /// Stored as a ushort whose value matches the nested DisposalMethod enum, 0 to 3.
        /// </summary>
        public ushort disposalMethod;
        public bool doesTransparentColorFlagExist;
        /// <summary>
        /// In the GIF format this delay counts hundredths of a second.
        /// </summary>
        public ushort delayTime;
        public byte transparentColorIndex;
        public byte blockTerminator;

        /// <summary>
        /// The values 0 to 3 that GifDataFormatterUtility reads from the packed field.
        /// </summary>
        public enum DisposalMethod : ushort
        {
            Unspecified,
            DoNotDispose,
            RestoreToBg,
            RestorePrev
        }
    }
}

/*
 * Writes tiny GIF89a files byte by byte and checks three pieces against them:
 * GifDataFormatterUtility reading every block into a GifDataFormat and refusing broken input,
 * GifDecoderUtility turning frames into bottom-up textures that follow delay, disposal,
 * transparency and interlacing, and GifHandler ignoring a second GIF while one is still decoding.
 * Gif and Frame build the files, Decode runs the decoder inside an engine coroutine, and Rgba
 * turns pixels into text so whole pictures compare as strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrora.Internal;
using Calrora.Internal.Utility;
using UnityEngine;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// GIF banners on platforms without a web view: parsing the file's blocks and decoding its
    /// frames, on small GIFs written here.
    /// </summary>
    [Collection("Engine")]
    public class GifRuleTests
    {
        /// <summary>
        /// All four bytes zero, alpha included: the pixel expected where frame 0 of Animation draws
        /// its transparent index 0 on an empty canvas.
        /// </summary>
        private static readonly Color32 Clear = new Color32(0, 0, 0, 0);
        private static readonly Color32 Black = new Color32(0, 0, 0, 255);
        private static readonly Color32 Red = new Color32(255, 0, 0, 255);
        private static readonly Color32 Green = new Color32(0, 255, 0, 255);
        private static readonly Color32 Blue = new Color32(0, 0, 255, 255);

        /// <summary>
        /// 2x2, four frames: the whole picture (index 0 transparent, kept), a red dot at (1,1)
        /// (then back to the background), a transparent dot (disposal left unspecified), and a
        /// blue dot at (0,0).
        /// </summary>
        private static readonly byte[] Animation = Gif(2, 2,
            Frame(disposal: 1, delay: 5, transparent: 0, left: 0, top: 0, width: 2, interlaced: false, 0, 1, 2, 3),
            Frame(disposal: 2, delay: 0, transparent: -1, left: 1, top: 1, width: 1, interlaced: false, 1),
            Frame(disposal: 0, delay: 2, transparent: 2, left: 0, top: 0, width: 1, interlaced: false, 2),
            Frame(disposal: 1, delay: 10, transparent: -1, left: 0, top: 0, width: 1, interlaced: false, 3));

        [Fact]
        public void BlocksAreReadUpToTheTrailerAndBrokenDataIsRefused()
        {
            var formatter = new GifDataFormatterUtility();
            var format = new GifDataFormat();
            Assert.True(formatter.TrySetGifData(Animation, ref format));
            Assert.Equal(2, format.logicalScreenWidth);
            Assert.Equal(4, format.globalColorTable.Count);
            Assert.Equal(new[] { 5, 0, 2, 10 }, format.graphicsControlExtensionList.Select(control => (int)control.delayTime));
            Assert.Equal(new[] { 1, 2, 0, 1 }, format.graphicsControlExtensionList.Select(control => (int)control.disposalMethod));
            Assert.Equal(new[] { true, false, true, false }, format.graphicsControlExtensionList.Select(control => control.doesTransparentColorFlagExist));
            Assert.Equal(new[] { 0, 1, 0, 0 }, format.imageBlockList.Select(image => (int)image.imageLeftPosition));
            Assert.Equal(3, format.applicationExtension.applicationDataList.Single().blockSize);
            Assert.Equal(0x3B, format.trailer);

            // Changing the third byte makes the signature GIX89a, which throws rather than
            // returning false; an empty array throws its own exception type.
            var broken = (byte[])Animation.Clone();
            broken[2] = (byte)'X';
            Assert.Throws<GifFormatDataInvalidException>(() => formatter.TrySetGifData(broken, ref format));
            Assert.Throws<GifFormatDataEmptyException>(() => formatter.TrySetGifData(Array.Empty<byte>(), ref format));
            // Dropping the last four bytes removes the last frame's two data bytes, its zero
            // terminator and the trailer, and that gives false, not an exception.
            Assert.False(formatter.TrySetGifData(Animation[..^4], ref format));
            // The trailer is replaced by introducer 0x21 with label 0x99, which the parser does
            // not know, then a new trailer; this is refused with false.
            var unknownBlock = Animation[..^1].Concat(new byte[] { 0x21, 0x99, 0x3B }).ToArray();
            Assert.False(formatter.TrySetGifData(unknownBlock, ref format));
        }

        [Fact]
        public void FramesFollowTheirDelaysDisposalTransparencyAndInterlacing()
        {
            var frames = Decode(Animation, out var recorded);
            Assert.Empty(recorded);
            // Stored delays of 5, 0, 2 and 10 hundredths become seconds, and frame 1's zero delay
            // comes out as 0.1 s, the same as 10.
            Assert.Equal(new[] { 0.05f, 0.1f, 0.02f, 0.1f }, frames.Select(frame => frame.delayBeforeNextTexture));
            // Rows run from the bottom, as in a texture.
            Assert.Equal(Rgba(Green, Blue, Clear, Red), Rgba(frames[0].texture.GetPixels32()));
            // Frame 0's disposal 1 keeps its picture, so frame 1 only turns the bottom-right blue
            // into red, second in bottom-up order.
            Assert.Equal(Rgba(Green, Red, Clear, Red), Rgba(frames[1].texture.GetPixels32()));
            // Frame 1's disposal 2 leaves all four pixels opaque black, table index 0, the
            // formerly clear one included, and frame 2's single pixel uses its own transparent
            // index 2, so it draws nothing.
            Assert.Equal(Rgba(Black, Black, Black, Black), Rgba(frames[2].texture.GetPixels32()));
            // Frame 2's disposal 0 keeps the canvas, so frame 3's blue dot at GIF (0,0), the
            // top-left, lands third in bottom-up order.
            Assert.Equal(Rgba(Black, Black, Blue, Black), Rgba(frames[3].texture.GetPixels32()));

            // Interlaced rows arrive as 0, 2, 1, 3.
            var interlaced = Gif(1, 4, Frame(disposal: 0, delay: 0, transparent: -1, left: 0, top: 0, width: 1, interlaced: true, 1, 3, 2, 0));
            // A 1x4 column: stream values 1, 3, 2, 0 fill rows 0, 2, 1, 3, giving red, green,
            // blue, black from the top, read back here from the bottom.
            Assert.Equal(Rgba(Black, Blue, Green, Red), Rgba(Decode(interlaced, out _).Single().texture.GetPixels32()));

            var broken = (byte[])Animation.Clone();
            broken[0] = (byte)'J';
            // A bad signature reaches the handler given to the decoder instead of being thrown,
            // and no frame list is delivered.
            Assert.Null(Decode(broken, out recorded));
            Assert.IsType<GifFormatDataInvalidException>(Assert.Single(recorded));
        }

        [Fact]
        public void AGifHandedInWhileAnotherIsDecodingIsDropped()
        {
            var host = RuleTests.FreshEngine();
            var recorded = new List<Exception>();
            var handler = RuleTests.Recorder(recorded);
            var gifs = new GifHandler(host, handler, new RuntimeThreadDispatcher(), new CoroutineUtility(handler));
            var ready = 0;
            gifs.OnGifReady += () => ready++;

            gifs.InitiateGifProcessing(Animation);
            RuleTests.RunUntil(() => gifs.CurrentGifPlaybackState == GifPlaybackState.InitialFrameDecoded);
            // Handed in once the 2x2 GIF has its first frame decoded, this 1x4 GIF must be
            // dropped; the width check below tells which one was kept.
            gifs.InitiateGifProcessing(Gif(1, 4, Frame(disposal: 0, delay: 0, transparent: -1, left: 0, top: 0, width: 1, interlaced: false, 1, 3, 2, 0)));
            RuleTests.RunUntil(() => ready > 0);
            EngineHost.RunFor(0.5f);

            Assert.Equal(1, ready);
            Assert.Empty(recorded);
            Assert.Equal(2, gifs.GetInitialFrame().width);
        }

        /// <summary>
        /// Each pixel becomes RRGGBBAA hex, Red for example FF0000FF, joined with spaces.
        /// </summary>
        private static string Rgba(params Color32[] pixels) =>
            string.Join(" ", pixels.Select(pixel => $"{pixel.r:X2}{pixel.g:X2}{pixel.b:X2}{pixel.a:X2}"));

        /// <summary>
        /// Decodes the first frame and then the rest, as the GIF handler does.
        /// </summary>
        private static List<GifTexture> Decode(byte[] gif, out List<Exception> recorded)
        {
            var host = RuleTests.FreshEngine();
            recorded = new List<Exception>();
            var decoder = new GifDecoderUtility(RuleTests.Recorder(recorded), new RuntimeThreadDispatcher());
            RuleTests.Drain(decoder.SetGifDataFormat(gif));
            List<GifTexture> frames = null;
            var done = false;

            IEnumerator Run()
            {
                yield return decoder.GetInitialTextureCoroutine(_ => { });
                yield return decoder.GetTextureListCoroutine(list => frames = list);
                // Set only after both coroutines have finished, so RunUntil returns with frames
                // filled, or still null when the data was refused.
                done = true;
            }

            host.StartCoroutine(Run());
            RuleTests.RunUntil(() => done);
            return frames;
        }

        /// <summary>
        /// A GIF89a with a global table of black, red, green and blue (background black) and a
        /// looping application extension.
        /// </summary>
        private static byte[] Gif(int width, int height, params byte[][] frames)
        {
            var gif = new List<byte>(Encoding.ASCII.GetBytes("GIF89a"));
            // Width and height as little-endian 16-bit values with only the low byte written, so
            // both stay under 256; 0x81 sets the global table flag with size field 1, a table of
            // 2^(1+1) = 4 colours; background index and aspect are 0, then the 12 RGB bytes.
            gif.AddRange(new byte[] { (byte)width, 0, (byte)height, 0, 0x81, 0, 0, 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255 });
            gif.AddRange(new byte[] { 0x21, 0xFF, 0x0B }.Concat(Encoding.ASCII.GetBytes("NETSCAPE2.0")).Concat(new byte[] { 3, 1, 0, 0, 0 }));
            gif.AddRange(frames.SelectMany(frame => frame));
            gif.Add(0x3B);
            return gif.ToArray();
        }

        /// <summary>
        /// A graphic control extension and an image of palette indices. Each index is coded after a
        /// clear code, so every code stays three bits wide.
        /// </summary>
        private static byte[] Frame(int disposal, int delay, int transparent, int left, int top, int width, bool interlaced, params byte[] pixels)
        {
            // With minimum code size 2 the clear code is 4 and the end code 5, so pixels 1 and 3
            // give codes 4, 1, 4, 3, 5.
            var codes = pixels.SelectMany(pixel => new[] { 4, (int)pixel }).Append(5).ToArray();
            // Codes are packed least significant bit first, three bits each: three codes take 9
            // bits, so (9 + 7) / 8 = 2 bytes.
            var data = new byte[(codes.Length * 3 + 7) / 8];
            for (var bit = 0; bit < codes.Length * 3; bit++)
            {
                if ((codes[bit / 3] >> (bit % 3) & 1) == 1)
                {
                    data[bit / 8] |= (byte)(1 << (bit % 8));
                }
            }

            // The packed control byte holds disposal in bits 2 to 4 and the transparency flag in
            // bit 0, and a negative transparent index clears the flag and writes 0; the image
            // descriptor takes height as pixel count / width and 0x40 for interlacing, then come
            // code size 2 and one data sub-block.
            var frame = new List<byte>
            {
                0x21, 0xF9, 4, (byte)(disposal << 2 | (transparent >= 0 ? 1 : 0)), (byte)delay, 0, (byte)Math.Max(transparent, 0), 0,
                0x2C, (byte)left, 0, (byte)top, 0, (byte)width, 0, (byte)(pixels.Length / width), 0, (byte)(interlaced ? 0x40 : 0),
                2, (byte)data.Length
            };
            frame.AddRange(data);
            frame.Add(0);
            return frame.ToArray();
        }
    }
}

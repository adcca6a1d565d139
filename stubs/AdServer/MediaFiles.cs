// Stand-in for the ad backend: the media it serves (silent WAV, blank PNG, small animated GIF).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace AdServer
{
    public static class MediaFiles
    {
        private const int WavSampleRate = 8000;

        /// <summary>
        /// Silent 8-bit mono PCM WAV at 8000 Hz, lasting the given milliseconds.
        /// </summary>
        public static byte[] Wav(long milliseconds)
        {
            var dataSize = (int)(milliseconds * WavSampleRate / 1000);
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + dataSize);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1); // PCM
            writer.Write((short)1); // channels
            writer.Write(WavSampleRate);
            writer.Write(WavSampleRate); // bytes per second
            writer.Write((short)1); // block align
            writer.Write((short)8); // bits per sample
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataSize);
            for (var i = 0; i < dataSize; i++)
            {
                writer.Write((byte)0x80); // 8-bit PCM is unsigned, so 128 is silence
            }
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// White 8-bit greyscale PNG of the given size.
        /// </summary>
        public static byte[] Png(int width, int height)
        {
            var rows = new byte[(width + 1) * height];
            for (var i = 0; i < rows.Length; i++)
            {
                // Each row starts with filter type 0 (none).
                rows[i] = i % (width + 1) == 0 ? (byte)0 : (byte)0xFF;
            }
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(rows, 0, rows.Length);
            }

            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8; // bit depth; colour type 0 (greyscale), standard compression, filter, no interlace

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            WritePngChunk(png, "IHDR", header);
            WritePngChunk(png, "IDAT", compressed.ToArray());
            WritePngChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WritePngChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            // The CRC covers the type and the data, not the length.
            WriteBigEndian(chunk, data.Length + 8, (int)Crc32(chunk, 4, data.Length + 4));
            png.Write(chunk);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] buffer, int offset, int count)
        {
            var crc = 0xFFFFFFFFu;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= buffer[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return ~crc;
        }

        private static readonly byte[] GifPalette =
        {
            0xF0, 0xF0, 0xF0,
            0x30, 0x30, 0x30,
            0xC8, 0x3C, 0x3C,
            0x3C, 0x3C, 0xC8
        };

        private const int GifFrames = 3;
        private const int GifMinimumCodeSize = 2; // four colours
        private const int GifFrameDelay = 50; // hundredths of a second

        /// <summary>
        /// Looping GIF89a of three frames with a four-colour global table: a coloured bar that
        /// moves across a light background. Every frame has a graphic control extension with
        /// disposal 2 (restore to background) and a half-second delay, and is not interlaced.
        /// </summary>
        public static byte[] Gif(int width, int height)
        {
            var gif = new MemoryStream();
            gif.Write(Encoding.ASCII.GetBytes("GIF89a"));
            WriteLittleEndian(gif, width);
            WriteLittleEndian(gif, height);
            // Global table present, colour resolution 2 bits, table of 2^(1+1) entries.
            gif.WriteByte(0x80 | 0x10 | (GifMinimumCodeSize - 1));
            gif.WriteByte(0); // background colour index
            gif.WriteByte(0); // pixel aspect ratio
            gif.Write(GifPalette);

            gif.Write(new byte[] { 0x21, 0xFF, 0x0B });
            gif.Write(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
            gif.Write(new byte[] { 0x03, 0x01, 0x00, 0x00, 0x00 }); // loop forever

            for (var frame = 0; frame < GifFrames; frame++)
            {
                gif.Write(new byte[] { 0x21, 0xF9, 0x04, 2 << 2 });
                WriteLittleEndian(gif, GifFrameDelay);
                gif.Write(new byte[] { 0x00, 0x00 }); // transparent index (unused), terminator

                gif.WriteByte(0x2C);
                WriteLittleEndian(gif, 0);
                WriteLittleEndian(gif, 0);
                WriteLittleEndian(gif, width);
                WriteLittleEndian(gif, height);
                gif.WriteByte(0); // no local table, not interlaced

                gif.WriteByte(GifMinimumCodeSize);
                var data = LzwEncode(GifFramePixels(width, height, frame), GifMinimumCodeSize);
                for (var offset = 0; offset < data.Length; offset += 255)
                {
                    var length = Math.Min(255, data.Length - offset);
                    gif.WriteByte((byte)length);
                    gif.Write(data, offset, length);
                }
                gif.WriteByte(0);
            }
            gif.WriteByte(0x3B);
            return gif.ToArray();
        }

        private static byte[] GifFramePixels(int width, int height, int frame)
        {
            var pixels = new byte[width * height];
            var barStart = frame * width / GifFrames;
            var barEnd = (frame + 1) * width / GifFrames;
            for (var y = 0; y < height; y++)
            {
                for (var x = barStart; x < barEnd; x++)
                {
                    pixels[y * width + x] = (byte)(1 + frame % 3);
                }
            }
            return pixels;
        }

        private static void WriteLittleEndian(Stream stream, int value)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
        }

        /// <summary>
        /// GIF variable-width LZW, codes packed from the least significant bit. The code width
        /// grows once the next free code passes 2^width, and a clear code restarts the table when
        /// it is full at 4096 codes.
        /// </summary>
        private static byte[] LzwEncode(byte[] pixels, int minimumCodeSize)
        {
            var clearCode = 1 << minimumCodeSize;
            var endCode = clearCode + 1;
            var output = new List<byte>();
            var bitBuffer = 0;
            var bitCount = 0;
            var width = minimumCodeSize + 1;
            var nextCode = endCode + 1;
            var table = new Dictionary<int, int>();

            void Write(int code)
            {
                bitBuffer |= code << bitCount;
                bitCount += width;
                while (bitCount >= 8)
                {
                    output.Add((byte)bitBuffer);
                    bitBuffer >>= 8;
                    bitCount -= 8;
                }
            }

            Write(clearCode);
            int prefix = pixels[0];
            for (var i = 1; i < pixels.Length; i++)
            {
                // A string is its prefix code plus one pixel, keyed as prefix * 256 + pixel.
                var key = (prefix << 8) | pixels[i];
                if (table.TryGetValue(key, out var code))
                {
                    prefix = code;
                    continue;
                }
                Write(prefix);
                if (nextCode == 4096)
                {
                    Write(clearCode);
                    table.Clear();
                    nextCode = endCode + 1;
                    width = minimumCodeSize + 1;
                }
                else
                {
                    table[key] = nextCode++;
                    if (nextCode > 1 << width && width < 12)
                    {
                        width++;
                    }
                }
                prefix = pixels[i];
            }
            Write(prefix);
            // A decoder adds one more entry after the last code, so the end code may need the
            // next width.
            if (nextCode >= 1 << width && width < 12)
            {
                width++;
            }
            Write(endCode);
            if (bitCount > 0)
            {
                output.Add((byte)bitBuffer);
            }
            return output.ToArray();
        }
    }
}

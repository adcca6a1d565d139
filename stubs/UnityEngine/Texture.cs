// Stand-in for the Unity engine: textures, kept as pixel arrays; no GPU.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height)
            : base(width, height)
        {
        }

        /// <summary>
        /// The format and mipChain arguments are ignored here; Unity creates the texture in the
        /// given format, with mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : base(width, height)
        {
        }

        /// <summary>Row by row from the bottom-left; exactly width * height colours.</summary>
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != width * height)
            {
                throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled does not match the texture size.");
            }

            pixels = (Color32[])colors.Clone();
        }

        public Color32[] GetPixels32() => pixels == null ? new Color32[width * height] : (Color32[])pixels.Clone();

        /// <summary>Would upload the pixels to the GPU; there is none here.</summary>
        public void Apply()
        {
        }

        /// <summary>A texture of the size a PNG or JPEG file's header gives; null for other bytes.</summary>
        internal static Texture2D FromImageHeader(byte[] bytes, string name)
        {
            if (!ReadImageSize(bytes, out var w, out var h) || w <= 0 || h <= 0)
            {
                return null;
            }

            return new Texture2D(w, h) { name = name };
        }

        private static bool ReadImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null || d.Length < 24)
            {
                return false;
            }

            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
            {
                width = BigEndian(d, 16, 4);
                height = BigEndian(d, 20, 4);
                return true;
            }

            if (d[0] != 0xFF || d[1] != 0xD8)
            {
                return false;
            }

            for (var at = 2; at + 9 <= d.Length && d[at] == 0xFF; )
            {
                var marker = d[at + 1];
                if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                {
                    at += marker == 0xFF ? 1 : 2;
                    continue;
                }

                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = BigEndian(d, at + 5, 2);
                    width = BigEndian(d, at + 7, 2);
                    return true;
                }

                at += 2 + BigEndian(d, at + 2, 2);
            }

            return false;
        }

        private static int BigEndian(byte[] d, int at, int count)
        {
            var value = 0;
            for (var i = 0; i < count; i++)
            {
                value = (value << 8) | d[at + i];
            }

            return value;
        }
    }
}

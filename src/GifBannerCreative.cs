using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Calrora
{
    /// <summary>
    ///     A structure for the formatted GIF file data.
    /// </summary>
    [PublicAPI]
    internal class GifDataFormat
    {
        public ushort logicalScreenWidth; // a 16-bit (2 bytes) integer specifying the logical screen width in pixels
        public ushort logicalScreenHeight; // a 16-bit (2 bytes) integer specifying the logical screen height in pixels

        public bool
            doesGlobalColorTableExist; // a boolean flag. A value of 1 indicates that the Global Color Table exists in the Logical Screen Descriptor block

        public int colorResolution; // a 3-bit integer describing the amount of colors each primary color can represent

        public bool
            doesSortFlagExist; // a boolean flag. A value of 1 indicates that the Global Color Table is sorted in order of decreasing importance

        /// <summary>
        /// In the GIF format the table holds 2^(value+1) colours, e.g. 7 gives 256 entries of three
        /// bytes.
        /// </summary>
        public int globalColorTableSize; // a 3-bit integer specifying the global color table size 

        public int
            backgroundColorIndex; // a 1-byte integer specifying the background color index relative to the global color table

        public byte
            pixelAspectRatio; // a 1-byte integer specifying the pixel aspect velocity of the pixel as they will appear inside a file

        // The global color table is used by any image in the file that doesn’t have its own local color table
        public List<byte[]>
            globalColorTable; // a list of 3 byte arrays, each byte array describes r,g and b channels of a color

        // Create a block that has image data 
        public List<GifImageBlock> imageBlockList;

        // Define the frame attributes
        public List<GifGraphicsControlExtension> graphicsControlExtensionList;

        // Store meta data (where is the data created, what tool was used to create it etc..) 
        public List<GifCommentExtension> commentExtensionList;

        // Render text on the frame
        public List<GifPlainTextExtension> plainTextExtensionList;

        // Currently only 'NETSCAPE2.0' application extension type in use
        public GifApplicationExtension applicationExtension;

        // Indicator that marks the end of the data stream	
        public byte trailer; // 1 byte acting like a end marker of the data stream

        /// <summary>
        /// All lists and the application extension start null; whoever fills this object must
        /// create them before adding to them.
        /// </summary>
        public GifDataFormat()
        {
        }
    }

    /// <summary>
    ///     A structure containing the necessary data representing a GIF file's texture frame.
    /// </summary>
    internal class DecodedGifTextureData
    {
        /// <summary>
        /// Width and height are fixed at construction, so pixels must hold exactly width * height
        /// entries.
        /// </summary>
        public readonly ushort width;
        public readonly ushort height;
        public Color32[] pixels;
        public float delay;

        internal DecodedGifTextureData(ushort width, ushort height)
        {
            this.width = width;
            this.height = height;
            // A blank canvas, which a frame after one with no disposal method starts from.
            pixels = new Color32[width * height];
        }

        /// <summary>
        ///     Sets the specified pixel at a specified index using the pixels array's property.
        /// </summary>
        /// <param name="x">The x coordinate index of a specific texture frame's pixel.</param>
        /// <param name="y">The y coordinate index of a specific texture frame's pixel.</param>
        /// <param name="col">The specific colour to set the pixel to.</param>
        internal void SetPixel(int x, int y, Color32 col)
        {
            // Rows are stored one after another, e.g. width 100 and (3, 2) give index 203.
            pixels[y * width + x] = col;
        }

        /// <summary>
        ///     Sets the pixel array for a specific texture frame.
        /// </summary>
        /// <param name="targetPixels">The targeted pixels (frame) to set.</param>
        internal void SetPixels32(Color32[] targetPixels)
        {
            // Stores the array reference without copying it, so later writes to targetPixels show
            // up in this frame.
            pixels = targetPixels;
        }
    }

    /// <summary>
    ///     The Texture information for a single frame's texture and the time to wait before playing the next (if it exists).
    /// </summary>
    [PublicAPI]
    [System.Serializable]
    internal class GifTexture
    {
        /// <summary>
        ///     The texture associated with a single frame.
        /// </summary>
        public Texture2D texture;

        /// <summary>
        ///     The delay associate with a single texture frame.
        /// </summary>
        public float delayBeforeNextTexture;

        public GifTexture(DecodedGifTextureData textureData)
        {
            // One texture per frame, with no mipmaps, bilinear filtering and clamped edges.
            Texture2D generatedTexture = new Texture2D(textureData.width, textureData.height, TextureFormat.ARGB32,
                false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            // Unity needs pixels.Length to match width * height here.
            generatedTexture.SetPixels32(textureData.pixels);
            // Apply uploads the pixels; without it the texture keeps showing its initial contents.
            generatedTexture.Apply();

            texture = generatedTexture;
            // The delay is copied unchanged, so it keeps the unit of DecodedGifTextureData.delay.
            delayBeforeNextTexture = textureData.delay;
        }
    }
}

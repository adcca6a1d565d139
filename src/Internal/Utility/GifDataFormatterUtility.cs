/*
 * Parses a GIF byte array into a GifDataFormat passed by ref, moving through the data with a
 * shared byteIndex cursor that each step advances past what it consumed. TrySetGifData throws for
 * empty input or a missing "GIF" signature. It then reads the logical screen descriptor and the
 * optional global color table, and passes control to a block loop. The loop dispatches on
 * introducer bytes (0x2C image, 0x21 extension chosen by label, 0x3B trailer). Each Set method
 * appends a record to the matching list on gifDataFormat. Errors during the block stage, such as
 * reading past the end of the array, are caught and reported as false.
 */
using System;
using System.Collections.Generic;
namespace Calrora.Internal.Utility
{
    internal class GifDataFormatterUtility
    {
        /// <summary>
        /// Returns true only once the trailer byte is reached. If false is returned, gifDataFormat
        /// may already hold the header and some blocks.
        /// </summary>
        public bool TrySetGifData(byte[] gifByteData, ref GifDataFormat gifDataFormat)
        {
            if (gifByteData == null || gifByteData.Length == 0)
            {
                AMDebug.LogDebug("Failed to set GIF data: Byte data is empty.");
                
                throw new GifFormatDataEmptyException("Failed to set GIF data: Byte data is empty.");
            }
            
            var byteIndex = 0;
            
            // Only the block stage catches exceptions. An array too short for the 13-byte header
            // throws an index or argument exception from here.
            if (!TrySetGifHeader(gifByteData, ref byteIndex, ref gifDataFormat))
            {
                AMDebug.LogDebug("Failed to set GIF header: Signature not found.");

                throw new GifFormatDataInvalidException("Failed to set GIF header: Signature not found.");
            }
            
            if (!TrySetGifBlock(gifByteData, ref byteIndex, ref gifDataFormat))
            {
                return false;
            }
            
            return true;
        }
        private bool TrySetGifHeader(byte[] gifByteData, ref int byteIndex, ref GifDataFormat gifDataFormat)
        {
            // Checks only the three signature bytes. The three version bytes are not read, and the
            // screen descriptor starts at offset 6.
            if (gifByteData[0] != 0x47 || gifByteData[1] != 0x49 || gifByteData[2] != 0x46)
            {
                return false;
            }
            
            // Set Logical Screen Descriptor
            
            gifDataFormat.logicalScreenWidth = BitConverter.ToUInt16(gifByteData, 6);
            // Width and height are 16-bit fields at offsets 6 and 8, read with BitConverter in the
            // platform's byte order.
            gifDataFormat.logicalScreenHeight = BitConverter.ToUInt16(gifByteData, 8);
            // Byte 10 is a packed field, and bit 7 marks a global color table.
            gifDataFormat.doesGlobalColorTableExist = (gifByteData[10] & 0x80) == 0x80;
            // Bits 4 to 6 hold the color resolution minus one. For example, 0x70 maps to 8 and
            // 0x00 maps to 1.
            gifDataFormat.colorResolution = (gifByteData[10] & 0x70) switch
            {
                0x70 => 8,
                0x60 => 7,
                0x50 => 6,
                0x40 => 5,
                0x30 => 4,
                0x20 => 3,
                0x10 => 2,
                0x00 => 1,
                _ => 1
            };
            gifDataFormat.doesSortFlagExist = (gifByteData[10] & 0x08) == 0x08;
            // The low three bits N give 2^(N+1) entries. For example, 0x07 gives 256 and 0x00
            // gives 2. The size is set even when no table exists.
            var provisionalGlobalColorTableSize = (gifByteData[10] & 0x07) + 1;
            gifDataFormat.globalColorTableSize = (int)Math.Pow(2, provisionalGlobalColorTableSize);
            gifDataFormat.backgroundColorIndex = gifByteData[11];
            gifDataFormat.pixelAspectRatio = gifByteData[12];
            
            // 13 is the 6-byte signature and version plus the 7-byte screen descriptor.
            byteIndex = 13;
            
            // Set Global Color Table
            if (gifDataFormat.doesGlobalColorTableExist)
            {
                gifDataFormat.globalColorTable = new List<byte[]>();
            
                // Each entry is three bytes (red, green, blue), so a 256-entry table consumes 768
                // bytes.
                for (var i = byteIndex; i < byteIndex + (gifDataFormat.globalColorTableSize * 3); 
                     i += 3)
                {
                    gifDataFormat.globalColorTable.Add(new[]
                        { gifByteData[i], gifByteData[i + 1], gifByteData[i + 2] });
                }
            
                // The cursor now points at the first block after the header.
                byteIndex = byteIndex + (gifDataFormat.globalColorTableSize * 3);
            }
            
            return true;
        }
        
        private bool TrySetGifBlock(byte[] gifByteData, ref int byteIndex, ref GifDataFormat gifDataFormat)
        {
            try
            {
                // Every pass starts at index 13 or later, so the starting value of 0 cannot
                // trigger the stall check on the first pass.
                var previousByteIndex = 0;
                while (true)
                {
                    // The index is captured before a handler advances byteIndex. If two passes see
                    // the same index, no progress was made. An unknown introducer byte therefore
                    // ends parsing with false on its second pass.
                    var index = byteIndex;
                    if (gifByteData[index] == 0x2C)
                    {
                        SetImageBlock(gifByteData, ref byteIndex, ref gifDataFormat);
                    }
                    else if (gifByteData[index] == 0x21)
                    {
                        switch (gifByteData[index + 1])
                        {
                            case 0xF9: // Graphics Control Extension
                                SetGraphicsControlExtension(gifByteData, ref byteIndex, ref gifDataFormat);
                                break;
                            case 0xFE: // Comment Extension
                                SetCommentExtension(gifByteData, ref byteIndex, ref gifDataFormat);
                                break;
                            case 0x01: // Plain Text Extension
                                SetPlainTextExtension(gifByteData, ref byteIndex, ref gifDataFormat);
                                break;
                            case 0xFF: // Application Extension
                                SetApplicationExtension(gifByteData, ref byteIndex, ref gifDataFormat);
                                break;
                            // An unknown extension label leaves the cursor in place, so the stall
                            // check ends the loop with false.
                            default:
                                break;
                        }
                    }
                    else if (gifByteData[index] == 0x3B) // Trailer
                    {
                        // The trailer is the only way out of the loop that leads to true.
                        gifDataFormat.trailer = gifByteData[byteIndex];
                        
                        ++byteIndex;
                        
                        break;
                    }
                    
                    if(previousByteIndex == index)
                    {
                        AMDebug.LogDebug("Failed to set GIF image block: Stuck in infinite loop.");
                                
                        return false;
                    }

                    previousByteIndex = index;
                }
            }
            catch (Exception ex)
            {
                // This also covers truncated data, where a handler indexes past the end of the
                // array.
                AMDebug.LogDebug("Failed to set GIF image block: " + ex.Message);
                
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Reads the 10-byte image descriptor (separator, four 16-bit position and size fields, one
        /// packed byte), an optional local color table, and the data sub-blocks.
        /// </summary>
        private void SetImageBlock(byte[] gifByteData, ref int byteIndex, ref GifDataFormat gifDataFormat)
        {
            var provisionalImageBlock = new GifImageBlock();

            // Set Image Descriptor

            provisionalImageBlock.imageSeparator = gifByteData[byteIndex];
            ++byteIndex;

            provisionalImageBlock.imageLeftPosition = BitConverter.ToUInt16(gifByteData, byteIndex);
            byteIndex += 2;

            provisionalImageBlock.imageTopPosition = BitConverter.ToUInt16(gifByteData, byteIndex);
            byteIndex += 2;

            provisionalImageBlock.imageWidth = BitConverter.ToUInt16(gifByteData, byteIndex);
            byteIndex += 2;

            provisionalImageBlock.imageHeight = BitConverter.ToUInt16(gifByteData, byteIndex);
            byteIndex += 2;

            // Bit 7 of the packed byte is the local table flag, bit 6 interlace, and bit 5 sort.
            // The low three bits hold the size.
            provisionalImageBlock.doesLocalColorTableExist = (gifByteData[byteIndex] & 0x80) == 0x80;
            provisionalImageBlock.isInterlacingEnabled = (gifByteData[byteIndex] & 0x40) == 0x40;
            provisionalImageBlock.doesLocalSortFlagExist = (gifByteData[byteIndex] & 0x20) == 0x20;

            var provisionalLocalColorTableSize = (gifByteData[byteIndex] & 0x07) + 1;
            // Uses the same 2^(N+1) rule as the global table. For example, low bits 0x02 give 8
            // entries.
            provisionalImageBlock.localColorTableSize = (int)Math.Pow(2, provisionalLocalColorTableSize);

            ++byteIndex;

            // Set Local Color Table

            if (provisionalImageBlock.doesLocalColorTableExist)
            {
                provisionalImageBlock.localColorTable = new List<byte[]>();

                for (var i = byteIndex; i < byteIndex + (provisionalImageBlock.localColorTableSize * 3); i += 3)
                {
                    provisionalImageBlock.localColorTable.Add(new[]
                        { gifByteData[i], gifByteData[i + 1], gifByteData[i + 2] });
                }

                byteIndex = byteIndex + (provisionalImageBlock.localColorTableSize * 3);
            }

            // Set Table Based Image Data
            
            provisionalImageBlock.lzwMinimumCodeSize = gifByteData[byteIndex];
            // Next come length-prefixed sub-blocks ended by a zero byte. For example, the bytes 03
            // a b c 00 give one 3-byte block and leave the cursor just after the 00. The
            // compressed data is stored as read, not decoded.
            ++byteIndex;

            while (true)
            {
                var blockSize = gifByteData[byteIndex];
                ++byteIndex;

                if (blockSize == 0)
                {
                    break;
                }

                var provisionalGifDataBlock = new GifDataBlock
                {
                    blockSize = blockSize,
                    textData = new byte[blockSize]
                };


                for (var i = 0; i < provisionalGifDataBlock.textData.Length; ++i)
                {
                    provisionalGifDataBlock.textData[i] = gifByteData[byteIndex];
                    ++byteIndex;
                }

                // The list is created on first use, so an image with no data sub-blocks keeps
                // imageDataList null.
                if (provisionalImageBlock.imageDataList == null)
                {
                    provisionalImageBlock.imageDataList = new List<GifDataBlock>();
                }
                
                provisionalImageBlock.imageDataList.Add(provisionalGifDataBlock);
            }
            
            // Image blocks are appended in file order; the list is null until the first image
            // appears.
            if (gifDataFormat.imageBlockList == null)
            {
                gifDataFormat.imageBlockList = new List<GifImageBlock>();
            }
            
            gifDataFormat.imageBlockList.Add(provisionalImageBlock);
        }
        
        /// <summary>
        /// Reads a fixed 8-byte layout: introducer, label, block size, packed byte, 2-byte delay,
        /// transparent index and terminator. The stored block size is not used to move the cursor.
        /// </summary>
        private void SetGraphicsControlExtension(byte[] gifByteData, ref int byteIndex, ref GifDataFormat gifDataFormat)
        {
            var provisionalGraphicsControlExtension = new GifGraphicsControlExtension();
            
            provisionalGraphicsControlExtension.extensionIntroducer = gifByteData[byteIndex];
            ++byteIndex;
            
            provisionalGraphicsControlExtension.graphicsControlLabel = gifByteData[byteIndex];
            ++byteIndex;
            
            provisionalGraphicsControlExtension.blockSize = gifByteData[byteIndex];
            ++byteIndex;

            // Bits 2 to 4 of the packed byte hold the disposal method. 0x04, 0x08 and 0x0C map to
            // 1, 2 and 3, and every other value maps to 0.
            provisionalGraphicsControlExtension.disposalMethod = (gifByteData[byteIndex] & 0x1C) switch
            {
                0x04 => 1,
                0x08 => 2,
                0x0C => 3,
                _ => 0
            };
            
            provisionalGraphicsControlExtension.doesTransparentColorFlagExist = (gifByteData[byteIndex] & 0x01) == 0x01;
            ++byteIndex;

            // The GIF delay time is counted in hundredths of a second.
            provisionalGraphicsControlExtension.delayTime = BitConverter.ToUInt16(gifByteData, byteIndex);
            byteIndex += 2;

            provisionalGraphicsControlExtension.transparentColorIndex = gifByteData[byteIndex];
            ++byteIndex;
            
            provisionalGraphicsControlExtension.blockTerminator = gifByteData[byteIndex];
            ++byteIndex;
            
            // Control extensions are kept in their own list, apart from the image blocks; file
            // order is the only link between the two.
            if (gifDataFormat.graphicsControlExtensionList == null)
            {
                gifDataFormat.graphicsControlExtensionList = new List<GifGraphicsControlExtension>();
            }
            
            gifDataFormat.graphicsControlExtensionList.Add(provisionalGraphicsControlExtension);
        }
    
        /// <summary>
        /// Reads the introducer and label, then collects the comment's sub-blocks until a zero
        /// length byte.
        /// </summary>
        private void SetCommentExtension(byte[] gifByteData, ref int byteIndex, 
            ref GifDataFormat gifDataFormat)
        {
            var provisionalCommentExtension = new GifCommentExtension();
            
            provisionalCommentExtension.extensionIntroducer = gifByteData[byteIndex];
            ++byteIndex;

            provisionalCommentExtension.commentLabel = gifByteData[byteIndex];
            ++byteIndex;

            while (true)
            {
                var blockSize = gifByteData[byteIndex];
                ++byteIndex;

                if (blockSize == 0)
                {
                    break;
                }

                var provisionalGifDataBlock = new GifDataBlock
                {
                    blockSize = blockSize,
                    textData = new byte[blockSize]
                };


                for (var i = 0; i < provisionalGifDataBlock.textData.Length; ++i)
                {
                    provisionalGifDataBlock.textData[i] = gifByteData[byteIndex];
                    ++byteIndex;
                }

                if (provisionalCommentExtension.commentDataList == null)
                {
                    provisionalCommentExtension.commentDataList = new List<GifDataBlock>();
                }

                provisionalCommentExtension.commentDataList.Add(provisionalGifDataBlock);
            }
            
            if (gifDataFormat.commentExtensionList == null)
            {
                gifDataFormat.commentExtensionList = new List<GifCommentExtension>();
            }
            
            gifDataFormat.commentExtensionList.Add(provisionalCommentExtension);
        }
    
        private void SetPlainTextExtension(byte[] gifByteData, ref int byteIndex, ref GifDataFormat gifDataFormat)
        {
            var provisionalPlainTextExtension = new GifPlainTextExtension();

            provisionalPlainTextExtension.extensionIntroducer = gifByteData[byteIndex];
            ++byteIndex;

            provisionalPlainTextExtension.plainTextLabel = gifByteData[byteIndex];
            ++byteIndex;

            provisionalPlainTextExtension.blockSize = gifByteData[byteIndex];
            ++byteIndex;

            // Moves past the twelve header bytes after the block size (four 16-bit grid fields and
            // four single-byte cell and color fields) without storing them.
            byteIndex += 2;
            byteIndex += 2;
            byteIndex += 2;
            byteIndex += 2;
            ++byteIndex;
            ++byteIndex;
            ++byteIndex;
            ++byteIndex;

            // Gathers the text sub-blocks with the same length-prefix loop as the other blocks.
            while (true)
            {
                var blockSize = gifByteData[byteIndex];
                ++byteIndex;

                if (blockSize == 0)
                {
                    break;
                }

                var provisionalGifDataBlock = new GifDataBlock
                {
                    blockSize = blockSize,
                    textData = new byte[blockSize]
                };


                for (var i = 0; i < provisionalGifDataBlock.textData.Length; ++i)
                {
                    provisionalGifDataBlock.textData[i] = gifByteData[byteIndex];
                    ++byteIndex;
                }

                if (provisionalPlainTextExtension.plainTextDataList == null)
                {
                    provisionalPlainTextExtension.plainTextDataList = new List<GifDataBlock>();
                }

                provisionalPlainTextExtension.plainTextDataList.Add(provisionalGifDataBlock);
            }
            
            if (gifDataFormat.plainTextExtensionList == null)
            {
                gifDataFormat.plainTextExtensionList = new List<GifPlainTextExtension>();
            }
            
            gifDataFormat.plainTextExtensionList.Add(provisionalPlainTextExtension);
        }
        
        /// <summary>
        /// Writes into the single applicationExtension on gifDataFormat rather than a list. A
        /// second application extension overwrites the header fields and appends its sub-blocks to
        /// the same applicationDataList.
        /// </summary>
        private void SetApplicationExtension(byte[] gifByteData, ref int byteIndex, ref GifDataFormat gifDataFormat)
        {
            gifDataFormat.applicationExtension.extensionIntroducer = gifByteData[byteIndex];
            ++byteIndex;

            gifDataFormat.applicationExtension.extensionLabel = gifByteData[byteIndex];
            ++byteIndex;

            gifDataFormat.applicationExtension.blockSize = gifByteData[byteIndex];
            // Moves 12 bytes, past the block size byte and the 11 bytes after it, whatever value
            // the stored block size has.
            byteIndex += 12;

            while (true)
            {
                var blockSize = gifByteData[byteIndex];
                ++byteIndex;

                if (blockSize == 0)
                {
                    break;
                }

                var provisionalGifDataBlock = new GifDataBlock
                {
                    blockSize = blockSize,
                    textData = new byte[blockSize]
                };


                for (var i = 0; i < provisionalGifDataBlock.textData.Length; ++i)
                {
                    provisionalGifDataBlock.textData[i] = gifByteData[byteIndex];
                    ++byteIndex;
                }

                if (gifDataFormat.applicationExtension.applicationDataList == null)
                {
                    gifDataFormat.applicationExtension.applicationDataList = new List<GifDataBlock>();
                }

                gifDataFormat.applicationExtension.applicationDataList.Add(provisionalGifDataBlock);
            }
        }
    }
}

/*
 * Decodes GIF data into per-frame pixel buffers and wraps them in GifTexture objects for Unity
 * coroutines. SetGifDataFormat first parses the raw bytes into gifDataFormat.
 * GetInitialTextureCoroutine then decodes only frame 0 on a worker thread, and
 * GetTextureListCoroutine decodes every frame the same way. Each worker takes
 * gifDataFormatLockObject while it LZW-decompresses a frame, de-interlaces it, composes it over
 * earlier frames by disposal method and stores it; the coroutine polls a finished flag under its
 * own lock, then builds GifTexture objects on its own thread. GifExtensionUtility reads the LZW
 * codes out of a BitArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Calrora.Internal;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora
{
    internal class GifDecoderUtility
    {
        /// <summary>
        /// Seconds a polling predicate waits for a finished-flag lock before giving up and treating
        /// the decode as failed.
        /// </summary>
        private const int LockAcquisitionTimeout = 1; // seconds
        private const int TextureDecodingIterationsPerFrame = 10;
        
        private readonly IExceptionHandler exceptionHandler;
        private readonly IRuntimeThreadDispatcher runtimeThreadDispatcher;
        /// <summary>
        /// Guards isInitialTextureDecodingFinished, which the worker thread writes and the
        /// coroutine's WaitUntil predicate reads.
        /// </summary>
        private readonly object decodingInitialTextureLockObject = new object();
        /// <summary>
        /// Guards isTextureDecodingFinished in the same way for the full-frame decode.
        /// </summary>
        private readonly object decodingFinishedLockObject = new object();
        /// <summary>
        /// Guards gifDataFormat and the decoded data. Every user takes it with Monitor.TryEnter
        /// without a timeout, so a caller on another thread that finds it held logs a warning and
        /// skips its work instead of blocking. The same thread can re-enter it, which lets
        /// DecodeGifTexture run inside DecodeGifData's lock.
        /// </summary>
        private readonly object gifDataFormatLockObject = new object();
        /// <summary>
        /// Shared result list: CreateInitialGifTexture appends frame 0 and CreateGifTextures
        /// appends frames 1 onward.
        /// </summary>
        private readonly List<GifTexture> gifTexturesList = new List<GifTexture>();
        /// <summary>
        /// Frames in image-block order, written by the worker thread; null after a failed full
        /// decode.
        /// </summary>
        private List<DecodedGifTextureData> decodedTextureData;
        private DecodedGifTextureData decodedInitialTextureData;
        private GifDataFormat gifDataFormat = new GifDataFormat();
        private GifTexture initialGifTexture;
        private bool isInitialTextureDecodingFinished;
        private bool isTextureDecodingFinished;

        internal GifDecoderUtility(IExceptionHandler exceptionHandler, IRuntimeThreadDispatcher runtimeThreadDispatcher)
        {
            this.exceptionHandler = exceptionHandler;
            this.runtimeThreadDispatcher = runtimeThreadDispatcher;
        }

        /// <summary>
        /// Parses the raw GIF bytes into gifDataFormat under the format lock. A false result ends
        /// the routine and an exception goes to exceptionHandler; neither reaches the caller, so
        /// the texture coroutines detect bad data through IsImageDataValid.
        /// </summary>
        public IEnumerator SetGifDataFormat(byte[] bytes)
        {
            if (Monitor.TryEnter(gifDataFormatLockObject))
            {
                try
                {
                    GifDataFormatterUtility gifDataFormatterUtility = new GifDataFormatterUtility();
                    if (!gifDataFormatterUtility.TrySetGifData(bytes, ref gifDataFormat))
                    {
                        yield break;
                    }
                }
                catch (Exception e)
                {
                    exceptionHandler.RecordException(e);
                }
                finally
                {
                    Monitor.Exit(gifDataFormatLockObject);
                }
            }
            else
            {
                AMDebug.LogWarning("Failed to acquire GIF format data decode lock.");
            }
        }

        /// <summary>
        /// Decodes only frame 0 and passes it to callback, or null when there are no image blocks,
        /// decoding fails or the lock wait times out.
        /// </summary>
        public IEnumerator GetInitialTextureCoroutine(Action<GifTexture> callback)
        {
            if (!IsImageDataValid())
            {
                callback?.Invoke(null);
                yield break;
            }

            // Decoding runs on a new thread; Unity evaluates the WaitUntil predicate once per
            // frame, and it returns true when the worker has set the finished flag.
            runtimeThreadDispatcher.ExecuteOnNewThread(DecodeInitialTextureGifData);
            yield return new WaitUntil(() =>
            {
                if (Monitor.TryEnter(decodingInitialTextureLockObject, TimeSpan.FromSeconds(LockAcquisitionTimeout)))
                {
                    try
                    {
                        return isInitialTextureDecodingFinished;
                    }
                    finally
                    {
                        Monitor.Exit(decodingInitialTextureLockObject);
                    }
                }

                // The lock was not acquired within LockAcquisitionTimeout: the wait ends and the
                // result is cleared so the null check below reports failure.
                decodedInitialTextureData = null;
                return true;
            });

            if (decodedInitialTextureData == null)
            {
                callback?.Invoke(null);
                yield break;
            }

            CreateInitialGifTexture();
            if (initialGifTexture == null)
            {
                callback?.Invoke(null);
                yield break;
            }

            callback?.Invoke(initialGifTexture);
        }
        
        /// <summary>
        /// Decodes every frame and passes the shared gifTexturesList to callback, or null when
        /// there is no data, decoding fails, the wait times out or no texture was built.
        /// </summary>
        public IEnumerator GetTextureListCoroutine(Action<List<GifTexture>> callback)
        {
            if (!IsImageDataValid())
            {
                callback?.Invoke(null);
                yield break;
            }

            runtimeThreadDispatcher.ExecuteOnNewThread(DecodeGifData);
            yield return new WaitUntil(() =>
            {
                if (Monitor.TryEnter(decodingFinishedLockObject, TimeSpan.FromSeconds(LockAcquisitionTimeout)))
                {
                    try
                    {
                        return isTextureDecodingFinished;
                    }
                    finally
                    {
                        Monitor.Exit(decodingFinishedLockObject);
                    }
                }

                decodedTextureData = null;
                return true;
            });
            
            if (decodedTextureData == null)
            {
                callback?.Invoke(null);
                yield break;
            }

            // Runs the texture-building routine as a nested coroutine before the list is checked.
            yield return CreateGifTextures();

            if (gifTexturesList == null || gifTexturesList.Count <= 0)
            {
                callback?.Invoke(null);
                yield break;
            }

            callback?.Invoke(gifTexturesList);
        }

        /// <summary>
        /// Wraps decodedInitialTextureData in a GifTexture and records it as the first list entry.
        /// If the format lock is held elsewhere, initialGifTexture is not set, and the caller then
        /// reports null if it was never set before.
        /// </summary>
        private void CreateInitialGifTexture()
        {
            if (Monitor.TryEnter(gifDataFormatLockObject))
            {
                try
                {
                    initialGifTexture = new GifTexture(decodedInitialTextureData);
                    gifTexturesList.Add(initialGifTexture);
                }
                finally
                {
                    Monitor.Exit(gifDataFormatLockObject);
                }
            }
            else
            {
                AMDebug.LogWarning("Failed to acquire GIF format data decode lock.");
            }
        }

        /// <summary>
        /// Appends GifTexture objects for frames 1 onward. Frame 0 is left out because
        /// CreateInitialGifTexture supplies it, so GetInitialTextureCoroutine must finish before
        /// GetTextureListCoroutine for the list to start at frame 0. The routine yields once, after
        /// the loop.
        /// </summary>
        private IEnumerator CreateGifTextures()
        {
            int iterationCount = 0;

            if (Monitor.TryEnter(gifDataFormatLockObject))
            {
                try
                {
                    for (int i = 1; i < decodedTextureData.Count; i++)
                    {
                        DecodedGifTextureData gifData = decodedTextureData[i];
                        GifTexture gifTexture = new GifTexture(gifData);
                        gifTexturesList.Add(gifTexture);

                        iterationCount++;
                        if (iterationCount >= TextureDecodingIterationsPerFrame)
                        {
                            iterationCount = 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    exceptionHandler.RecordException(e);
                }
                finally
                {
                    Monitor.Exit(gifDataFormatLockObject);
                }
            }
            else
            {
                AMDebug.LogWarning("Failed to acquire GIF format data decode lock. Terminating routine.");
                yield break;
            }
            
            yield return null;
        }

        /// <summary>
        /// Worker-thread body for the initial texture: sizes decodedTextureData for every frame but
        /// decodes only image block 0, then exposes that entry as decodedInitialTextureData. Any
        /// exception leaves the result null.
        /// </summary>
        private void DecodeInitialTextureGifData()
        {
            if (Monitor.TryEnter(gifDataFormatLockObject))
            {
                try
                {
                    if (gifDataFormat.imageBlockList != null)
                    {
                        decodedTextureData = new List<DecodedGifTextureData>(gifDataFormat.imageBlockList.Count);

                        List<ushort> disposalMethodList = new List<ushort>(gifDataFormat.imageBlockList.Count);
                        DecodeGifTexture(gifDataFormat.imageBlockList[0], 0, disposalMethodList);
                        
                        decodedInitialTextureData = decodedTextureData[0];
                    }
                }
                catch (Exception)
                {
                    decodedInitialTextureData = null;
                }
                finally
                {
                    Monitor.Exit(gifDataFormatLockObject);
                }
            }
            else
            {
                AMDebug.LogWarning("Failed to acquire GIF format data decode lock.");
            }
            
            // The flag is set whether or not decoding succeeded, so the coroutine always stops
            // waiting and checks the data for null. Enter may block here, but the predicate holds
            // this lock only briefly.
            Monitor.Enter(decodingInitialTextureLockObject);
            try
            {
                isInitialTextureDecodingFinished = true;
            }
            finally
            {
                Monitor.Exit(decodingInitialTextureLockObject);
            }
        }

        /// <summary>
        /// Worker-thread body for all frames. Frames are decoded in order because a frame's
        /// starting canvas may copy an earlier decoded frame, and disposalMethodList gains one
        /// entry per frame for that lookup.
        /// </summary>
        private void DecodeGifData()
        {
            if (Monitor.TryEnter(gifDataFormatLockObject))
            {
                try
                {
                    decodedTextureData = new List<DecodedGifTextureData>(gifDataFormat.imageBlockList.Count);

                    List<ushort> disposalMethodList = new List<ushort>(gifDataFormat.imageBlockList.Count);
                    int imageIndex = 0;
                    foreach (GifImageBlock gifImageBlock in gifDataFormat.imageBlockList)
                    {
                        DecodeGifTexture(gifImageBlock, imageIndex, disposalMethodList);
                        imageIndex++;
                    }
                }
                catch (Exception)
                {
                    // An exception in any frame discards all frames, so the coroutine reports null
                    // rather than a partial animation.
                    decodedTextureData = null;
                }
                finally
                {
                    Monitor.Exit(gifDataFormatLockObject);
                }
            }
            else
            {
                AMDebug.LogWarning("Failed to acquire GIF format data decode lock.");
            }
            
            // Set even on failure so the polling predicate finishes.
            Monitor.Enter(decodingFinishedLockObject);
            try
            {
                isTextureDecodingFinished = true;
            }
            finally
            {
                Monitor.Exit(decodingFinishedLockObject);
            }
        }

        /// <summary>
        /// Decodes one image block into a frame the size of the logical screen and appends it to
        /// decodedTextureData. disposalMethodList gains this frame's entry here, so entry i always
        /// belongs to frame i when later frames look back. The background colour and transparent
        /// index are computed first because both the canvas preparation and the row painting use
        /// them.
        /// </summary>
        private void DecodeGifTexture(GifImageBlock gifImageBlock, int imageIndex, List<ushort> disposalMethodList)
        {
            if (Monitor.TryEnter(gifDataFormatLockObject))
            {
                try
                {
                    byte[] decodedData = GetDecodedData(gifImageBlock);
                    GifGraphicsControlExtension? graphicsControlExtension = GetGraphicsControlExtension(gifDataFormat, imageIndex);
                    int transparentIndex = GetTransparentIndex(graphicsControlExtension);
                    disposalMethodList.Add(GetDisposalMethod(graphicsControlExtension));
                    
                    Color32 backgroundColor;
                    List<byte[]> colorTable = GetColorTableAndSetBgColor(gifDataFormat, gifImageBlock, transparentIndex, out backgroundColor);

                    DecodedGifTextureData decodedTextureDataContainer = CreateDecodedGifData(gifDataFormat, imageIndex, disposalMethodList, backgroundColor, out bool filledTexture);

                    int dataIndex = 0;
                    // Rows run from container row height-1 down to 0, which is GIF row 0 upward,
                    // so dataIndex walks decodedData in the block's top-to-bottom, left-to-right
                    // order.
                    for (int y = decodedTextureDataContainer.height - 1; y >= 0; y--)
                    {
                        SetTexturePixelRow(decodedTextureDataContainer, y, gifImageBlock, decodedData, ref dataIndex, colorTable, backgroundColor, transparentIndex, filledTexture);
                    }

                    decodedTextureDataContainer.delay = GetDelaySeconds(graphicsControlExtension);
                    decodedTextureData.Add(decodedTextureDataContainer);
                }
                finally
                {
                    Monitor.Exit(gifDataFormatLockObject);
                }
            }
            else
            {
                AMDebug.LogWarning("Failed to acquire GIF format data decode lock.");
            }
        }

        /// <summary>
        /// True only when parsing produced at least one image block; a lock held by another thread
        /// counts as invalid.
        /// </summary>
        private bool IsImageDataValid()
        {
            if (Monitor.TryEnter(gifDataFormatLockObject))
            {
                try
                {
                    return !(gifDataFormat.imageBlockList == null || gifDataFormat.imageBlockList.Count < 1);
                }
                catch (Exception e)
                {
                    exceptionHandler.RecordException(e);
                    return false;
                }
                finally
                {
                    Monitor.Exit(gifDataFormatLockObject);
                }
            }

            AMDebug.LogWarning("Failed to acquire GIF format data decode lock.");
            return false;
        }

        /// <summary>
        /// Concatenates the block's data sub-blocks into one LZW stream and decompresses exactly
        /// imageWidth * imageHeight colour indices, e.g. 400 for a 20x20 block. Interlaced data is
        /// then reordered into top-to-bottom rows.
        /// </summary>
        private byte[] GetDecodedData(GifImageBlock imgBlock)
        {
            List<byte> compressedData = new List<byte>();
            for (int i = 0; i < imgBlock.imageDataList.Count; i++)
            {
                compressedData.AddRange(imgBlock.imageDataList[i].textData);
            }
            int needDataSize = imgBlock.imageHeight * imgBlock.imageWidth;
            byte[] decodedData = DecodeGifLzw(compressedData, imgBlock.lzwMinimumCodeSize, needDataSize);
            if (imgBlock.isInterlacingEnabled)
            {
                decodedData = SortInterlaceGifData(decodedData, imgBlock.imageWidth);
            }
            return decodedData;
        }

        private List<byte[]> GetColorTableAndSetBgColor(GifDataFormat gifData, GifImageBlock imgBlock, int transparentIndex, out Color32 bgColor)
        {
            // The block's local colour table takes precedence over the global one; with neither,
            // the table is null and every pixel in the block is treated as a colour-table miss.
            List<byte[]> colorTable = imgBlock.doesLocalColorTableExist ? imgBlock.localColorTable : gifData.doesGlobalColorTableExist ? gifData.globalColorTable : null;
            // The background index comes from the logical screen but is looked up in whichever
            // table applies. The colour is fully transparent when that index equals the frame's
            // transparent index, and black when the table is missing or too short.
            if (colorTable != null && gifData.backgroundColorIndex < colorTable.Count)
            {
                byte[] globalBgColorData = colorTable[gifData.backgroundColorIndex];
                bgColor = new Color32(globalBgColorData[0], globalBgColorData[1], globalBgColorData[2], (byte)(transparentIndex == gifData.backgroundColorIndex ? 0 : 255));
            }
            else
            {
                bgColor = Color.black;
            }
            
            return colorTable;
        }
        
        /// <summary>
        /// Assumes graphicsControlExtensionList holds one entry per image block in the same order;
        /// frames past its end get null, which the helpers below map to defaults.
        /// </summary>
        private GifGraphicsControlExtension? GetGraphicsControlExtension(GifDataFormat gifData, int imgBlockIndex)
        {
            if (gifData.graphicsControlExtensionList != null && gifData.graphicsControlExtensionList.Count > imgBlockIndex)
            {
                return gifData.graphicsControlExtensionList[imgBlockIndex];
            }

            return null;
        }

        /// <summary>
        /// -1 means no transparent colour; it never matches a colour index, which is 0 to 255.
        /// </summary>
        private int GetTransparentIndex(GifGraphicsControlExtension? graphicsControlExtension)
        {
            int transparentIndex = -1;
            if (graphicsControlExtension is {doesTransparentColorFlagExist: true})
            {
                transparentIndex = (int)graphicsControlExtension?.transparentColorIndex;
            }

            return transparentIndex;
        }

        /// <summary>
        /// GIF delays are in hundredths of a second, so a delayTime of 5 gives 0.05 s. A zero delay
        /// is replaced with 0.1 s.
        /// </summary>
        private float GetDelaySeconds(GifGraphicsControlExtension? graphicsControlExtension)
        {
            float delaySeconds = graphicsControlExtension != null ? graphicsControlExtension.Value.delayTime / 100f : 0.016666668f; //60fps
            if(delaySeconds <= 0)
            {
                delaySeconds = 100f / 1000f;
            }

            return delaySeconds;
        }

        /// <summary>
        /// Frames without an extension behave as restore-to-background.
        /// </summary>
        private ushort GetDisposalMethod(GifGraphicsControlExtension? graphicsControlExtension)
        {
            return graphicsControlExtension != null ? graphicsControlExtension.Value.disposalMethod : (ushort)GifGraphicsControlExtension.DisposalMethod.RestoreToBg;
        }

        /// <summary>
        /// Fills the new frame's starting canvas according to the previous frame's disposal method.
        /// Unspecified leaves it empty, DoNotDispose copies the previous frame, and RestoreToBg
        /// fills it with bgColor. RestorePrev copies the latest earlier frame whose disposal was
        /// Unspecified or DoNotDispose. Frame 0 is treated as RestoreToBg. filledTexture reports
        /// whether a canvas was prepared, which tells SetTexturePixelRow to leave the pixels it
        /// does not cover untouched.
        /// </summary>
        private DecodedGifTextureData CreateDecodedGifData(GifDataFormat gifData, int imageIndex, List<ushort> disposalMethodList, Color32 bgColor, out bool filledTexture)
        {
            filledTexture = false;
            DecodedGifTextureData decodedTextureDataContainer = new DecodedGifTextureData(gifData.logicalScreenWidth, gifData.logicalScreenHeight);

            int prevIndex = -1;
            ushort prevDisMethod = imageIndex > 0 ? disposalMethodList[imageIndex - 1] : (ushort)GifGraphicsControlExtension.DisposalMethod.RestoreToBg;
            switch (prevDisMethod)
            {
                case (ushort)GifGraphicsControlExtension.DisposalMethod.Unspecified:
                    //do nothing
                    break; 
                case (ushort)GifGraphicsControlExtension.DisposalMethod.DoNotDispose:
                    prevIndex = imageIndex - 1;
                    break;
                case (ushort)GifGraphicsControlExtension.DisposalMethod.RestoreToBg:
                    filledTexture = true;
                    Color32[] bgPix = new Color32[(decodedTextureDataContainer.width * decodedTextureDataContainer.height)];
                    for (int i = 0; i < bgPix.Length; i++)
                    {
                        bgPix[i] = bgColor;
                    }
                    decodedTextureDataContainer.SetPixels32(bgPix);
                    break;
                case (ushort)GifGraphicsControlExtension.DisposalMethod.RestorePrev:
                    // E.g. with methods [DoNotDispose, DoNotDispose, RestorePrev], frame 3 skips
                    // index 2 and copies frame 1. If no match is found, prevIndex stays -1 and the
                    // canvas stays empty with filledTexture false.
                    for (int i = imageIndex - 1; i >= 0; i--)
                    {
                        if (disposalMethodList[i] == (ushort)GifGraphicsControlExtension.DisposalMethod.Unspecified || disposalMethodList[i] == (ushort)GifGraphicsControlExtension.DisposalMethod.DoNotDispose)
                        {
                            prevIndex = i;
                            break;
                        }
                    }
                    break;
            }
            
            if (prevIndex >= 0)
            {
                filledTexture = true;
                // A fresh array is built so this frame never shares a pixel array with the earlier
                // frame.
                Color32[] copyPix = CopyPix(decodedTextureData[prevIndex].pixels);
                
                decodedTextureDataContainer.SetPixels32(copyPix);
            }
            return decodedTextureDataContainer;
        }

        private Color32[] CopyPix(Color32[] pix)
        {
            Color32[] newPix = new Color32[pix.Length];
            for (int i = 0; i < pix.Length; i++)
            {
                newPix[i] = new Color32(pix[i].r, pix[i].g, pix[i].b, pix[i].a);
            }

            return newPix;
        }
        
        /// <summary>
        /// Paints one container row. Pixels outside the image block rectangle get the background
        /// colour, but only on an unprepared canvas. Inside the rectangle each pixel uses one entry
        /// of decodedData, even when it is skipped, so dataIndex stays aligned with the block
        /// layout. Transparent pixels keep the prepared canvas when filledTexture is true and are
        /// written with alpha 0 otherwise.
        /// </summary>
        private void SetTexturePixelRow(DecodedGifTextureData decodedTextureDataContainer, int y, GifImageBlock imageBlock, byte[] decodedData, ref int dataIndex, List<byte[]> colorTable, Color32 backgroundColor, int transparentIndex, bool filledTexture)
        {
            // Container row y holds GIF row height-1-y, which flips the image vertically; e.g.
            // with height 10, y = 9 holds GIF row 0.
            int gifY = decodedTextureDataContainer.height - 1 - y;
            for (int x = 0; x < decodedTextureDataContainer.width; x++)
            {
                if (!(gifY >= imageBlock.imageTopPosition && gifY < imageBlock.imageTopPosition + imageBlock.imageHeight && x >= imageBlock.imageLeftPosition && x < imageBlock.imageLeftPosition + imageBlock.imageWidth))
                {
                    if (!filledTexture)
                    {
                        decodedTextureDataContainer.SetPixel(x, y, backgroundColor);
                    }

                    continue;
                }

                if (dataIndex >= decodedData.Length)
                {
                    if (!filledTexture)
                    {
                        decodedTextureDataContainer.SetPixel(x, y, backgroundColor);
                        
                        // Logs only at the first overrun, not once for every remaining pixel.
                        if (dataIndex == decodedData.Length)
                        {
                            AMDebug.Log("Texture Row Error: DataIndex exceeded the size of decodedData. dataIndex:" + dataIndex + " decodedData.Length:" + decodedData.Length + " y:" + y + " x:" + x);
                        }
                    }

                    dataIndex += 1;
                    continue;
                }

                byte colorIndex = decodedData[dataIndex];

                if (colorTable == null || colorTable.Count <= colorIndex)
                {
                    if (!filledTexture)
                    {
                        decodedTextureDataContainer.SetPixel(x, y, backgroundColor);
                        
                        if (colorTable == null)
                        {
                            AMDebug.Log("Texture Row Error: colorIndex exceeded the size of colorTable. colorTable is null. colorIndex:" + colorIndex);
                        }
                        else
                        {
                            AMDebug.Log("Texture Row Error: colorIndex exceeded the size of colorTable. colorTable.Count:" + colorTable.Count + " colorIndex:" + colorIndex);
                        }
                    }

                    dataIndex += 1;
                    continue;
                }

                byte[] colorData = colorTable[colorIndex];
                byte alpha = transparentIndex >= 0 && transparentIndex == colorIndex ? (byte) 0 : (byte) 255;
                if (!filledTexture || alpha != 0)
                {
                    Color32 color = new Color32(colorData[0], colorData[1], colorData[2], alpha);
                    decodedTextureDataContainer.SetPixel(x, y, color);
                }
                dataIndex += 1;
            }
        }

        /// <summary>
        /// Decompresses GIF LZW data. Each dictionary entry is a string whose chars hold colour
        /// indices, so string concatenation builds the sequences. Decoding stops at the end code,
        /// once needDataSize indices exist, or when the bits run out; any positions not reached
        /// remain 0.
        /// </summary>
        private byte[] DecodeGifLzw(List<byte> compressedData, int lzwMinimumCodeSize, int needDataSize)
        {
            Dictionary<int, string> dic = new Dictionary<int, string>();
            int lzwCodeSize;
            int clearCode;
            int finishCode;
            InitDictionary(dic, lzwMinimumCodeSize, out lzwCodeSize, out clearCode, out finishCode);

            // BitArray numbers bits from the least significant bit of each byte, which matches how
            // GIF packs codes from the low bits upward.
            BitArray codeData = new BitArray(compressedData.ToArray());

            byte[] decodedData = new byte[needDataSize];
            int decodedDataSize = 0;

            string prevString = null;
            bool doInit = false;
            int bitDataIndex = 0;

            while (bitDataIndex < codeData.Length)
            {
                // If initialization is necessary
                if (doInit)
                {
                    InitDictionary(dic, lzwMinimumCodeSize, out lzwCodeSize, out clearCode, out finishCode);
                    doInit = false;
                }

                int key = codeData.GetNumeral(bitDataIndex, lzwCodeSize);
                string str = null;
                // A clear code resets the dictionary and code width on the next pass and drops the
                // previous string, so no entry is added that links across the reset.
                if (key == clearCode)
                {
                    doInit = true;
                    bitDataIndex += lzwCodeSize;
                    prevString = null;
                    continue;
                }

                if (key == finishCode)
                {
                    AMDebug.LogWarning("LZW Decode Error: bitDataIndex:" + bitDataIndex + " lzwCodeSize:" + lzwCodeSize + " key:" + key + " dic.Count:" + dic.Count);
                    break;
                }

                string value;
                if (dic.TryGetValue(key, out value))
                {
                    str = value;
                }
                else
                {
                    // A code just past the dictionary refers to the entry being defined by this
                    // step: the previous string plus its own first char. E.g. previous indices [3,
                    // 5] give [3, 5, 3].
                    if (key >= dic.Count)
                    {
                        if (prevString != null)
                        {
                            str = prevString + prevString[0];
                        }
                        else
                        {
                            AMDebug.LogWarning("LZW Decode Error: bitDataIndex:" + bitDataIndex + " lzwCodeSize:" + lzwCodeSize + " key:" + key + " dic.Count:" + dic.Count);
                            bitDataIndex += lzwCodeSize;
                            continue;
                        }
                    }
                    else
                    {
                        AMDebug.LogWarning("LZW Decode Error: bitDataIndex:" + bitDataIndex + " lzwCodeSize:" + lzwCodeSize + " key:" + key + " dic.Count:" + dic.Count);
                        bitDataIndex += lzwCodeSize;
                        continue;
                    }
                }

                // UTF-16 little-endian stores each char as two bytes with the low byte first, so
                // the even-indexed bytes are the colour indices; e.g. chars 3 and 5 give bytes 03
                // 00 05 00 and write 3, 5.
                byte[] strData = Encoding.Unicode.GetBytes(str);
                for (int i = 0; i < strData.Length && decodedDataSize < needDataSize; i++)
                {
                    if (i % 2 == 0)
                    {
                        decodedData[decodedDataSize] = strData[i];
                        decodedDataSize++;
                    }
                }

                if (decodedDataSize >= needDataSize)
                {
                    break;
                }

                // New entry: the previous string plus the first char of the current one, keyed by
                // the next free code.
                if (prevString != null)
                {
                    dic.Add(dic.Count, prevString + str[0]);
                }

                prevString = str;
                bitDataIndex += lzwCodeSize;

                // The code width grows by one bit once the dictionary has 2^width entries; e.g.
                // minimum code size 2 starts at width 3 with 6 entries and moves to 4 bits when
                // the eighth entry is added. The width stays at 12. When a 12-bit dictionary is
                // full and the next code is not a clear code, the dictionary is reinitialised
                // before that code is read.
                switch (lzwCodeSize)
                {
                    case 3:
                        if (dic.Count >= (1 << 3))
                        {
                            lzwCodeSize = 4;
                        }

                        break;
                    case 4:
                        if (dic.Count >= (1 << 4))
                        {
                            lzwCodeSize = 5;
                        }

                        break;
                    case 5:
                        if (dic.Count >= (1 << 5))
                        {
                            lzwCodeSize = 6;
                        }

                        break;
                    case 6:
                        if (dic.Count >= (1 << 6))
                        {
                            lzwCodeSize = 7;
                        }

                        break;
                    case 7:
                        if (dic.Count >= (1 << 7))
                        {
                            lzwCodeSize = 8;
                        }

                        break;
                    case 8:
                        if (dic.Count >= (1 << 8))
                        {
                            lzwCodeSize = 9;
                        }

                        break;
                    case 9:
                        if (dic.Count >= (1 << 9))
                        {
                            lzwCodeSize = 10;
                        }

                        break;
                    case 10:
                        if (dic.Count >= (1 << 10))
                        {
                            lzwCodeSize = 11;
                        }

                        break;
                    case 11:
                        if (dic.Count >= (1 << 11))
                        {
                            lzwCodeSize = 12;
                        }

                        break;
                    case 12:
                        if (dic.Count >= (1 << 12))
                        {
                            if (codeData.GetNumeral(bitDataIndex, lzwCodeSize) != clearCode)
                            {
                                doInit = true;
                            }
                        }

                        break;
                }
            }

            return decodedData;
        }

        /// <summary>
        /// Builds the root dictionary. With minimum code size 2, num is 4: codes 0 to 3 map to
        /// single chars, 4 is the clear code and 5 the end code. Count therefore starts at 6 and
        /// the first code width is 3 bits.
        /// </summary>
        private void InitDictionary(Dictionary<int, string> dic, int lzwMinimumCodeSize, out int lzwCodeSize, out int clearCode, out int finishCode)
        {
            int num = (int) Math.Pow(2, lzwMinimumCodeSize);
            clearCode = num;
            finishCode = clearCode + 1;
            dic.Clear();
            for (int i = 0; i < num + 2; i++)
            {
                dic.Add(i, ((char) i).ToString());
            }

            lzwCodeSize = lzwMinimumCodeSize + 1;
        }

        /// <summary>
        /// Reorders interlaced rows into top-to-bottom order. The input stores rows in four passes:
        /// every 8th row from 0, every 8th from 4, every 4th from 2, then the odd rows. Each loop
        /// walks the output row by row and copies the next input bytes into the rows of its pass;
        /// e.g. for 8 rows the input order is 0, 4, 2, 6, 1, 3, 5, 7.
        /// </summary>
        private byte[] SortInterlaceGifData(byte[] decodedData, int rowWidth)
        {
            int rows = 0;
            int index = 0;
            byte[] newData = new byte[decodedData.Length];

            for (int i = 0; i < newData.Length; i++)
            {
                if (rows % 8 == 0)
                {
                    newData[i] = decodedData[index];
                    index++;
                }

                if ((i + 1) % rowWidth == 0)
                {
                    rows++;
                }
            }

            rows = 0;
            for (int i = 0; i < newData.Length; i++)
            {
                if (rows % 8 == 4)
                {
                    newData[i] = decodedData[index];
                    index++;
                }

                if ((i + 1) % rowWidth == 0)
                {
                    rows++;
                }
            }

            rows = 0;
            for (int i = 0; i < newData.Length; i++)
            {
                if (rows % 4 == 2)
                {
                    newData[i] = decodedData[index];
                    index++;
                }

                if ((i + 1) % rowWidth == 0)
                {
                    rows++;
                }
            }

            rows = 0;
            for (int i = 0; i < newData.Length; i++)
            {
                // Rows not matched by the first three passes, which are the odd rows.
                if (rows % 8 != 0 && rows % 8 != 4 && rows % 4 != 2)
                {
                    newData[i] = decodedData[index];
                    index++;
                }

                if ((i + 1) % rowWidth == 0)
                {
                    rows++;
                }
            }

            return newData;
        }
    }

    /// <summary>
    /// Extension methods the LZW decoder uses to read codes from the bit stream.
    /// </summary>
    public static class GifExtensionUtility
    {
        /// <summary>
        /// Reads bitLength bits starting at startIndex as an unsigned value, with the first bit
        /// lowest; bits past the end of the array read as 0, so a code cut off at the end is
        /// zero-padded. E.g. bits 1, 0, 1 give 5.
        /// </summary>
        public static int GetNumeral(this BitArray array, int startIndex, int bitLength)
        {
            BitArray numArray = new BitArray(bitLength);
            for (int i = 0; i < bitLength; i++)
            {
                if (!(array.Length > startIndex + i))
                {
                    numArray[i] = false;
                }
                else
                {
                    numArray[i] = array.Get(startIndex + i);
                }
            }

            return numArray.ToNumeral();
        }

        /// <summary>
        /// Copies up to 32 bits into an int, and BitArray.CopyTo places bit 0 in the least
        /// significant position. Null and longer arrays return 0 after a log message.
        /// </summary>
        private static int ToNumeral(this BitArray array)
        {
            if (array == null)
            {
                AMDebug.Log("BitArray does not exist.");
                return 0;
            }

            if (array.Length > 32)
            {
                AMDebug.Log("BitArray exceeds expected amount of 32 bits.");
                return 0;
            }

            int[] numArray = new int[1];
            array.CopyTo(numArray, 0);
            return numArray[0];
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    /// <summary>
    /// <para>Applicable to PC platform where WebView is not supported.</para>
    /// <para>Handles decoding and playback of a gif.</para>
    /// <para>When desireable:</para>
    /// <list type="bullet">
    /// <item>Use <see cref="InitiateGifProcessing"/> to set decoding in motion.</item>
    /// <item>Use <see cref="GetInitialFrame"/> after <see cref="IGifHandler.OnGifReady"/> is invoked to retrieve initial frame to display.</item>
    /// <item>Use <see cref="TryStartPlayback"/> after <see cref="IGifHandler.GetInitialFrame"/> is invoked to signal player to start animating all frames of the GIF.</item>
    /// <item>Subscribe to <see cref="IGifHandler.OnNextGifFrameReady"/> for new gif frames.</item>
    /// </list>
    /// </summary>
    internal class GifHandler : IGifHandler
    {
        private readonly MonoBehaviour coroutineExecutor;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IRuntimeThreadDispatcher runtimeThreadDispatcher;
        private readonly ICoroutineUtility coroutineUtility;
        private GifDecoderUtility gifDecoderUtility;
        private List<GifTexture> decodedTexturesList;
        private float delayTime;
        private int currentTextureIndex;
        private int currentLoopCount;
        private string gifUrl;

        /// <summary>
        /// <para>Invoked once decoded initial texture is available.</para>
        /// <list type="bullet">
        /// <item>You are safe to call <see cref="GetInitialFrame"/></item>
        /// <item>You are safe to call <see cref="TryStartPlayback"/></item>
        /// </list>
        /// </summary>
        public event System.Action OnGifReady;
        
        /// <summary>Invoked durring gif playback when new frame is available.</summary>
        public event System.Action<Texture2D> OnNextGifFrameReady;
        
        /// <summary>Current playback state exposed as public so that class owner can inspect it to react accordingly.</summary>
        public GifPlaybackState CurrentGifPlaybackState { get; private set; }
        
        /// <summary>
        /// State starts at None, so TryStartPlayback does nothing until ProcessGifData has reached
        /// Ready.
        /// </summary>
        internal GifHandler(MonoBehaviour coroutineExecutor, IExceptionHandler exceptionHandler, IRuntimeThreadDispatcher runtimeThreadDispatcher, ICoroutineUtility coroutineUtility)
        {
            this.coroutineExecutor = coroutineExecutor;
            this.exceptionHandler = exceptionHandler;
            this.coroutineUtility = coroutineUtility;
            this.runtimeThreadDispatcher = runtimeThreadDispatcher;
            gifDecoderUtility = new GifDecoderUtility(exceptionHandler, runtimeThreadDispatcher);
            CurrentGifPlaybackState = GifPlaybackState.None;
        }
        
        /// <summary>
        /// Pass in raw gif data and optionally gifUrl to process data for possible playback.
        /// </summary>
        /// <param name="gifData">Downloaded data for a gif from internet.</param>
        /// <param name="gifUrl">Optional parameter for the gif's url. Used durring error logging for <see cref="CurrentGifPlaybackState"/>.</param>
        public void InitiateGifProcessing(byte[] gifData, string gifUrl = null)
        {
            this.gifUrl = gifUrl;
            // Decoding runs as a coroutine on coroutineExecutor, so this returns before any frame
            // exists. Wait for OnGifReady or check CurrentGifPlaybackState.
            coroutineUtility.StartSafeCoroutine(coroutineExecutor, ProcessGifData(gifData));
        }

        /// <summary>
        /// Get first frame (i.e. image) of decoded gif so that owner can show it for things like size references. Requires that <see cref="CurrentGifPlaybackState"/> is <see cref="GifPlaybackState.InitialFrameDecoded"/> or <see cref="GifPlaybackState.Ready"/>.
        /// </summary>
        /// <returns>The initial frame.</returns>
        public Texture2D GetInitialFrame()
        {
            // The list holds only the first frame while the state is InitialFrameDecoded, and
            // every frame once it is Ready. It is null after ResetData, so this returns null then.
            if (decodedTexturesList != null && decodedTexturesList.Count > 0)
            {
                return decodedTexturesList[0].texture;
            }
            else
            {
                AMDebug.LogDebug("GIF Initial Frame Extraction Failed: Decoded textures count is zero.");
                return null;
            }
        }
        
        /// <summary>
        /// Signal that class owner is ready for playback of <see cref="decodedTexturesList"/>. <see cref="CurrentGifPlaybackState"/> needs to be <see cref="GifPlaybackState.Ready"/> and <see cref="decodedTexturesList"/> cannot be null.
        /// </summary>
        public void TryStartPlayback()
        {
            switch (CurrentGifPlaybackState)
            {
                // None means nothing has been loaded or ResetData was called. Returns silently
                // without logging.
                case GifPlaybackState.None: break;
                case GifPlaybackState.Ready:
                    if (decodedTexturesList != null && decodedTexturesList.Count > 0)
                    {
                        CurrentGifPlaybackState = GifPlaybackState.Playing;
                        // State is set to Playing before the coroutine starts because
                        // UpdateGifState only loops while the state is Playing.
                        coroutineUtility.StartSafeCoroutine(coroutineExecutor, UpdateGifState());
                    }
                    else
                    {
                        AMDebug.LogDebug("GIF Playback Failed: Decoded Textures are null.");
                        exceptionHandler.RecordException(new GifPlaybackFailedException($"GIF URL is {gifUrl}."));
                    }
                    break;
                default:
                    // Loading, InitialFrameDecoded, Failed and Playing all land here. Calling
                    // again while Playing never starts a second loop.
                    AMDebug.LogDebug("GIF Playback Failed: GIF state is not Ready.");
                    break;
            }
        }
        
        /// <summary>
        /// Resets state data of this class.
        /// </summary>
        public void ResetData()
        {
            // Leaving Playing ends a running UpdateGifState at its next check.
            CurrentGifPlaybackState = GifPlaybackState.None;
            CleanGifData();
        }
        
        /// <summary>
        /// Does pre-processing for gif. Should only be called once until it completes is done.
        /// </summary>
        /// <param name="gifData">Downloaded data for a gif from internet.</param>
        private IEnumerator ProcessGifData(byte[] gifData)
        {
            // Null and empty data are recorded with separate messages and end in Failed without
            // any decoding.
            if (gifData == null)
            {
                AMDebug.LogDebug("GIF Playback Failed: Byte data is null.");
                exceptionHandler.RecordException(new GifFormatDataEmptyException($"Byte data is null and GIF URL is {gifUrl}."));
                CurrentGifPlaybackState = GifPlaybackState.Failed;
                yield break;
            }
            if (gifData.Length == 0)
            {
                AMDebug.LogDebug("GIF Playback Failed: Byte data is empty.");
                exceptionHandler.RecordException(new GifFormatDataEmptyException($"Byte data is empty and GIF URL is {gifUrl}."));
                CurrentGifPlaybackState = GifPlaybackState.Failed;
                yield break;
            }
            // A second call during a decode, before or after its first frame, is dropped and
            // leaves the state unchanged; the first decode keeps running.
            if (CurrentGifPlaybackState == GifPlaybackState.Loading ||
                CurrentGifPlaybackState == GifPlaybackState.InitialFrameDecoded)
            {
                AMDebug.LogDebug("GIF Playback Failed: Already loading.");
                yield break;
            }
            
            // Old frames are cleared and a fresh decoder is created, so nothing from a previous
            // gif carries into this one.
            CleanGifData();
            CurrentGifPlaybackState = GifPlaybackState.Loading;
            gifDecoderUtility = new GifDecoderUtility(exceptionHandler, runtimeThreadDispatcher);
            // The format must be set before any texture can be extracted. Yielding on the nested
            // coroutine keeps the steps in order.
            yield return coroutineUtility.StartSafeCoroutine(coroutineExecutor, gifDecoderUtility.SetGifDataFormat(gifData));
            
            // The first frame is published on its own, so the owner can show it before the full
            // list decodes. OnGifReady is not raised at this stage.
            yield return coroutineUtility.StartSafeCoroutine(coroutineExecutor, gifDecoderUtility.GetInitialTextureCoroutine(initialGifTexture =>
            {
                if (initialGifTexture != null)
                {
                    decodedTexturesList = new List<GifTexture> {initialGifTexture};
                    CurrentGifPlaybackState = GifPlaybackState.InitialFrameDecoded;
                }
                else
                {
                    AMDebug.LogDebug("GIF Playback Failed: Initial Texture extraction error.");
                    CurrentGifPlaybackState = GifPlaybackState.Failed;
                }
            }));
            
            // When the first frame fails, the full decode is skipped.
            if (CurrentGifPlaybackState == GifPlaybackState.Failed) yield break;
            
            yield return coroutineUtility.StartSafeCoroutine(coroutineExecutor, gifDecoderUtility.GetTextureListCoroutine(gifTexList =>
            {
                if (gifTexList != null)
                {
                    // The full list replaces the one-frame list. OnGifReady fires only after the
                    // state is Ready, so handlers can call TryStartPlayback straight away.
                    decodedTexturesList = gifTexList;
                    CurrentGifPlaybackState = GifPlaybackState.Ready;
                    OnGifReady?.Invoke();
                }
                else
                {
                    AMDebug.LogDebug("GIF Decode Failed: Texture extraction error.");
                    exceptionHandler.RecordException(new GifTexturesDecodeException($"GIF URL is {gifUrl}."));
                    CurrentGifPlaybackState = GifPlaybackState.Failed;
                }
            }));
        }
        
        /// <summary>
        /// A coroutine that handles the timing and delivery of textures of the gif.
        /// Every time this function loops will deliver a new texture. Texture index gets taken care of in this function.
        /// </summary>
        private IEnumerator UpdateGifState()
        {
            while (CurrentGifPlaybackState == GifPlaybackState.Playing)
            {
                yield return new WaitUntil(() =>  delayTime < Time.unscaledTime);
                // Checked again after the wait because ResetData may have run meanwhile and nulled
                // decodedTexturesList.
                if (CurrentGifPlaybackState != GifPlaybackState.Playing) yield break;
                
                // The index advances before use, so starting from 0 the first frame delivered is
                // index 1, with frame 0 shown via GetInitialFrame. A one-frame gif wraps back to
                // 0.
                currentTextureIndex++;
                
                // Are we still in the loop range for the textures array?
                if (currentTextureIndex >= decodedTexturesList.Count)
                {
                    currentTextureIndex = 0;
                }
                
                // delayTime is an absolute unscaled time, so playback ignores Time.timeScale.
                // Example: unscaledTime 10.0 and a delay of 0.1 give the next frame at 10.1.
                delayTime = Time.unscaledTime + decodedTexturesList[currentTextureIndex].delayBeforeNextTexture;
                OnNextGifFrameReady?.Invoke(decodedTexturesList[currentTextureIndex].texture);
            }
        }
        
        /// <summary>
        /// Nulls data.
        /// </summary>
        private void CleanGifData()
        {
            decodedTexturesList?.Clear();
            decodedTexturesList = null;
        }
    }
}

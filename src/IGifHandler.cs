/*
 * Contract for turning GIF bytes into textures: it exposes the playback state, the initial frame
 * and events for readiness and for each next frame.
 */
using System;
using UnityEngine;

namespace Calrora
{
    internal interface IGifHandler
    {
        event Action OnGifReady;
        event Action<Texture2D> OnNextGifFrameReady;
        GifPlaybackState CurrentGifPlaybackState { get; }
        void InitiateGifProcessing(byte[] gifData, string gifURL = null);
        Texture2D GetInitialFrame();
        void TryStartPlayback();
        void ResetData();
    }
}

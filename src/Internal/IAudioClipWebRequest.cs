/*
 * Web request whose downloaded result is read as a Unity AudioClip.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Calrora.Internal
{
    public interface IAudioClipWebRequest : IWebRequest
    {
        AudioClip GetAudioClip();
    }
}

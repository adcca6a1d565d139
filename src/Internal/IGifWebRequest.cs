/*
 * Web request whose download is handed back as raw bytes, for GIF data.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Calrora.Internal
{
    public interface IGifWebRequest : IWebRequest
    {
        byte[] GetDownloadedData();
    }
}

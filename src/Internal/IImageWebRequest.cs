/*
 * Web request whose downloaded result is read as a Texture2D image.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Calrora.Internal
{
    public interface IImageWebRequest : IWebRequest
    {
        Texture2D GetImage();
    }
}

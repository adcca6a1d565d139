/*
 * Web request whose result is read either as the ad cycle array or as the whole ad response.
 */
using Calrora.Internal.Dtos;
using UnityEngine;
using UnityEngine.Networking;

namespace Calrora.Internal
{
    public interface IAdWebRequest : IWebRequest
    {
        AdDto[] GetAdCycleDto();
        AdResponseDto GetAdResponse();
    }
}

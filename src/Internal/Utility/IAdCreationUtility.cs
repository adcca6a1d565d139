/*
 * Asynchronously builds an internal audio ad from an ad unit DTO and an ad DTO, marked as cached
 * or not.
 */
using System.Threading.Tasks;
using Calrora.Internal.Dtos;

namespace Calrora.Internal.Utility
{
    public interface IAdCreationUtility
    {
        Task<IInternalAudioAd> GetInternalAudioAd(AdUnitDto adUnitDto, AdDto adDto, bool cached);
    }
}

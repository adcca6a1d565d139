/*
 * Extends the public companion banner with its media type and the DTO it was built from.
 */
using Calrora.Internal.Dtos;
using UnityEngine;

namespace Calrora
{
    public interface IInternalCompanionBanner : ICompanionBanner
    {
        MediaType MediaType { get; }
        AdCompanionBannerDto AdCompanionBannerDto { get; }
    }
}

/*
 * Declares the internal view of an ad, which extends the public IAudioAd with what playback needs:
 * the loaded clip, duration and format, the companion banner, verification and tracking data, the
 * cached flag, and the mute, skip and standard-ad flags.
 */
using System.Collections.Generic;
using Calrora.Internal;
using Calrora.Internal.Dtos;
using UnityEngine;

namespace Calrora
{
    public interface IInternalAudioAd : IAudioAd
    {
        AudioClip AudioClip { get; }
        string EcpmCurrency { get; }
        float Duration { get; }
        AudioTypeSelected AdFormat { get; }
        IInternalCompanionBanner CompanionBanner { get; }
        IReadOnlyList<IVerificationNode> VerificationNodes { get; }
        VerificationType VerificationType { get; }
        IAudioTrackingEvents TrackingEvents { get; }
        bool Cached { get; }
        AdFeaturesDto Features { get; }
        bool IsMuteable { get; }
        bool IsSkippable { get; }
        bool IsStandardAd { get; }
    }
}

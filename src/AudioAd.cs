/*
 * An immutable audio ad built from an AdDto, converting the dto's units on construction and
 * deriving flags for muting and skipping from its features. Missing verification data falls back
 * to an empty node list and the AUDIO verification type.
 */
using Calrora.Internal;
using Calrora.Internal.Dtos;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

namespace Calrora
{
    [PublicAPI]
    internal class AudioAd : IInternalAudioAd
    {
        public string Id { get; }

        public AudioClip AudioClip { get; }

        public float Ecpm { get; }

        public string EcpmCurrency { get; }

        public float Duration { get; }

        public AudioTypeSelected AdFormat { get; }

        public string AdUnitId { get; }

        public IInternalCompanionBanner CompanionBanner { get; }
        public IReadOnlyList<IVerificationNode> VerificationNodes { get; }
        public VerificationType VerificationType { get; }

        public IAudioTrackingEvents TrackingEvents { get; }

        public bool Cached { get; }

        public AdFeaturesDto Features { get; }

        /// <summary>
        /// MuteDelay is compared in milliseconds against Duration * 1000, e.g. a 30 s ad with
        /// MuteDelay 5000 gives 5000 &lt;= 30000, so it is muteable.
        /// </summary>
        public bool IsMuteable => Features.MuteDelay <= Duration * 1000f;

        /// <summary>
        /// Skippable only when not muteable, so at most one of the two flags is true; e.g.
        /// MuteDelay 40000 and SkipDelay 15000 on a 30 s ad give skippable.
        /// </summary>
        public bool IsSkippable => Features.SkipDelay <= Duration * 1000f && !IsMuteable;

        public bool IsStandardAd => IsSkippable || IsMuteable;


        internal AudioAd(AdDto adDto, AudioTypeSelected adFormat, AudioClip audioClip,
            IInternalCompanionBanner companionBanner, string adUnitId,
            bool cached)
        {
            Id = adDto.id;
            // The dto value is scaled by one million, e.g. 2500000 becomes 2.5.
            Ecpm = adDto.ecpm.value / 1000000f;
            EcpmCurrency = adDto.ecpm.currency;
            AdFormat = adFormat;
            AudioClip = audioClip;
            CompanionBanner = companionBanner;
            // Milliseconds to seconds, e.g. 30000 becomes 30.
            Duration = adDto.creative.duration / 1000f;
            TrackingEvents = new AudioTrackingEvents(adDto.creative.tracking_events, adDto.tracking_events);
            AdUnitId = adUnitId;
            VerificationNodes = adDto.verification != null
                ? adDto.verification.nodes
                : new List<IVerificationNode>().AsReadOnly();
            Cached = cached;
            Features = adDto.features;
            VerificationType = adDto.verification?.Type ?? VerificationType.AUDIO;
        }
    }
}

/*
 * Builds a read-only set of tracking URL lists, one per audio ad event. Each list falls back to an
 * empty array when the DTO leaves it null, so callers can iterate without null checks.
 */
using System;
using Calrora.Internal.Dtos;

namespace Calrora.Internal
{
    public class AudioTrackingEvents : IAudioTrackingEvents
    {
        public string[] Impression { get; }
        public string[] Start { get; }
        public string[] FirstQuartile { get; }
        public string[] Midpoint { get; }
        public string[] ThirdQuartile { get; }
        public string[] Complete { get; }
        public string[] Pause { get; }
        public string[] Resume { get; }
        public string[] Cancel { get; }
        public string[] Skip { get; }
        public string[] Stop { get; }
        public string[] Acknowledged { get; }
        public string[] AttemptStart { get; }
        public string[] Mute { get; }
        public string[] Unmute { get; }

        /// <summary>
        /// Both DTOs must be non-null, because their fields are read directly. After construction,
        /// a list that was absent cannot be told apart from one that was empty.
        /// </summary>
        public AudioTrackingEvents(AudioTrackingEventsDto dto, TrackingEventsDto adDtoTrackingEvents)
        {
            Impression = dto.impression ?? Array.Empty<string>();
            Start = dto.start ?? Array.Empty<string>();
            FirstQuartile = dto.first_quartile ?? Array.Empty<string>();
            Midpoint = dto.midpoint ?? Array.Empty<string>();
            ThirdQuartile = dto.third_quartile ?? Array.Empty<string>();
            Complete = dto.complete ?? Array.Empty<string>();
            Pause = dto.pause ?? Array.Empty<string>();
            Resume = dto.resume ?? Array.Empty<string>();
            Cancel = dto.cancel ?? Array.Empty<string>();
            Skip = dto.skip ?? Array.Empty<string>();
            Stop = dto.stop ?? Array.Empty<string>();
            // Acknowledged is the only list taken from the ad-level tracking events rather than
            // from the audio events DTO.
            Acknowledged = adDtoTrackingEvents.acknowledged ?? Array.Empty<string>();
            AttemptStart = dto.attempt_start ?? Array.Empty<string>();
            Mute = dto.mute ?? Array.Empty<string>();
            Unmute = dto.unmute ?? Array.Empty<string>();
        }
    }
}

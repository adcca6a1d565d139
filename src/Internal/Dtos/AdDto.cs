/*
 * Describes one ad from an ad response, tying its id and eCPM value to acknowledgement tracking,
 * the audio creative, verification data and player feature settings.
 */
using System;
using Calrora.Internal.Utility;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
   [Serializable]
    public class AdDto
    {
        public string id;
        public EcpmDto ecpm;
        public TrackingEventsDto tracking_events;
        public AdCreativeDto creative;
        public VerificationDto verification;
        public AdFeaturesDto features;
    }
}

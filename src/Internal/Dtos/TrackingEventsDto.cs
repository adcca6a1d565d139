/*
 * Lists the tracking URLs for an ad's acknowledged event.
 */
using System;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class TrackingEventsDto
    {
        public string[] acknowledged;
    }
}

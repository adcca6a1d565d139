/*
 * A serializable type for ad-sequence features that declares no fields.
 */
using System;

namespace Calrora.Internal.Dtos
{

    [Serializable]
    public class AdSequenceFeaturesDto
    {
    }
}

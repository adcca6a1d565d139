/*
 * The top-level ad response: its id, the returned ads and the ad unit settings.
 */
using System;

namespace Calrora.Internal.Dtos
{

    [Serializable]
    public class AdResponseDto
    {
        public string id;
        public AdDto[] ads;
        public AdUnitDto ad_unit;
    }
}

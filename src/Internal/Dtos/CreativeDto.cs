/*
 * Wraps a BannerDto holding the companion banner setting for a creative.
 */
using System;

namespace Calrora.Internal.Dtos
{

    [Serializable]
    public class CreativeDto
    {
        public BannerDto companion_banner;
    }
}

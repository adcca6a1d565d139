/*
 * Carries a single allow_markup flag for a companion banner, set through the constructor.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class BannerDto
    {
        public bool allow_markup;

        public BannerDto(bool allowMarkup)
        {
            allow_markup = allowMarkup;
        }
    }
}

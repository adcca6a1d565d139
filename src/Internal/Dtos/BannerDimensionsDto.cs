/*
 * The width and height of a companion banner, stored as integers.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class BannerDimensionsDto
    {
        public int width;
        public int height;
    }
}

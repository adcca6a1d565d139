/*
 * A time amount with its unit; TimeUtility converts it to milliseconds.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class TimeDto
    {
        public long time;
        public string unit;
    }
}

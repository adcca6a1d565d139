/*
 * Converts a TimeDto amount and unit into milliseconds. It logs a warning and returns 0 for a null
 * input, a negative amount or an unknown unit.
 */
using System;
using Calrora.Internal.Dtos;

namespace Calrora.Internal.Utility
{
    internal static class TimeUtility
    {
        public const string UNIT_MILLISECOND = "ms";
        public const string UNIT_SECOND = "s";
        public const string UNIT_MINUTE = "m";
        public const string UNIT_HOUR = "h";

        public static long ToMilliseconds(TimeDto input)
        {
            if (input == null)
            {
                AMDebug.LogWarning("Invalid time: null.");
                // 0 doubles as the error result, so callers cannot tell it from a real zero
                // duration.
                return 0;
            }

            if (input.time < 0)
            {
                AMDebug.LogWarning("Invalid time: must be non-negative.");
                return 0;
            }
            
            // The unit is lowercased first, so "S" matches "s"; 3 with "m" gives 3 * 60 * 1000 =
            // 180000.
            switch (input.unit.ToLower())
            {
                case UNIT_MILLISECOND:
                    return input.time;
                case UNIT_SECOND:
                    return input.time * 1000;
                case UNIT_MINUTE:
                    return input.time * 60 * 1000;
                case UNIT_HOUR:
                    return input.time * 60 * 60 * 1000;
                default:
                    AMDebug.LogWarning($"Unsupported time unit: {input.unit}");
                    return 0;
            }
        }
    }    
}

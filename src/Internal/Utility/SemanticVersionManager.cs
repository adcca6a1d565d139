/*
 * Tells whether the major or minor part of a version string changed. Only three dot-separated
 * integers count as a version; anything else falls back to plain string comparison.
 */
using System;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    public class SemanticVersionManager : IVersionManager
    {
        /// <summary>
        /// "1.2.3" to "1.2.9" gives false, and "1.2.3" to "1.3.0" gives true. A current "dev" is
        /// compared as raw text, and an invalid previous with a valid current counts as a change.
        /// </summary>
        public bool HasMajorOrMinorVersionChanged(string previousVersion, string currentVersion)
        {
            if (string.IsNullOrEmpty(previousVersion) || string.IsNullOrEmpty(currentVersion))
            {
                // If either version is missing (null or empty), consider it a change
                return true;
            }

            if (!IsValidSemanticVersion(currentVersion))
            {
                // If the current version is not valid, compare the raw strings
                return !string.Equals(previousVersion, currentVersion, StringComparison.Ordinal);
            }

            if (!IsValidSemanticVersion(previousVersion))
            {
                return true;
            }

            var previous = ParseVersion(previousVersion);
            var current = ParseVersion(currentVersion);

            // Compare major and minor versions only
            return previous.Major != current.Major || previous.Minor != current.Minor;
        }

        public bool IsValidSemanticVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }

            // "1.2" and "1.2.3-beta" fail, while int.TryParse also accepts parts such as "-1" or "
            // 2".
            var parts = version.Split('.');
            if (parts.Length != 3)
            {
                return false;
            }

            foreach (string part in parts)
            {
                if (!int.TryParse(part, out _))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only reached after both strings passed IsValidSemanticVersion, so int.Parse cannot fail
        /// here.
        /// </summary>
        private SemanticVersion ParseVersion(string version)
        {
            var parts = version.Split('.');
            return new SemanticVersion
            {
                Major = int.Parse(parts[0]),
                Minor = int.Parse(parts[1]),
                Patch = int.Parse(parts[2])
            };
        }

        private struct SemanticVersion
        {
            public int Major;
            public int Minor;
            public int Patch;
        }
    }
}

using System.Linq;

namespace Calrora.Internal.Utility
{
    public static class UnityVersionUtility
    {
        /// <summary>
        /// There are a set of releases declared by Unity as affected by the MOAS problem, from which the affected ones were subsequently removed.
        /// The problem seems to have been solved. Yet, here as backup, we left the list as originally defined, and considering that all origin versions
        /// had all their patch variants removed, we are able to consider them all affected.
        /// </summary>
        private static readonly string[] VersionsAffectedByMoasIssue =
        {
            "2020.3.38",
            "2021.3.10", "2021.3.11", "2021.3.12", "2021.3.13", "2021.3.14", "2021.3.15", "2021.3.16", "2021.3.17",
            "2021.3.18", "2021.3.19", "2021.3.20", "2021.3.21", "2021.3.22", "2021.3.23", "2021.3.24", "2021.3.25",
            "2021.3.26", "2021.3.28", "2021.3.30",
            "2022.2.1", "2022.2.2", "2022.2.3", "2022.2.4", "2022.2.5", "2022.2.6", "2022.2.7", "2022.2.8",
            "2022.2.9", "2022.2.10", "2022.2.11", "2022.2.12", "2022.2.13", "2022.2.14", "2022.2.15", "2022.2.16", 
            "2022.2.17", "2022.2.18", "2022.2.19", "2022.2.20", "2022.2.21",
            "2022.3.0",
            "2023.1.0"
        }; // Source: https://customer-support.unity3d.com/hc/en-us/articles/360055361972-MOAS-handling-instructions

        private static readonly char[] VersionStatusChars = { 'a', 'b', 'r', 'f' }; // Alfa, Beta, Release, Final

        /// <summary>
        /// Flags a version only on an exact match after the suffix is stripped, so "2021.3.27f1" is
        /// not flagged. Null input throws.
        /// </summary>
        public static bool IsVersionFlaggedForMoasIssue(string currentUnityVersion)
        {
            return VersionsAffectedByMoasIssue.Contains(GetGeneralizedVersion(currentUnityVersion));
        }

        private static string GetGeneralizedVersion(string currentUnityVersion)
        {
            // Cuts at the last status letter. Example: "2021.3.12f1" becomes "2021.3.12". A string
            // with no status letter is compared as given.
            int statusCharIndex = currentUnityVersion.LastIndexOfAny(VersionStatusChars);
            return statusCharIndex >= 0 ? currentUnityVersion.Substring(0, statusCharIndex) : currentUnityVersion;
        }
    }
}

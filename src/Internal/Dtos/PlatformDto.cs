/*
 * Describes the running platform for device data. It combines an OS key chosen from
 * Application.platform, a version extracted from SystemInfo.operatingSystem, and Unity's runtime
 * version.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class PlatformDto
    {
        /// <summary>
        /// These keys are sent as the platform name, and the three desktop editors have keys of
        /// their own, separate from the device OS keys.
        /// </summary>
        private const string AndroidPlatformKey = "ANDROID";
        private const string IosPlatformKey = "IOS";
        private const string UnknownPlatformKey = "UNKNOWN";
        private const string WindowsPlatformEditorKey = "UNITY_EDITOR_WINDOWS";
        private const string MacPlatformEditorKey = "UNITY_EDITOR_MAC";
        private const string LinuxPlatformEditorKey = "UNITY_EDITOR_LINUX";

        public string name;
        public string version;
        public string runtime;

        public PlatformDto()
        {
            name = GetOsName();
            // ExtractDigitSuffix is applied to the whole operating system string to obtain the
            // version value.
            version = StringExtensions.ExtractDigitSuffix(SystemInfo.operatingSystem);
            runtime = Application.unityVersion;
        }
        
        private static string GetOsName()
        {
            // Android, iOS and the Linux, Windows and macOS editors map to keys. Standalone
            // players and every other platform fall through to UNKNOWN.
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return AndroidPlatformKey;
                case RuntimePlatform.IPhonePlayer:
                    return IosPlatformKey;
                case RuntimePlatform.LinuxEditor:
                    return LinuxPlatformEditorKey;
                case RuntimePlatform.WindowsEditor:
                    return WindowsPlatformEditorKey;
                case RuntimePlatform.OSXEditor:
                    return MacPlatformEditorKey;
            }

            return UnknownPlatformKey;
        }
    }
}

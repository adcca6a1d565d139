// Stand-in for the Unity engine: Application, Screen and SystemInfo of a desktop editor.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at true in this stub, unlike Unity, where it is true only inside the Editor.
        /// </summary>
        public static bool isEditor => true;

        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;

        public static string identifier => "com.example.game";

        public static string version => "1.0";

        public static string unityVersion => "2022.3.20f1";

        /// <summary>The program's folder.</summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>
        /// Always local-network reachability here, unlike Unity, which reports the device's current
        /// connection, including NotReachable.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>No browser here: prints the URL it would open.</summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("[OpenURL] " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the current screen or
        /// window size.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;

        public static ScreenOrientation orientation => ScreenOrientation.LandscapeLeft;
    }

    public static class SystemInfo
    {
        private static string uniqueIdentifier;

        /// <summary>Stable for this machine: a hash of its name.</summary>
        public static string deviceUniqueIdentifier => uniqueIdentifier ??= string.Concat(
            SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2")));

        /// <summary>For example "Linux 6.1 Debian 12 64bit".</summary>
        public static string operatingSystem
        {
            get
            {
                var kernel = Environment.OSVersion.Version;
                var release = ReadOsRelease("NAME").Split(' ')[0] + " " + ReadOsRelease("VERSION_ID");
                return $"Linux {kernel.Major}.{kernel.Minor} {release.Trim()} {(Environment.Is64BitOperatingSystem ? "64bit" : "32bit")}";
            }
        }

        public static string deviceModel
        {
            get
            {
                const string productName = "/sys/class/dmi/id/product_name";
                var model = File.Exists(productName) ? File.ReadAllText(productName).Trim() : string.Empty;
                return model.Length > 0 ? model : Environment.MachineName;
            }
        }

        private static string ReadOsRelease(string key)
        {
            const string osRelease = "/etc/os-release";
            var line = File.Exists(osRelease)
                ? File.ReadLines(osRelease).FirstOrDefault(l => l.StartsWith(key + "="))
                : null;
            return line?.Substring(key.Length + 1).Trim('"') ?? string.Empty;
        }
    }
}

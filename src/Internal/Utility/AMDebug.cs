/*
 * Central logging for the plugin, where each public log call prefixes the message with a bold
 * rich-text tag and is gated by the current logging mode, read lazily from the shared settings.
 * Assertions report failures as error logs instead of throwing. It also prepares the editor's
 * Logs/Calrora folder under the project root and prints the start-up banner, which reuses the
 * settings cached by the logging mode lookup.
 */
using System;
using System.IO;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    public static class AMDebug
    {
        public const string Prefix = "<b>[Calrora]</b> ";
        public const string DebugPrefix = "<b>[Calrora][Debug]</b> ";
        
        public const string LogFileFormat = "{0}_calrora_{1}_{2}.log";
        public const string LogMessageFormat = "[{0}] {1} > {2}";

        private const string LogDirectory = "Calrora";

        private const string ValidationResultsKey = "calrora_plugin_validation_results";
        private const string NoResultsString = "No results found.";
        
        /// <summary>
        /// Cached after the first non-null lookup of CalroraSettings.Instance; while no settings
        /// are available it stays null, so the lookup is retried on each access.
        /// </summary>
        private static ICalroraSettings settings;

        /// <summary>
        /// True only in the AllLogs mode, which is also the mode used when no settings exist.
        /// </summary>
        public static bool LoggingEnabled => LoggingMode == LoggingMode.AllLogs;

        private static LoggingMode LoggingMode
        {
            get
            {
                if (settings == null)
                    settings = CalroraSettings.Instance;

                // Missing settings fall back to AllLogs, so everything is logged before or without
                // configuration.
                return settings == null ? LoggingMode.AllLogs : settings.LoggingMode;
            }
        }
        
        /// <summary>
        /// Returns the stored results string when the key exists in PlayerPrefs, and the fixed
        /// no-results text otherwise.
        /// </summary>
        private static string MostRecentValidationResults => PlayerPrefs.HasKey(ValidationResultsKey) ? PlayerPrefs.GetString(ValidationResultsKey) : NoResultsString;

        public static void Assert(bool condition, object message)
        {
            // A failed condition is only logged as an error, so execution carries on past the
            // assertion.
            if (!condition) LogError(message);
        }
        
        public static void AssertNotNull(object itemToCheck)
        {
            Assert(itemToCheck != null, "itemToCheck is null");
        }
        
        public static void Log(object message, UnityEngine.Object context = null)
        {
            if (LoggingMode.CanLog())
            {
                Debug.Log(string.Format("{0}{1}", Prefix, message), context);
            }
        }

        public static void LogFormat(string format, params object[] args)
        {
            if (LoggingMode.CanLog())
            {
                // The prefix is concatenated onto the format string itself, so it must not contain
                // format placeholders; the current prefix has none.
                Debug.LogFormat(Prefix + format, args);
            }
        }

        public static void LogWarning(object message, UnityEngine.Object context = null)
        {
            if (LoggingMode.CanLogWarning())
            {
                Debug.LogWarning(string.Format("{0}{1}", Prefix, message), context);
            }
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            if (LoggingMode.CanLogWarning())
            {
                Debug.LogWarningFormat(Prefix + format, args);
            }
        }

        public static void LogError(object message, UnityEngine.Object context = null)
        {
            if (LoggingMode.CanLogError())
            {
                Debug.LogError(string.Format("{0}{1}", Prefix, message), context);
            }
        }

        public static void LogDebug(object message, UnityEngine.Object context = null)
        {
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            if (LoggingMode.CanLogError())
            {
                Debug.LogErrorFormat(Prefix + format, args);
            }
        }

        public static string GetEditorLogsDirectoryPath()
        {
            // In the Editor, Application.dataPath is the project's Assets folder, so appending /..
            // points at the project root.
            string targetDirectory = Application.dataPath + "/..";
            // The folders are created from the untrimmed path, which still resolves to the project
            // root.
            EnsureLogDirectoryExists(targetDirectory);
            // Example: "/proj/Assets/.." becomes "/proj", so the result is "/proj/Logs/Calrora".
            targetDirectory = targetDirectory.Substring(0, targetDirectory.Length - 10); // hardcoded substring out the "/Assets/.." from the path
            return targetDirectory + "/Logs/Calrora";
        }
        
        /// <param name="dataPath">Project Root Directory (where Assets folder is located)</param>
        private static void EnsureLogDirectoryExists(string dataPath)
        {
            // The parent Logs folder is ensured before its Calrora subfolder.
            if (!Directory.Exists(dataPath + "/Logs"))
            {
                Directory.CreateDirectory(dataPath + "/Logs");
            }

            if (!Directory.Exists(dataPath + "/Logs/Calrora"))
            {
                Directory.CreateDirectory(dataPath + "/Logs/Calrora");
            }
        }
        
        public static void RuntimeInitializationLog()
        {
            const string initializationMessage = "Calrora v10.2.2 initialized.";
            
            // The same check gates both the initialization message and the test ads notice, which
            // needs the settings that LoggingMode looked up.
            if (LoggingMode.CanLog())
            {
                Debug.Log(Prefix + initializationMessage);
                // The null check covers the case where no settings were found and the logging mode
                // fell back to AllLogs.
                if (settings != null && settings.ForceTestAds)
                {
                    Debug.Log(Prefix + "Force Test Ads is enabled, the server will only return test ads.");
                }
            }
        }
    }
}

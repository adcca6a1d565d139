using Calrora.Internal;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora
{
    /// <summary>
    /// Joins the plug-in to its platform before the first scene loads: it sets the init hook, and
    /// runs Init at once when the settings ask for automatic initialization, so Init has run
    /// before any CalroraPlugin wakes.
    /// </summary>
    public static class CalroraPluginInitialization
    {
        /// <summary>
        /// Handed in by a mediation SDK's adapter before Init runs. Null means no mediation.
        /// </summary>
        public static IMediationAdapterSdk MediationAdapterSdk { get; set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            CalroraPlugin.InitializationHook = callback =>
            {
                var calroraSettings = CalroraSettings.Instance;
                var osPlugin = new EditorOsPlugin();
                CalroraDebugPanel.OsPlugin = osPlugin;
                // The factory finds the session repository once Init has made it.
                var exceptionHandler = new ExceptionHandler(new WebRequestFactory(null), new ApplicationUtility());
                CalroraPluginController.Init(osPlugin, calroraSettings, new EngineLocationService(calroraSettings),
                    MediationAdapterSdk, exceptionHandler, callback);
            };

            if (CalroraSettings.Instance?.AutoInitializePlugin ?? false)
            {
                CalroraPlugin.Init();
            }
        }
    }
}

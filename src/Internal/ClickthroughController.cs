/*
 * Opens the landing page of the current ad's companion banner through the OS plugin when a
 * clickthrough is requested. PerformClickthrough starts a coroutine and raises
 * OnClickthroughPerformed at once with the ad unit id. The event therefore fires even when the
 * coroutine later finds no ad, no connection, a WebView banner or an invalid URL. The stored
 * coroutine reference blocks a second clickthrough until the coroutine clears it in its first
 * resumed frame.
 */
using System;
using System.Collections;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    internal class ClickthroughController : IClickthroughController
    {
        private readonly IPlaybackController playbackController;
        private readonly MonoBehaviour coroutineExecutor;
        private readonly IApplicationUtility applicationUtility;
        private readonly ICoroutineUtility coroutineUtility;
        private readonly IOsPlugin osPlugin;

        /// <summary>
        /// Non-null only between the start of a clickthrough and the coroutine's first resumed
        /// frame.
        /// </summary>
        private Coroutine clickthroughCoroutine;

        public event Action<string> OnClickthroughPerformed;

        internal ClickthroughController(MonoBehaviour coroutineExecutor,
            IPlaybackController playbackController, IApplicationUtility applicationUtility,
            ICoroutineUtility coroutineUtility, IOsPlugin osPlugin)
        {
            this.coroutineExecutor = coroutineExecutor;
            this.playbackController = playbackController;
            this.applicationUtility = applicationUtility;
            this.coroutineUtility = coroutineUtility;
            this.osPlugin = osPlugin;
        }

        public void PerformClickthrough()
        {
            if (clickthroughCoroutine is not null)
            {
                AMDebug.LogWarning("Can't perform clickthrough, clickthrough is already in progress.");
                return;
            }

            // The coroutine is stored before the event is raised, so a handler that calls
            // PerformClickthrough again is turned away by the guard above.
            this.clickthroughCoroutine = coroutineUtility.StartSafeCoroutine(this.coroutineExecutor, DoPerformClickthrough());
            OnClickthroughPerformed?.Invoke(playbackController.AudioAd?.AdUnitId);
            return;
        }

        IEnumerator DoPerformClickthrough()
        {
            // The rest runs in the next frame, once clickthroughCoroutine holds this coroutine, and
            // it has no later yield, so the clickthrough is over on every way out from here.
            yield return null;
            clickthroughCoroutine = null;

            if (playbackController.AudioAd is null)
            {
                AMDebug.LogWarning("Can't perform clickthrough, audio ad is null.");
                yield break;
            }
            if (!applicationUtility.Connected)
            {
                AMDebug.LogWarning("Can't perform clickthrough: the internet is not reachable.");
                yield break;
            }
            // WebView banners end the coroutine without opening any URL.
            if (playbackController.AudioAd.CompanionBanner.MediaType == MediaType.WebView)
            {
                yield break;
            }

            string clickthroughUrl = playbackController.AudioAd.CompanionBanner.AdCompanionBannerDto.clickthrough_url;

            // Only absolute http or https URLs pass. A relative path such as /offer, or any other
            // scheme, is logged and thrown as ClickthroughInvalidURLException inside the coroutine
            // started through StartSafeCoroutine.
            bool isValidUrl = Uri.TryCreate(clickthroughUrl, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

            if (isValidUrl)
            {
                osPlugin?.PerformClickthrough(clickthroughUrl);
            }
            else
            {
                AMDebug.Log($"Clickthrough request failed: Clickthrough URL is invalid.");
                throw new ClickthroughInvalidURLException($"Clickthrough request failed: Clickthrough URL '{clickthroughUrl}' is invalid.");
            }
        }
    }
}

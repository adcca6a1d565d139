/*
 * Runs the one-off session request that gives the SDK its session ID and server configuration. The
 * static entry point stores the settings in a shared static field, creates a persistent host
 * object carrying this component and starts the request coroutine on it. The coroutine checks
 * reachability and the shared in-progress flag, waits for the advertising ID fetch, then builds
 * and sends the session request. On success it stores the returned ID and hands the configuration
 * to the session repository. Every exit path destroys the host object, every exit after the
 * request exists disposes it, and only full success raises the completion event.
 */
using System;
using System.Collections;
using Calrora.Internal;
using Calrora.Internal.Dtos;
using Calrora.Internal.Interfaces;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    public class SessionController : MonoBehaviour
    {
        /// <summary>
        /// Sentinel held by SessionId until a response ID is stored; SessionCreated compares
        /// against it, so a server ID equal to this text would read as no session.
        /// </summary>
        private const string DefaultSessionId = "SESSION_ID_NOT_AVAILABLE";
        
        /// <summary>
        /// Name given to the host object created on each call to the entry point.
        /// </summary>
        private const string SessionControllerGameObjectName = "CalroraInitialization";

        /// <summary>
        /// Used to broadcast that sessions request finished.
        /// </summary>
        public static event Action OnSessionRequestCompleted;

        /// <summary>
        /// Assigned only by the coroutine, once a non-null response DTO arrives and before its
        /// configuration is applied, so it keeps the new ID even if applying the configuration then
        /// fails.
        /// </summary>
        public static string SessionId { get; private set; } = DefaultSessionId;
        
        /// <summary>
        /// Only the sentinel compares false, so a null ID from a response also counts as created,
        /// and once true this stays true because nothing resets SessionId.
        /// </summary>
        public static bool SessionCreated => SessionId != DefaultSessionId;
        
        /// <summary>
        /// Static, so it guards across every controller instance: a second coroutine that sees it
        /// set destroys its own host and exits. Every exit taken after it is set clears it again.
        /// </summary>
        private static bool isSessionRequestInProgress = false;

        /// <summary>
        /// Shared by the static entry point and the coroutine. Each call to RequestSessionId
        /// replaces it, even while an earlier request is still running, because the in-progress
        /// check happens later inside the coroutine.
        /// </summary>
        private static ICalroraSettings calroraSettings;

        /// <summary>
        /// The coroutine needs a live MonoBehaviour to run on, so a fresh host object is created on
        /// every call. A call made while another request runs still creates a host, which its
        /// coroutine then destroys.
        /// </summary>
        internal static void RequestSessionId(IWebRequestFactory webRequestFactory, IOsPlugin osPlugin,
            ILocationService locationService, ICalroraSettings calroraSettings, IExceptionHandler exceptionHandler,
            ISessionRepository sessionRepository, ICoroutineUtility coroutineUtility, IScreenUtility screenUtility, IPlayerPrefsUtility playerPrefsUtility)
        {
            try
            {
                SessionController.calroraSettings = calroraSettings;

                var sessionControllerObject = new GameObject(SessionControllerGameObjectName);
                var sessionController = sessionControllerObject.AddComponent<SessionController>();
                // Without this a scene load would destroy the host and stop the coroutine
                // mid-request.
                DontDestroyOnLoad(sessionController.gameObject);

                // The new component is both the coroutine runner and the executor passed in, so
                // the nested advertising ID coroutine is also tied to this host's lifetime.
                coroutineUtility.StartSafeCoroutine(sessionController, sessionController.RequestSession(webRequestFactory,
                    osPlugin, locationService, sessionController, exceptionHandler, sessionRepository, coroutineUtility, screenUtility, playerPrefsUtility));
            }
            catch (Exception e)
            {
                // Failures while creating the host or starting the coroutine are logged and
                // recorded, not rethrown, so the caller carries on without a session.
                AMDebug.LogError("Failed to initialize Calrora: " + e.Message);
                exceptionHandler.RecordException(e);
            }
        }

        /// <summary>
        /// Hides the middle of the key for the error log while keeping its length. A 10-character
        /// key keeps its first 2 and last 4 characters with 4 stars between; abcd becomes a**d; a
        /// 1-character key becomes one star; an empty key stays empty.
        /// </summary>
        private static string MaskApiKey(string apiKey) {
            return apiKey.Length > 6 ? apiKey.Substring(0, 2) + new string('*', apiKey.Length - 6) + apiKey.Substring(apiKey.Length - 4) : apiKey.Length > 1 ? apiKey.Substring(0, 1) + new string('*', apiKey.Length - 2) + apiKey.Substring(apiKey.Length - 1) : new string('*', apiKey.Length);
        }

        /// <summary>
        /// Turns a failed result into a log line and, for every result except IncorrectApiKey, an
        /// exception that the caller records. IncorrectApiKey only logs an error with the masked
        /// key and bundle ID, so it never reaches the exception handler.
        /// </summary>
        private void HandleNonSuccessfulResponse(RequestResult status, ISessionWebRequest sessionWebRequest) {
            switch (status) {
                case RequestResult.IncorrectApiKey:
                    AMDebug.LogError($"Session request failed: authentication error, please check that you have added your asset to the dashboard and your API key is correct. Your current credentials are API Key: {MaskApiKey(calroraSettings.ApiKey)}, Bundle ID: {Application.identifier}");
                    break;
                case RequestResult.Unknown:
                    AMDebug.LogDebug("Session request failed: error");
                    throw new SessionUnexpectedResponseException($"Session request failed: Response code: {sessionWebRequest.GetRequestResponseCode()} Error: {sessionWebRequest.GetRequestErrorString()}");
                case RequestResult.Timeout:
                    AMDebug.LogDebug($"Session request failed: {sessionWebRequest.GetTimeoutErrorString()}");
                    throw new SessionJsonTimeoutException($"Session request failed: {sessionWebRequest.GetTimeoutErrorString()}");
                case RequestResult.JsonDecodeFailed:
                    AMDebug.LogDebug("Failed to decode Session response JSON.");
                    throw new SessionJsonDecodeException("Failed to decode Session response JSON.");
                case RequestResult.Failed:
                    AMDebug.LogDebug("Session request failed.");
                    throw new SessionInternalException($"Session request failed: {sessionWebRequest.GetRequestErrorString()}");
                case RequestResult.InvalidBody:
                    AMDebug.LogDebug("Session request failed: Invalid body.");
                    throw new SessionInvalidBodyException();
                case RequestResult.NotFound:
                    AMDebug.LogDebug("Session request failed: Not found.");
                    throw new SessionNotFoundException();
                // Success also lands here and throws, so callers pass only non-success results.
                default:
                    AMDebug.LogDebug("Session request failed: error");
                    throw new SessionUnexpectedResponseException($"Session request failed: Response code: {sessionWebRequest.GetRequestResponseCode()} Error: {sessionWebRequest.GetRequestErrorString()}");
            }
        }

        private IEnumerator RequestSession(IWebRequestFactory webRequestFactory, IOsPlugin osPlugin,
            ILocationService locationService, MonoBehaviour coroutineExecutor, IExceptionHandler exceptionHandler,
            ISessionRepository sessionRepository, ICoroutineUtility coroutineUtility, IScreenUtility screenUtility, IPlayerPrefsUtility playerPrefsUtility)
        {
            // Checked before the in-progress flag is set, so this early exit leaves no flag to
            // clear, only the host object to destroy.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                AMDebug.LogDebug("Session request failed: the internet is not reachable.");
                Destroy(gameObject);
                yield break;
            }

            if (isSessionRequestInProgress)
            {
                // The running request owns the flag, so this instance leaves it set for that
                // request to clear.
                AMDebug.LogWarning("Can't request a session, one is already being requested.");
                Destroy(gameObject);
                yield break;
            }
            
            isSessionRequestInProgress = true;

            var regulatoryService = new RegulatoryService(playerPrefsUtility, osPlugin,
                sessionRepository.GetCoppaApplies());

            // A null COPPA answer counts as not applied, so an unknown status behaves like false
            // in every use below.
            var isCoppaApplied = regulatoryService.GetCoppaApplies() == true;

            // Waits for the fetch to finish before going on. AdvertisingIdUtility.HasConsent is
            // read in the next step, so it is read only after the fetch has run.
            yield return coroutineUtility.StartSafeCoroutine(coroutineExecutor, AdvertisingIdUtility.FetchAdvertisingId(osPlugin,
                coroutineExecutor, calroraSettings.SendAdvertisingId, calroraSettings.OnlySendContextualSignals, calroraSettings.SendIdfvOrAndroidIdAsAFallback, isCoppaApplied, coroutineUtility, new ApplicationUtility()));
            
            var deviceIdUtility = new DeviceIdUtility(calroraSettings.OnlySendContextualSignals, calroraSettings.DoNotSendAnyDeviceIdsForNonConsentedUsers,
                AdvertisingIdUtility.HasConsent);

            var trackingPreferencesUtility = new TrackingPreferencesUtility();
            
            // Caches the agent before the request is built. The repository ignores a null or empty
            // value and keeps the one it already had.
            sessionRepository.UpdateUserAgent(osPlugin.GetUserAgent());

            // Location is passed only when COPPA is not applied and UseLocation is on. For
            // example, COPPA applied with UseLocation on still passes null.
            var sessionWebRequest = webRequestFactory.CreateSessionWebRequest(new SessionRequestDto(
                osPlugin,
                isCoppaApplied ? null : (calroraSettings.UseLocation ? locationService : null),                
                deviceIdUtility,
                calroraSettings.SendConsentStrings,
                calroraSettings.UseLocation,
                trackingPreferencesUtility.GetTrackingPreferences(calroraSettings.OnlySendContextualSignals, calroraSettings.SendAdvertisingId, calroraSettings.SendIdfvOrAndroidIdAsAFallback, calroraSettings.DoNotSendAnyDeviceIdsForNonConsentedUsers), screenUtility, playerPrefsUtility),
                calroraSettings.ApiKey);

            // Suspends the coroutine until the web request completes, whether it succeeds or
            // fails.
            yield return sessionWebRequest.Send();

            var result = sessionWebRequest.GetRequestResult();
            // Unity defers Destroy to the end of the frame, so the flag reset after the finally
            // block still runs before the coroutine ends.
            if (result != RequestResult.Success)
            {
                try
                {
                    HandleNonSuccessfulResponse(result, sessionWebRequest);
                }
                catch (Exception e)
                {
                    exceptionHandler.RecordException(e);
                }
                finally
                {
                    sessionWebRequest.Dispose();
                    Destroy(gameObject);
                    AMDebug.LogDebug("Session request failed due to an error.");
                }

                isSessionRequestInProgress = false;
                yield break;
            }

            var sessionDto = sessionWebRequest.GetSessionDto();

            // A successful request with no DTO is treated as a decode failure. That case always
            // throws SessionJsonDecodeException, which is recorded here.
            if (sessionDto == null)
            {
                try
                {
                    HandleNonSuccessfulResponse(RequestResult.JsonDecodeFailed, sessionWebRequest);
                }
                catch (Exception e)
                {
                    exceptionHandler.RecordException(e);
                    AMDebug.Log("Session request failed due to an error.");
                }

                Destroy(gameObject);
                sessionWebRequest.Dispose();
                isSessionRequestInProgress = false;
                yield break;
            }

            SessionId = sessionDto.id;

            try
            {
                // A throw here, such as for a null configuration, leaves the new SessionId set but
                // keeps the repository's previous configuration. The completion event is then not
                // raised.
                sessionRepository.UpdateConfiguration(sessionDto.configuration);
            }
            catch (Exception error)
            {
                AMDebug.LogError($"Initialization failed due to an error: {error.Message}");
                exceptionHandler.RecordException(error);
                sessionWebRequest.Dispose();
                Destroy(gameObject);
                isSessionRequestInProgress = false;

                yield break;
            }

            // Raised only on this path, while the in-progress flag is still set.
            OnSessionRequestCompleted?.Invoke();
            isSessionRequestInProgress = false;
            sessionWebRequest.Dispose();
            Destroy(gameObject);
        }
    }
}

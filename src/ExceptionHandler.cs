/*
 * Turns exceptions into error reports sent as web requests, at most one per exception type for the
 * life of the process. RecordException wraps anything that is not a CalroraException in an
 * UnknownException; TryReportException then checks the static type record and connectivity and
 * builds an ErrorRequestDto from the current ad ids. The request runs as a coroutine on the given
 * MonoBehaviour, or on a temporary GameObject that is destroyed once sending ends. Failed sends
 * are only logged, and an exception thrown while handling them is fed back through
 * RecordException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calrora.Internal;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace Calrora
{
    [PublicAPI]
    public class ExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// Each report copies the values current when the exception is recorded. The ad request
        /// id can be read, so a pre-fetch can put back the id of a real-time request.
        /// </summary>
        public string CurrentAdId { private get; set; }
        public string CurrentAdRequestId { get; set; }

        /// <summary>
        /// Static, so it is shared by every handler and never cleared; it holds one entry per
        /// exception type seen.
        /// </summary>
        private static readonly HashSet<System.Exception> UniqueExceptionsRecord = new HashSet<System.Exception>();

        private const string CoroutineExecutorGameObjectName = "CalroraErrorRecordingCoroutineExecutor";

        private readonly ICalroraSettings calroraSettings;
        private readonly IWebRequestFactory webRequestFactory;
        private readonly IApplicationUtility applicationUtility;
        private readonly MonoBehaviour coroutineExecutor;
        private readonly ICoroutineUtility coroutineUtility;

        public ExceptionHandler(IWebRequestFactory webRequestFactory, IApplicationUtility applicationUtility,
            MonoBehaviour coroutineExecutor = null)
        {
            this.webRequestFactory = webRequestFactory;
            this.applicationUtility = applicationUtility;
            this.coroutineExecutor = coroutineExecutor;
            coroutineUtility = new CoroutineUtility(this);
        }

        /// <summary>
        /// Every non-Calrora exception becomes an UnknownException, so they share one type and only
        /// the first of them is reported; only its message carries over.
        /// </summary>
        public void RecordException(System.Exception exception)
        {
            TryReportException(exception is CalroraException calroraException
                ? calroraException
                : new UnknownException(exception.Message));
        }

        private void TryReportException(CalroraException calroRaException)
        {
            // Deduplicates by exact runtime type, not by message, e.g. a second
            // AudioClipTimeoutException with a different message is dropped.
            if (UniqueExceptionsRecord.Any(exception => exception.GetType() == calroRaException.GetType()))
                return;

            // Marked before the connectivity check, so a type first seen while offline is dropped
            // and not sent later.
            UniqueExceptionsRecord.Add(calroRaException);

            if (!applicationUtility.Connected)
            {
                AMDebug.LogWarning("Can't fire error event: the internet is not reachable.");
                return;
            }

            // The dto takes the ad ids as they are now, before the coroutine starts.
            ErrorRequestDto dto = new ErrorRequestDto(calroRaException, CurrentAdId, CurrentAdRequestId);

            if (coroutineExecutor != null)
            {
                coroutineUtility.StartSafeCoroutine(coroutineExecutor, DoFireExceptionTrackingEvent(dto));
            }
            else
            {
                MonoBehaviour temporaryGameObjectCoroutineExecutor =
                    new GameObject(CoroutineExecutorGameObjectName)
                        .AddComponent<CalroraCoroutineExecutor>();
                // Kept across scene loads so a scene change cannot end the send early; the object
                // is destroyed once the send finishes.
                Object.DontDestroyOnLoad(temporaryGameObjectCoroutineExecutor.gameObject);

                coroutineUtility.StartSafeCoroutine(temporaryGameObjectCoroutineExecutor,
                    DoFireExceptionTrackingEventWithCoroutineExecutor(dto,
                        temporaryGameObjectCoroutineExecutor));
            }
        }

        private IEnumerator DoFireExceptionTrackingEventWithCoroutineExecutor(ErrorRequestDto errorRequestDto,
            MonoBehaviour temporaryCoroutineExecutor)
        {
            // Waiting on the nested coroutine makes the destroy run only after the send has
            // finished.
            yield return temporaryCoroutineExecutor.StartCoroutine(DoFireExceptionTrackingEvent(errorRequestDto));
            Object.Destroy(temporaryCoroutineExecutor.gameObject);
        }

        private IEnumerator DoFireExceptionTrackingEvent(ErrorRequestDto errorRequestDto)
        {
            IWebRequest errorWebRequest;
            try
            {
                // If building the request throws, the report is dropped without logging or
                // rethrowing.
                errorWebRequest =
                    webRequestFactory.CreateErrorWebRequest(errorRequestDto,
                        CalroraSettings.Instance.ApiKey);
            }
            catch (System.Exception)
            {
                yield break;
            }

            yield return errorWebRequest.Send();

            RequestResult requestResult = errorWebRequest.GetRequestResult();
            if (requestResult != RequestResult.Success)
            {
                try
                {
                    HandleNonSuccessfulResponse(requestResult, errorWebRequest, errorRequestDto);
                }
                catch (System.Exception e)
                {
                    errorWebRequest.Dispose();
                    // Fed back in as a new report; the per-type record means this adds at most one
                    // report for each type not yet seen.
                    RecordException(e);
                }
            }

            errorWebRequest.Dispose();
        }

        private void HandleNonSuccessfulResponse(RequestResult status, IWebRequest eventWebRequest,
            ErrorRequestDto dto)
        {
            // Each case only writes a log line with the dto's error code and message; Failed also
            // includes the request's error string.
            switch (status)
            {
                case RequestResult.Timeout:
                    AMDebug.Log(
                        $"Error record timed out. Error = {dto.error.code}: {dto.error.message}");
                    break;
                case RequestResult.InvalidBody:
                    AMDebug.Log(
                        $"Error event failed to send. Error = {dto.error.code}: {dto.error.message}");
                    break;
                case RequestResult.Failed:
                    AMDebug.Log("Error event failed: " + eventWebRequest.GetRequestErrorString() +
                                $". Error = {dto.error.code}: {dto.error.message}");
                    break;
                case RequestResult.NotFound:
                    AMDebug.Log(
                        $"Error event failed: Not found. Error = {dto.error.code}: {dto.error.message}");
                    break;
                default:
                    AMDebug.Log(
                        $"Error event failed: error. Error = {dto.error.code}: {dto.error.message}");
                    break;
            }
        }

        private class CalroraCoroutineExecutor : MonoBehaviour
        {
        }
    }
}

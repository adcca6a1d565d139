using System;
using System.Collections.Generic;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal.Requests
{
    /// <summary>
    /// Handles fetching next Ad Cycle from one of the Calrora Ad endpoints (tracking/non-tracking)
    /// </summary>
    internal class AdWebRequest : WebRequest, IAdWebRequest
    {
        public static AdResponseDto adResponseDtoOverride;
        
        /// <summary>
        /// The endpoint is chosen by consent when the request is constructed; later consent changes
        /// do not affect this request.
        /// </summary>
        internal AdWebRequest(ISessionRepository repository, AdRequestDto adRequestDto, string apiKey)
            : base(AdvertisingIdUtility.HasConsent ? repository.GetTrackingServerUrl() : repository.GetNonTrackingServerUrl(),
                   PostMethodProtocol,
                   repository.GetRequestTimeout())
        {
            if (!String.IsNullOrEmpty(repository.GetUserAgent()))
            {
                SetHeader(UserAgentHeader, repository.GetUserAgent());
            }
            SetHeader(ContentTypeHeader, ContentTypeJson);
            SetHeader(ApiKeyHeader, apiKey);
            // Session-supplied headers are added after the fixed ones. A null dictionary adds
            // none.
            foreach (KeyValuePair<string, string> pair in repository.GetHeaders() ?? new Dictionary<string, string>())
            {
                SetHeader(pair.Key, pair.Value);
            }
            SetBody(CalroraJsonUtility.ToJson(adRequestDto));
            CreateDownloadHandler();
        }

        /// <summary>
        /// Only safe to call after request has succeeded.
        /// </summary>
        public AdDto[] GetAdCycleDto()
        {
            // Parses the whole response on each call and keeps only ads.
            return CalroraJsonUtility.FromJson<AdResponseDto>(unityWebRequest.downloadHandler.text).ads;
        }
        
        /// <summary>
        /// Only safe to call after request has succeeded.
        /// </summary>
        public AdResponseDto GetAdResponse()
        {
            return CalroraJsonUtility.FromJson<AdResponseDto>(unityWebRequest.downloadHandler.text);
        }
    }
}

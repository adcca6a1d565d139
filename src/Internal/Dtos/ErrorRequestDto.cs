/*
 * Builds an error report around a CalroraException. The error and app sections are always filled,
 * while the session, ad and ad request sections are added only when their ids are available.
 */
using System;
using Calrora.Internal.Utility;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class ErrorRequestDto
    {
        public ErrorObjectDto error;
        public ErrorAppObjectDto app;

        [CanBeNull]
        public ErrorSessionObjectDto session;

        [CanBeNull]
        public ErrorAdObjectDto ad;

        [CanBeNull]
        public ErrorAdRequest ad_request;

        public ErrorRequestDto(CalroraException calroraException, string adId, string adRequestId)
        {
            error = new ErrorObjectDto(calroraException);
            app = new ErrorAppObjectDto(new ApplicationUtility());

            // The session is read from the static SessionController, so a report made before any
            // session exists carries no session object.
            if (SessionController.SessionCreated)
            {
                session = new ErrorSessionObjectDto(SessionController.SessionId);
            }

            // A null id leaves its section out, but an empty string still produces an object whose
            // id is empty.
            if (adId != null)
            {
                ad = new ErrorAdObjectDto(adId);
            }
            
            if (adRequestId != null)
            {
                ad_request = new ErrorAdRequest(adRequestId);
            }
        }
    }
}

/*
 * A CalroraException with the fixed code 203; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that property stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class TrackingEventUnexpectedResponseException : CalroraException
    {
        public override int ExceptionCode => 203;

        public TrackingEventUnexpectedResponseException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

/*
 * A CalroraException with the fixed code 201; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class TrackingEventInvalidBodyException : CalroraException
    {
        public override int ExceptionCode => 201;

        public TrackingEventInvalidBodyException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

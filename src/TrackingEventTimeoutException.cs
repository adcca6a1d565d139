/*
 * A CalroraException that always reports code 202; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class TrackingEventTimeoutException : CalroraException
    {
        public override int ExceptionCode => 202;

        public TrackingEventTimeoutException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

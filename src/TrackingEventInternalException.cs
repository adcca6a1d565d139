/*
 * A CalroraException that always reports code 204; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class TrackingEventInternalException : CalroraException
    {
        public override int ExceptionCode => 204;

        public TrackingEventInternalException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

/*
 * A CalroraException whose code is always 205; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class TrackingEventNotFoundException : CalroraException
    {
        public override int ExceptionCode => 205;

        public TrackingEventNotFoundException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

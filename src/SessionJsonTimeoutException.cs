/*
 * A CalroraException with the fixed code 404; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class SessionJsonTimeoutException : CalroraException
    {
        public override int ExceptionCode => 404;

        public SessionJsonTimeoutException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

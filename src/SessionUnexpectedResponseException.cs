/*
 * A CalroraException whose code is always 405; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class SessionUnexpectedResponseException : CalroraException
    {
        public override int ExceptionCode => 405;

        public SessionUnexpectedResponseException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

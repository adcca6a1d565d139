/*
 * A CalroraException whose code is always 402; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class SessionInvalidBodyException : CalroraException
    {
        public override int ExceptionCode => 402;

        public SessionInvalidBodyException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

/*
 * A CalroraException with the fixed code 401; a non-null constructor message becomes
 * ExceptionMessage, otherwise that property stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class SessionInternalException : CalroraException
    {
        public override int ExceptionCode => 401;

        public SessionInternalException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

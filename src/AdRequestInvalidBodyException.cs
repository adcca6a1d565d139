/*
 * A CalroraException with the fixed code 101; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AdRequestInvalidBodyException : CalroraException
    {
        public override int ExceptionCode => 101;

        public AdRequestInvalidBodyException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

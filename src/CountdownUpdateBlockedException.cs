/*
 * A CalroraException with the fixed code 500; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class CountdownUpdateBlockedException : CalroraException
    {
        public override int ExceptionCode => 500;

        public CountdownUpdateBlockedException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

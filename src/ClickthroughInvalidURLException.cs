/*
 * A CalroraException that always reports code 806; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class ClickthroughInvalidURLException : CalroraException
    {
        public override int ExceptionCode => 806;

        public ClickthroughInvalidURLException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

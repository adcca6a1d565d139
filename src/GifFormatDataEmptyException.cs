/*
 * A CalroraException with the fixed code 900; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class GifFormatDataEmptyException : CalroraException
    {
        public override int ExceptionCode => 900;

        public GifFormatDataEmptyException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

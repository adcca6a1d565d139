/*
 * A CalroraException with the fixed code 109; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class BannerFailedDecodeException : CalroraException
    {
        public override int ExceptionCode => 109;

        public BannerFailedDecodeException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

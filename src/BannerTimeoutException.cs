/*
 * A CalroraException that always reports code 116; a non-null constructor message becomes
 * ExceptionMessage, otherwise it stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class BannerTimeoutException : CalroraException
    {
        public override int ExceptionCode => 116;

        public BannerTimeoutException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

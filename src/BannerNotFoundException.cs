/*
 * A CalroraException with the fixed code 114; a non-null constructor message becomes
 * ExceptionMessage, otherwise that property stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class BannerNotFoundException : CalroraException
    {
        public override int ExceptionCode => 114;

        public BannerNotFoundException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

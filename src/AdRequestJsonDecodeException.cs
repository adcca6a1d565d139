/*
 * A CalroraException whose code is always 102; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AdRequestJsonDecodeException : CalroraException
    {
        public override int ExceptionCode => 102;

        public AdRequestJsonDecodeException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

/*
 * A CalroraException whose code is always 901; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class GifFormatDataInvalidException : CalroraException
    {
        public override int ExceptionCode => 901;

        public GifFormatDataInvalidException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

/*
 * A CalroraException whose code is always 113; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AudioClipNotFoundException : CalroraException
    {
        public override int ExceptionCode => 113;

        public AudioClipNotFoundException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

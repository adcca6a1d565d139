/*
 * A CalroraException that always reports code 112; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AdRequestNotFoundException : CalroraException
    {
        public override int ExceptionCode => 112;

        public AdRequestNotFoundException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}

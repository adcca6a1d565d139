/*
 * Copies an exception's code and message and formats its timestamp as yyyy-MM-ddTHH:mm:ssZ. The T
 * and Z in that format are written as literal characters, and no time zone conversion takes place.
 */
using System;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    [UsedImplicitly]
    public class CalroraErrorDto
    {
        public int code;
        public string message;
        public string timestamp;

        public CalroraErrorDto(CalroraException calroraException)
        {
            code = calroraException.ExceptionCode;
            message = calroraException.ExceptionMessage;
            timestamp = calroraException.Timestamp.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }
    }
}

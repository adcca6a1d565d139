/*
 * Identifies the session an error report belongs to, by its session id.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class ErrorSessionObjectDto
    {
        public string id;

        public ErrorSessionObjectDto(string sessionId)
        {
            id = sessionId;
        }
    }
}

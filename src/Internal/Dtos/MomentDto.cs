/*
 * Pairs an amid string with a custom event name.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class MomentDto
    {
        public string amid;
        public string custom_event;
    }
}

/*
 * A custom user identified by a type and an id, both set by the constructor.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class UserDto
    {
        public string type;
        public string id;

        public UserDto(string type, string id)
        {
            this.type = type;
            this.id = id;
        }
    }
}

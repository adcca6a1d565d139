/*
 * Pairs an optional custom user with flattened custom attribute strings. AdRequestDto builds it
 * only when at least one of the two is present.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class DeveloperDto
    {
        public UserDto custom_user;
        public string[] attributes;

        public DeveloperDto(UserDto user, string[] customAttributes)
        {
            custom_user = user;
            attributes = customAttributes;
        }
    }
}

/*
 * Sets the game's custom user by type and id, and reads it back as a UserDto.
 */
using Calrora.Internal.Dtos;

namespace Calrora.Internal.Interfaces
{
    public interface IDeveloperUtility
    {
        UserDto GetCustomUser();
        void SetCustomUser(string type, string id);
    }
}

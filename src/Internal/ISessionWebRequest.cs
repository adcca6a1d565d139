/*
 * Declares a session web request whose response is read as a SessionDto.
 */
using Calrora.Internal.Dtos;

namespace Calrora.Internal
{
    public interface ISessionWebRequest : IWebRequest
    {
        SessionDto GetSessionDto();
    }
}

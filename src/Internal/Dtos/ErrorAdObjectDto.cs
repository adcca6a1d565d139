/*
 * Identifies the ad that an error report refers to, by its id.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class ErrorAdObjectDto
    {
        public string id;

        public ErrorAdObjectDto(string adId)
        {
            id = adId;
        }
    }
}

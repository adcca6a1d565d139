/*
 * Samples the device's system volume, silent-mode state and headphone connection from the OS
 * plugin once, at construction, so the values reflect that moment only.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class AudioPropertiesDto
    {
        public bool silent;
        public float volume;
        public bool headphones_connected;

        public AudioPropertiesDto(IOsPlugin osPlugin)
        {
            volume = osPlugin.GetSystemAudioVolume();
            silent = osPlugin.SilentModeIsActivated();
            headphones_connected = osPlugin.HeadphonesAreConnected();
        }
    }
}

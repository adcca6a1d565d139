/*
 * Reads the device's primary and secondary languages from the OS plugin at construction and stores
 * them unchanged.
 */
using System;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    [UsedImplicitly]
    public class LanguagesDto
    {
        public string primary;
        public string[] secondary;

        public LanguagesDto(IOsPlugin osPlugin)
        {
            primary = osPlugin.GetPrimaryLanguage();
            secondary = osPlugin.GetSecondaryLanguages();
        }

    }
}

/*
 * Writes the session configuration to player prefs and reads it back value by value, with nullable
 * results where nothing may be stored; the plain string and int methods read and write single
 * keys.
 */
using System.Collections.Generic;
using Calrora.Internal.Dtos;

namespace Calrora.Internal.Utility
{
    public interface IPlayerPrefsUtility
    {
        int? GetRequestTimeout();
        SessionAdUnitDto[] GetAdUnits();
        string GetErrorUrl();
        string GetNonTrackingServerUrl();
        string GetTrackingServerUrl();
        string GetReportAdUrl();
        UiLabels GetUiLabels();
        bool? GetDisableAudioMixer();
        int? GetOmImpressionDelay();
        Dictionary<string, string> GetHeaders();
        void WriteSessionConfiguration(ISessionConfiguration sessionConfiguration);
        string ReadStringValue(string key);
        int? ReadIntValue(string key);
        void WriteStringValue(string key, string value);
    }
}

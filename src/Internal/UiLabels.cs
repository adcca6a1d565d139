using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;

namespace Calrora.Internal
{
    /// <summary>
    /// Class describing UI display customisations. 
    /// </summary>
    public class UiLabels
    {
        private const string RaiseVolumeNoticeDefaultText = "Raise volume to earn your reward";
        private const string UnmuteDefaultText = "Unmute phone to earn your reward";
        private const string IncreaseVolumeDefaultText = "Turn Up Volume";
        private const string StopAdDefaultText = "Stop Ad";
        private const string ReportAdDefaultText = "Report Ad";
        
        /// <summary>
        /// Text displayed when playback volume is lower than normally.
        /// </summary>
        public string RaiseVolumeNoticeText { get; private set; }

        /// <summary>
        /// Text displayed when device is muted.
        /// </summary>
        public string UnmuteNoticeText { get; private set; }

        /// <summary>
        /// Text displayed in a button to raise the device volume (when playback volume is low).
        /// </summary>
        public string RaiseVolumeButtonText { get; private set; }

        /// <summary>
        /// Text displayed in a button to cancel the ad when the device is muted.
        /// </summary>
        public string CloseAdButtonText { get; private set; }
        
        /// <summary>
        /// Text displayed in a button to report an ad.
        /// </summary>
        public string ReportAdButtonText { get; private set; }

        /// <summary>
        /// Uses the session defaults for every label.
        /// </summary>
        public UiLabels()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// A null DTO gives all defaults. Otherwise each label falls back to its own default only
        /// when its field is null. An empty string is kept as it is, because ?? replaces only null.
        /// </summary>
        public UiLabels(LabelsDto labelsDto)
        {
            if (labelsDto == null)
            {
                SetDefaultValues();
            }
            else
            {
                RaiseVolumeNoticeText = labelsDto.raise_volume_notice ?? SessionConfigurationDefaultValues.RaiseVolumeNoticeDefaultText;
                UnmuteNoticeText = labelsDto.unmute_notice ?? SessionConfigurationDefaultValues.UnmuteDefaultText;
                RaiseVolumeButtonText = labelsDto.raise_volume_button ?? SessionConfigurationDefaultValues.IncreaseVolumeDefaultText;
                CloseAdButtonText = labelsDto.close_ad_button ?? SessionConfigurationDefaultValues.StopAdDefaultText;
                ReportAdButtonText = labelsDto.report_ad_button ?? SessionConfigurationDefaultValues.ReportAdButtonDefaultText;
            }
        }

        /// <summary>
        /// Shared by both constructors, so defaults come from one place:
        /// SessionConfigurationDefaultValues.
        /// </summary>
        private void SetDefaultValues()
        {
            RaiseVolumeNoticeText = SessionConfigurationDefaultValues.RaiseVolumeNoticeDefaultText;
            UnmuteNoticeText = SessionConfigurationDefaultValues.UnmuteDefaultText;
            RaiseVolumeButtonText = SessionConfigurationDefaultValues.IncreaseVolumeDefaultText;
            CloseAdButtonText = SessionConfigurationDefaultValues.StopAdDefaultText;
            ReportAdButtonText = SessionConfigurationDefaultValues.ReportAdButtonDefaultText;
        }
    }
}

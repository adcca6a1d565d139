/*
 * Unity UI component that asks the player to unmute the phone or raise the volume, and forwards
 * its two button presses to the base class's onTurnUpVolumePressed and onClosePressed callbacks.
 * Awake checks the five serialized references and registers the button listeners once per
 * instance. Show checks the same references again, fills the texts from the given labels or
 * built-in defaults, chooses which buttons are visible, and then activates the object. Hide only
 * deactivates it, and the listeners stay registered between showings.
 */
using Calrora.Internal.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Calrora.Internal.UI
{
    /// <summary>
    /// Puts this component under Calrora/UI in Unity's Add Component menu.
    /// </summary>
    [AddComponentMenu("Calrora/UI/Unmute Prompt")]
    public sealed class CalroraUnmutePrompt : UnmutePrompt
    {
        /// <summary>
        /// Fallback prompt texts, used when no labels object is passed or when its matching prompt
        /// text is null.
        /// </summary>
        private const string RaiseVolumeDefaultText = "Raise volume to earn your reward";
        private const string UnmuteDefaultText = "Unmute phone to earn your reward";

        [SerializeField]
        private Text promptText;
        [SerializeField]
        private Text increaseVolumeButtonText;
        [SerializeField]
        private Text stopAdButtonText;
        [SerializeField]
        private Button increaseVolumeButton;
        [SerializeField]
        private Button closeButton;

        /// <summary>
        /// Listeners are added here rather than in Show, so repeated showings do not add duplicate
        /// handlers to the buttons.
        /// </summary>
        private void Awake()
        {
            AMDebug.Assert(promptText, "CalroraUnmutePrompt.promptText reference is null.");
            AMDebug.Assert(increaseVolumeButtonText, "CalroraUnmutePrompt.increaseVolumeButtonText reference is null.");
            AMDebug.Assert(stopAdButtonText, "CalroraUnmutePrompt.stopAdButtonText reference is null.");
            AMDebug.Assert(increaseVolumeButton, "CalroraUnmutePrompt.increaseVolumeButton reference is null.");
            AMDebug.Assert(closeButton, "CalroraUnmutePrompt.closeButton reference is null.");
            increaseVolumeButton.onClick.AddListener(OnIncreaseVolumeButtonPressed);
            closeButton.onClick.AddListener(OnCloseButtonPressed);
        }

        public override void Show(AudioTypeSelected adFormat, UnmutePromptShowReason showReason, bool showCloseButton, UiLabels uiLabels = null)
        {
            // Each missing reference ends Show with an error before any text or visibility
            // changes, so the prompt is never left half filled.
            if (promptText == null)
            {
                AMDebug.LogError("CalroraUnmutePrompt.promptText reference is null.");
                return;
            }

            if(increaseVolumeButtonText == null)
            {
                AMDebug.LogError("CalroraUnmutePrompt.increaseVolumeButtonText reference is null.");
                return;
            }

            if(stopAdButtonText == null)
            {
                AMDebug.LogError("CalroraUnmutePrompt.stopAdButtonText reference is null.");
                return;
            }

            if(increaseVolumeButton == null)
            {
                AMDebug.LogError("CalroraUnmutePrompt.increaseVolumeButton reference is null.");
                return;
            }

            if(closeButton == null)
            {
                AMDebug.LogError("CalroraUnmutePrompt.closeButton reference is null.");
                return;
            }

            // A muted phone gets the unmute text, and any other reason gets the raise-volume text.
            // A null text inside uiLabels still falls back to the default. Example: showReason
            // PhoneMuted with uiLabels null shows "Unmute phone to earn your reward".
            promptText.text = showReason == UnmutePromptShowReason.PhoneMuted ? (uiLabels?.UnmuteNoticeText ?? UnmuteDefaultText) : (uiLabels?.RaiseVolumeNoticeText ?? RaiseVolumeDefaultText);

            // Button captions change only when labels are given; otherwise they keep their last
            // text, including captions set by an earlier Show. Unlike the prompt text, a null
            // caption here is assigned as it is, with no default.
            if (uiLabels != null)
            {
                increaseVolumeButtonText.text = uiLabels.RaiseVolumeButtonText;
                stopAdButtonText.text = uiLabels.CloseAdButtonText;
            }

            // The volume button is shown only for a lowered volume and is hidden when the phone is
            // muted.
            increaseVolumeButton.gameObject.SetActive(showReason == UnmutePromptShowReason.PhoneVolumeLowered);
            // The caller decides through showCloseButton whether the player may close the prompt.
            closeButton.gameObject.SetActive(showCloseButton);
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Both handlers only forward to the base-class callbacks, so a press does nothing when no
        /// callback is assigned.
        /// </summary>
        private void OnIncreaseVolumeButtonPressed()
        {
            onTurnUpVolumePressed?.Invoke();
        }
        
        private void OnCloseButtonPressed()
        {
            onClosePressed?.Invoke();
        }
    }
}

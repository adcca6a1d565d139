/*
 * Abstract Unity component for the unmute prompt, shown for an audio type and reason with an
 * optional close button; CalroraPlugin treats it as optional.
 */
using Calrora.Internal;
using UnityEngine;

namespace Calrora
{
    public abstract class UnmutePrompt : MonoBehaviour
    {
        #region Getters

        public System.Action onTurnUpVolumePressed;
        public System.Action onClosePressed;

        #endregion

        #region Abstract Methods

        public abstract void Show(AudioTypeSelected adFormat, UnmutePromptShowReason showReason, bool showCloseButton, UiLabels uiLabels = null);
        public abstract void Hide();

        #endregion
    }
}

/*
 * Shows or hides a countdown made of a fill image and a text label and writes the remaining time
 * into both; Show activates it only when both references are set.
 */
using UnityEngine;
using UnityEngine.UI;
using Calrora.Internal.Utility;

namespace Calrora.Internal.UI
{
    [AddComponentMenu("Calrora/UI/Countdown")]
    public sealed class CalroraCountdown : Countdown
    {
        [SerializeField] private Image fillImage;
        [SerializeField] private Text countdownText;

        public sealed override void Show()
        {
            if (fillImage == null)
            {
                AMDebug.LogError("CalroraCountdown.fillImage reference is null.");
            }
            else if (countdownText == null)
            {
                AMDebug.LogError("CalroraCountdown.countdownText reference is null.");
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        public sealed override void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns without change if either reference is missing. The time is rounded to whole
        /// seconds, so 4.6 becomes "5". percentageRemaining goes straight to fillAmount, so a
        /// fraction from 0 to 1 is expected.
        /// </summary>
        public sealed override void UpdateCountdown(float timeRemaining, float percentageRemaining)
        {
            if (fillImage == null)
            {
                return;
            }

            if (countdownText == null)
            {
                return;
            }

            countdownText.text = Mathf.RoundToInt(timeRemaining).ToString("0");

            fillImage.fillAmount = percentageRemaining;
        }
    }
}

/*
 * Abstract Unity component for an ad countdown; subclasses receive remaining time and percentage
 * through UpdateCountdown.
 */
using UnityEngine;

namespace Calrora
{
    public abstract class Countdown : MonoBehaviour
    {
        #region Abstract Methods
        
        public abstract void Show();
        public abstract void Hide();
        public abstract void UpdateCountdown(float timeRemaining, float percentageRemaining);
        
        #endregion
    }
}

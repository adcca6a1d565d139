/*
 * Base for a Unity component that displays a companion image banner. Subclasses implement showing
 * and hiding the texture and the skip, mute, unmute and countdown controls. CalroraPlugin hides
 * both of its banners in Awake and hands them to its controller. The button Action properties are
 * plain settable delegates and stay null until something assigns them.
 */
using UnityEngine;

namespace Calrora
{
    public abstract class Banner : MonoBehaviour
    {
        #region Inspector Variables
        
        [SerializeField] protected Countdown countdown;

        #endregion
        
        #region Getters

        public System.Action OnBannerPressed { get; set; }
        public System.Action OnSkipPressed { get; set; }
        public System.Action OnMutePressed { get; set; }
        public System.Action OnUnmutePressed { get; set; }
        public System.Action OnReportAdPressed { get; set; }
        public Countdown Countdown => countdown;

        #endregion
        
        #region Abstract Methods

        /// <summary>
        /// reportAdButtonString may be left out, in which case it is null.
        /// </summary>
        public abstract void Show(Texture2D bannerTexture, string reportAdButtonString = null);
        public abstract void Hide();
        public abstract void ShowSkipButton();
        public abstract void ShowMuteButton();
        public abstract void ShowUnmuteButton();
        public abstract void ShowCountdownTimer();
        
        #endregion
    }
}

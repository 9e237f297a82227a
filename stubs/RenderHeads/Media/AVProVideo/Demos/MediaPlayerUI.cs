// Stands in for AVPro Video's demo MediaPlayerUI: the controls of a player screen and its time text.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo.Demos
{
    public class MediaPlayerUI : MonoBehaviour
    {
        public MediaPlayer _mediaPlayer;
        public Button _buttonPlayPause;
        public Button _buttonTimeBack;
        public Button _buttonTimeForward;
        public Button _buttonExit;
        public Slider _sliderTime;
        public Slider _sliderVolume;
        public EventTrigger _videoTouch;
        public float _audioVolume = 1f;

        /// <summary>Whether the time text shows the player's local time.</summary>
        public bool DispLocalTime { get; private set; }

        public void SetDispTimeTextUI(bool local)
        {
            DispLocalTime = local;
        }
    }
}

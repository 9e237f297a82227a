/*
 * Area that holds a web video player reference, set in the inspector or replaced by
 * SetWebVideoPlayer.
 */
namespace IwSdk.Component.Area
{
    using IwSdk.Component.Gimmick.Gadget;

    using UnityEngine;

    public class IW_WebVideoPlayerArea : IW_AreaBase
    {
        /// <summary>
        /// ウェブ動画プレイヤー
        /// </summary>
        [SerializeField]
        private IW_WebVideoPlayer webVideoPlayer_ = null;
        public IW_WebVideoPlayer WebVideoPlayer { get { return webVideoPlayer_; } }

        public void SetWebVideoPlayer(IW_WebVideoPlayer video)
        {
            webVideoPlayer_ = video;
        }
    }
}

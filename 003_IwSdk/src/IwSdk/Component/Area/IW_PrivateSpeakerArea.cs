namespace IwSdk.Component.Area
{
    using UnityEngine;

    /// <summary>
    /// プライベートスピーカーエリアコンポーネント
    /// </summary>
    public class IW_PrivateSpeakerArea : IW_AreaBase
    {
        /// <summary>
        /// ユーザ側カメラ有効
        /// </summary>
        [SerializeField]
        private bool webCameraEnable_ = false;

        /// <summary>
        /// ユーザ側カメラ有効
        /// </summary>
        public bool WebCameraEnable { get { return webCameraEnable_; } }
    }
}

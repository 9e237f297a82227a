namespace IwSdk.Component.Area
{
    using UnityEngine;

    /// <summary>
    /// 固定カメラエリアコンポーネント
    /// </summary>
    public class IW_FixedCameraArea : IW_AreaBase
    {
        /// <summary>
        /// カメラパース
        /// </summary>
        [SerializeField]
        private int cameraBankId_;

        /// <summary>
        /// カメラパース
        /// </summary>
        public int CameraBankId { get { return cameraBankId_; } }
    }
}

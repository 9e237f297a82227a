namespace IwSdk.Component.Area
{
    using IwSdk.Common;
    using IwSdk.Common.Constant;
    using UnityEngine;

    /// <summary>
    /// 話せないエリア
    /// </summary>
    public class IW_NotSpeakerArea : IW_AreaBase
    {
        /// <summary>
        /// 制御対象権限
        /// </summary>
        [SerializeField]
        private IW_AuthorityType authorityType_ = default;

        /// <summary>
        /// 制御対象権限の値
        /// </summary>
        public IW_AuthorityType AuthorityType { get {return authorityType_; } }
    }
}

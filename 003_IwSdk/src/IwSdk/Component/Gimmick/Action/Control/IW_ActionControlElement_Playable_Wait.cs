/*
 * Control element of type Playable_Wait that names another PlayableDirector to watch. The director
 * is set in the inspector or through SetWatching, and read back through Watching.
 */
namespace IwSdk.Component.Gimmick.Action.Control
{
    using UnityEngine;
    using UnityEngine.Playables;

    using IwSdk.Common.Constant;

    /// <summary>
    /// アクション制御エレメント [他タイムラインの終了待ち]
    /// </summary>
    public class IW_ActionControlElement_Playable_Wait : IW_ActionControlElement
    {
        /// <summary>
        /// 監視する他ディレクター
        /// </summary>
        [SerializeField]
        private PlayableDirector watching_ = default;

        /// <summary>
        /// 監視するディレクター
        /// </summary>
        public PlayableDirector Watching { get { return watching_; } }

        /// <summary>
        /// 監視ディレクター設定
        /// </summary>
        /// <param name="watch">監視するディレクター</param>
        public void SetWatching(PlayableDirector watch)
        {
            // Overwrites any earlier director; null is accepted and clears it.
            watching_ = watch;
        }

        /// <inheritdoc/>
        public override IW_ActionControlType GetControlType() { return IW_ActionControlType.Playable_Wait; }
    }
}

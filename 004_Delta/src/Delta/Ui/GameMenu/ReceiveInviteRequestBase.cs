/*
 * Provides the base for pop-ups that show a received invite or request, from opening to its
 * closing animation. Initialize fills the localized labels and puts the animator in Idle, and Open
 * keeps the given NodeData, marks it as playing and starts the In animation, or destroys the
 * pop-up for null data. Close starts a coroutine that plays Out, waits delayFrameCount frames and
 * then until layer 0 of the animator finishes, and then destroys the GameObject. Without an
 * animator, the pop-up shows with no In animation and is destroyed at once on close.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Delta.Core.Attributes;
using Delta.Core.Definition;
using Delta.Core.Language;
using Delta.Core.MasterDB;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 申請受信UI表示の基底クラス
    /// </summary>
    public class ReceiveInviteRequestBase : MenuBase
    {
        //アニメーションフレーム格納用
        [Header("アニメーション切替のフレーム")]
        [SerializeField]
        protected int delayFrameCount = 5;

        //アニメーター格納用
        [Header("申請受信UIのアニメーター格納用")]
        [SerializeField]
        protected Animator animator;

        //簡易プロフィール(小)UI格納用
        [Header("申請受信時に使用する簡易プロフィール(小)汎用UI格納用")]
        [SerializeField]
        protected NodeProfileSmall nodeProfileSmall;

        //ボタンUI格納用
        [Header("申請受信UIに使用するボタン要素格納用")]
        [SerializeField]
        protected UiColliderCallbacker button;

        //ヘッダーテキスト用
        [Header("ヘッダーテキスト格納用")]
        [SerializeField]
        protected Text headertext;

        //Zone用
        [Header("申請受信UIのBaseのRectTransform格納用")]
        public RectTransform baseRectTransform;

        // ノードデータ
        private protected NodeData myNodeData;

        //テキストラベル
        [SerializeField]
        [EnumNamedArray( typeof( LocalizeTextLabel.TEXT_UI_MAINMENU ) )]
        Text[] localizeTexts;

        /// <summary>
        /// ノードデータのゲッター
        /// </summary>
        public NodeData getNodeData
        {
            // Returns the NodeData given to the last Open call, which stays null until Open
            // receives data.
            get { return this.myNodeData; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="option"></param>
        public override void Initialize(string option = null)
        {
            // The text array is typed by TEXT_UI_MAINMENU, and the label names passed here come
            // from the same set.
            LocalizeTextManager.Instance.SetUITexts(this.transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_MAINMENU)));

            //Animatorが設定されていれば、アイドル状態にするために初期化を行う
            //Nullの場合はInナシで表示されるため、問題がないはず
            if (this.animator != null)
            {
                // Idle is played on initialize so the pop-up starts from a known state before Open
                // plays In.
                this.animator.Play("Idle");
            }
        }

        /// <summary>
        /// UIを開く
        /// </summary>
        public virtual void Open(NodeData _data)
        {
            //データがnullの場合はUIを削除
            if (_data == null)
            {
                // A null node means there is nothing to show, so the pop-up removes itself instead
                // of opening.
                Destroy(this.gameObject);
                // Returning here leaves myNodeData and the button unchanged.
                return;
            }

            //ノードデータの退避
            this.myNodeData = _data;

            //ノードのステートを切り替え
            _data.NodeState = State.Play;

            //ボタンに登録されているコールバックをクリア
            button.ClearAction();

            //メニューのInアニメーションを実行
            if (animator != null)
            {
                // The In animation plays only when an animator is assigned.
                animator.Play("In");
            }
        }

        /// <summary>
        /// UIを閉じるモーションを開始する
        /// </summary>
        public override void Close()
        {
            //コルー―チンを開始し、アニメーションが終了したら、自動でDestroyされます
            StartCoroutine(CloseInviteView(this.delayFrameCount));
        }

        /// <summary>
        /// UIを閉じるアニメーションの遅延処理
        /// </summary>
        public IEnumerator CloseInviteView(int delayFrameCount)
        {
            //Animatorが見つからなかった場合は何もしない
            if (animator == null)
            {
                // Without an animator there is nothing to wait for, so the pop-up is destroyed
                // right away.
                Destroy(this.gameObject);
                // Ends the coroutine so no animator access follows.
                yield break;
            }

            //Outアニメーションの実行
            animator.Play("Out");

            //指定のフレーム更新を待ってから次の処理へ
            for (int i = 0; i < delayFrameCount; i++)
            {
                // Gives the animator frames to switch to Out before its progress is read. With the
                // default of 5, the wait is at least five frames.
                yield return null;
            }

            //Animatorが終了するまで待機
            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
            {
                // Waits until layer 0's normalized time reaches 1, which means one full play of
                // the current state.
                yield return null;
            }

            //アニメーションが終わったらUIを削除する
            Destroy(this.gameObject);
        }
    }
}

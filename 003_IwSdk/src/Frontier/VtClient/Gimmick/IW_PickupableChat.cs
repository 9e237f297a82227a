/*
 * Wraps a chat message as a grabbable gimmick object. Each instance takes a sequence number from a
 * static counter shared by all instances when Unity calls Start. It carries a countdown timer:
 * callers set it with ResetTimer, lower it with Countdown each tick and poll it with IsExpire.
 * SetHand moves the grabbable Board under the left or right hand anchor. The two Get...Action
 * methods follow the chain from the IW_Pickup component to its first trigger of type None, then to
 * the first SetText or ChatPickupInfo action, fill that action in and return it, or return null
 * when any link is missing.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace Frontier.VtClient.Gimmick
{
    /// <summary>
    /// TextMeshProを使ったユーザーのチャットを、ギミックとして動かすデリゲートはこちら
    /// </summary>
    public class IW_PickupableChat : IwSdk.Component.IW_DynamicCreateObjectBase
    {
        /// <summary>
        /// 生成時に呼ばれるデリゲート
        /// </summary>
        public delegate void OnRegistDelegate(IW_PickupableChat rThis);

        /// <summary> チャットデータ保持件数 </summary>
        public const int MAX_NUM            = 10;
        /// <summary> チャットの消滅時間 </summary>
        public const float DISAPPEAR_TIME   = 30.0f;

        /// <summary> シーケンスID </summary>
        private int sequenceId_     = 0;
        /// <summary> シーケンス用カウンタ </summary>
        private static int s_sequenceId_      = 0;

        /// <summary>　残りタイムカウンタ　</summary>
        private float timer_ = 0.0f;

        /// <summary>　メニューオブジェクト　</summary>
        private GameObject menuObject_ = null;

        public int SequenceId { get { return sequenceId_; } }
        public GameObject Menu { get { return menuObject_; } set { menuObject_ = value; } }

        /// <summary>
        /// 生成
        /// </summary>
        private void Start()
        {
            // Pre-increments the shared static counter, so the first chat to start gets 1 and the
            // next gets 2, while SequenceId stays 0 until Start has run.
            sequenceId_ = ++s_sequenceId_;
        }

        /// <summary>
        /// タイマーカウントダウン
        /// </summary>
        public void Countdown(float delta)
        {
            // There is no lower clamp: timer_ keeps going negative on later calls, and IsExpire
            // still treats that as expired.
            timer_ -= delta;
        }

        /// <summary>
        /// 消滅判定
        /// </summary>
        public bool IsExpire()
        {
            // timer_ starts at 0, so a new object counts as expired until ResetTimer gives it a
            // positive time; a value of exactly 0 also counts.
            return (timer_ <= 0.0f);
        }

        /// <summary>
        /// 削除時のカウントをリセットする
        /// </summary>
        public void ResetTimer(float tm)
        {
            // Sets the remaining time outright; for example, ResetTimer(DISAPPEAR_TIME) means
            // Countdown deltas must add up to 30 before IsExpire turns true.
            timer_ = tm;
        }

        /// <summary>
        /// 左右の手にアタッチ
        /// </summary>
        public void SetHand(bool isR)
        {
            // An earlier call may already have moved the Board under a hand anchor, so the root,
            // the left anchor and the right anchor are searched in that order.
            var p = base.transform.Find("Board"); // 掴めるオブジェクト
            if (p == null)
                p = base.transform.Find("LeftyBase/Lefty/Board");
            if (p == null)
                p = base.transform.Find("RightyBase/Righty/Board");

            if (p == null)
                return; // error

            // 指定の手
            var diver = isR ? base.transform.Find("RightyBase/Righty") : base.transform.Find("LeftyBase/Lefty");
            // If the chosen hand anchor is missing, the Board stays under whatever parent it was
            // found on.
            if (null != diver)
            {
                p.parent = diver;
                // After reparenting, zeroing the local position snaps the Board onto the anchor's
                // origin.
                p.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// アクションクラスを取得する
        /// </summary>
        public IwSdk.Component.Gimmick.IW_GimmickActionCluster GetTextAction(string txt)
        {
            IW_Pickup setComponent = this.gameObject.GetComponent<IW_Pickup>();
            if (setComponent == null)
            {
                return null;
            }

            // Only the first trigger of type None is used, and any later ones are ignored.
            List<IW_GimmickTriggerCluster> nomalTrigger = setComponent.FindTrigger(IW_GimmickTriggerType.None);    // チェック項目
            if (nomalTrigger != null && nomalTrigger.Count > 0)
            {
                var replyAct = nomalTrigger[0].GetComponent<IW_GimmickTriggerCluster>().FindAction(IW_GimmickActionType.SetText);
                if (replyAct != null && replyAct.Count > 0) // 実質的に配列は1
                {
                    (replyAct[0] as IW_GimmickAction_SetText).text_ = txt;
                    // The text is written into the action before it is returned, so the caller
                    // gets an action already set to txt.
                    return replyAct[0];
                }
            }
            return null;
        }

        /// <summary>
        /// アクションクラスを取得する - チャットピックス(TEXT)
        /// </summary>
        public IwSdk.Component.Gimmick.IW_GimmickActionCluster GetChatPickInfoAction(int assign, float rate)
        {
            IW_Pickup setComponent = this.gameObject.GetComponent<IW_Pickup>();
            if (setComponent == null)
            {
                return null;
            }

            List<IW_GimmickTriggerCluster> nomalTrigger = setComponent.FindTrigger(IW_GimmickTriggerType.None);
            if (nomalTrigger != null && nomalTrigger.Count > 0)
            {
                // Same lookup chain as GetTextAction, but it targets the ChatPickupInfo action,
                // which then receives the assign value and the scale rate.
                var replyAct = nomalTrigger[0].GetComponent<IW_GimmickTriggerCluster>().FindAction(IW_GimmickActionType.ChatPickupInfo);
                if (replyAct != null && replyAct.Count > 0)
                {
                    IW_GimmickAction_ChatPickupInfo info = (replyAct[0] as IW_GimmickAction_ChatPickupInfo);
                    info.chatAssign_ = assign;
                    info.scaleRate_ = rate;
                    return replyAct[0];
                }
            }
            return null;
        }

    }
}

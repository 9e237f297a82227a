/*
 * Base component for one gimmick action: it keeps the list of receiver GameObjects the action
 * applies to and provides overridable hooks for validation, the action's type and its sync data
 * size. Subclasses override GetActionType, and the instance GetSynchroDataSize turns that type
 * into a bit count through the static table at the end, where any unlisted type, including the
 * base None, yields 0. The receiver list is edited through Add, Insert and
 * SetActionRecieverObject, and RemoveActionRecieveObjectToNull purges null or destroyed entries;
 * GetReceiver hands out the list itself. GetBelongTrigger looks for the owning
 * IW_GimmickTriggerCluster on the direct parent only.
 */
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// ギミック共通規格のスケルトンクラス
    /// </summary>
    public class IW_GimmickActionCluster : MonoBehaviour
    {
        /// <summary>
        /// 生成可能な最大量
        /// </summary>
        static public int CreateGimmixMaxNum = 64;

        /// <summary>
        /// アクション情報
        /// </summary>
        [SerializeField]
        protected List<GameObject> receiver_ = new List<GameObject>();

        /// <summary>
        /// 開発中の個別メモ
        /// </summary>
        [SerializeField]
        private string editMemo_ = "";

        /// <summary>
        /// 開発中の個別メモ
        /// </summary>
        public string EditMemo
        {
            // The memo is read-only from outside; since editMemo_ is private and serialized, it
            // can only be set through serialization, such as in the Inspector.
            get { return editMemo_; }
        }

        /// <summary>
        /// Holderが別途必要かどうか
        /// </summary>
        public bool NeedHolder { get; set; }

        /// <summary>
        /// リセットされた時に通る
        /// </summary>
        protected void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset from the
            // Inspector; it forwards to OnReset so subclasses can set their own defaults.
            OnReset();
        }

        /// <summary>
        /// リセットされた時に通る
        /// </summary>
        protected virtual void OnReset() { }


        /// <summary>
        /// エラーチェック
        /// </summary>
        public virtual void ErrorCheck(List<string> errorList) { }

        /// <summary>
        /// 警告チェック
        /// </summary>
        public virtual void WarningCheck(List<string> warningList) { }

        /// <summary>
        /// 追加の受信対象を扱うアクションかの確認
        /// </summary>
        public virtual bool IsExtraReceiverAction()
        {
            // The base answer is false; subclasses may override it to return true.
            return false;
        }


        /// <summary>
        /// 対象のオブジェクトを返す
        /// </summary>
        /// <returns></returns>
        public List<GameObject> GetReceiver()
        {
            // This returns the stored list instance, not a copy, so changes the caller makes, such
            // as writing or removing entries, change this action's receivers directly.
            return receiver_;
        }


        /// <summary>
        /// 受信オブジェクトを追加する
        /// </summary>
        /// <param name="obj"></param>
        public void AddReceiver(GameObject obj)
        {
            // Unlike SetActionRecieverObject, this has no duplicate or null check, so the same
            // object can end up in the list more than once.
            receiver_.Add(obj);
        }


        /// <summary>
        /// 受信オブジェクトを挿入する
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="index"></param>
        public void InsertReceiver(GameObject obj, int index)
        {
            // List.Insert accepts an index from 0 to Count inclusive, where Count means append;
            // any other index throws ArgumentOutOfRangeException.
            receiver_.Insert(index, obj);
        }


        /// <summary>
        /// 指定された対象がコレクションの何番目に保存されているか求める
        /// </summary>
        /// <param name="tgt"></param>
        /// <returns></returns>
        public int FindReceiverAssign( GameObject tgt )
        {
            // A linear search returns the first matching index, or -1 if there is none. The
            // comparison uses Unity's GameObject equality, so passing null finds the first null or
            // destroyed entry.
            for (int i = 0; i < receiver_.Count; i++)
            {
                if (receiver_[i] == tgt) { return i; }
            }
            return -1;
        }


        /// <summary>
        /// ほんとの対象を得ようとした時に時に呼ばれる
        /// </summary>
        public virtual bool CorrectReceiver(IW_GimmickBase gimmic,IW_GimmickTriggerCluster trigger){ return false; }


        /// <summary>
        /// このギミックの機能を取得する
        /// </summary>
        /// <returns></returns>
        public virtual IW_GimmickActionType GetActionType()
        {
            // None is the base value, and the static size table maps it to 0 bits.
            return IW_GimmickActionType.None;
        }


        /// <summary>
        /// このギミックの同期データサイズ(bit単位)
        /// </summary>
        /// <param name="receiver"></param>
        /// <returns></returns>
        public virtual int GetSynchroDataSize(GameObject receiver = null)
        {
            // The base ignores the receiver argument; the enum argument selects the static
            // overload, so the size depends only on the subclass's GetActionType. Overrides can
            // size per receiver.
            return GetSynchroDataSize(GetActionType());
        }

        /// <summary>
        /// このギミックオブジェクトを管理する対象を取得する
        /// </summary>
        /// <returns></returns>
        public IW_GimmickTriggerCluster GetBelongTrigger()
        {
            // Only the immediate parent is checked, not higher ancestors; an object at the
            // hierarchy root returns null, and so does a parent without the component.
            Transform parent = this.gameObject.transform.parent;
            if (parent == null) { return null; }
            return parent.gameObject.GetComponent<IW_GimmickTriggerCluster>();
        }


        /// <summary>
        /// アクションに指定オブジェクトを設定する(エディット時使用)
        /// </summary>
        /// <param name="obj"></param>
        public void SetActionRecieverObject(GameObject obj, GameObject prev = null)
        {
            // 前のオブジェクトを外す
            if (prev != null)
            {
                // Find returns null when nothing matches, so prev is removed only when present,
                // and Remove drops only its first occurrence.
                if (receiver_.Find((GameObject e_) => prev == e_) != null)
                {
                    receiver_.Remove(prev);
                }
            }
            // 自身のオブジェクトを入れる
            if (obj != null)
            {
                // obj is appended only if absent, so this call never adds a duplicate. When obj
                // and prev are the same object, it is removed and re-added, which moves it to the
                // end: [A, B, C] with obj = prev = A becomes [B, C, A].
                if (receiver_.Find((GameObject e_) => obj == e_) == null)
                {
                    receiver_.Add(obj);
                }
            }
            // 空のアクションを防げるようにする
            RemoveActionRecieveObjectToNull();
        }

        /// <summary>
        /// アクションのリシーブオブジェクトのnull化を無くす
        /// </summary>
        public void RemoveActionRecieveObjectToNull()
        {
            for (int i = 0; i < receiver_.Count; i++)
            {
                // Unity's equality treats destroyed objects as null, so destroyed receivers are
                // removed as well.
                if (receiver_[i] == null)
                {
                    receiver_.RemoveAt(i);
                    // Stepping i back after RemoveAt keeps the element that slid into slot i from
                    // being skipped: [A, null, null, B] removes index 1, revisits index 1, removes
                    // again and ends as [A, B].
                    i--;
                    continue;
                }
            }
        }


        /// <summary>
        /// タイプの最大値を調べたい
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int GetSynchroDataSize(IW_GimmickActionType type)
        {
            // This maps each action type to a bit count for synchronised data; the instance
            // overload and its overrides rely on it.
            int result = 0;
            switch (type)
            {
                case IW_GimmickActionType.SetColor:
                    result = 13;
                    break;
                case IW_GimmickActionType.SetPos:
                    result = 14;
                    break;
                case IW_GimmickActionType.SetRotate:
                    result = 18;
                    break;
                case IW_GimmickActionType.SetSlide:
                    result = 9;
                    break;
                case IW_GimmickActionType.ChangeSound:
                    result = 34;
                    break;
                case IW_GimmickActionType.VideoPlayer:
                    result = 33;
                    break;
                case IW_GimmickActionType.SetAnimatorSpeed:
                    result = 5;
                    break;

                // Several types share a value, such as the 9 used by SetSlide,
                // SetAnimatorParameterInt/Float, SwitchCamera and TouchPlayer; each case ends in
                // its own break, so none falls through.
                case IW_GimmickActionType.SetAnimatorParameterInt:
                    result = 9;
                    break;
                case IW_GimmickActionType.SetAnimatorParameterFloat:
                    result = 9;
                    break;
                case IW_GimmickActionType.SetAnimatorParameterBool:
                    result = 6;
                    break;
                case IW_GimmickActionType.SetAnimatorParameterTrigger:
                    result = 6;
                    break;
                case IW_GimmickActionType.AddPos:
                    result = 20;
                    break;
                case IW_GimmickActionType.AddRotation:
                    result = 20;
                    break;
                case IW_GimmickActionType.CreateObject:
                    result = 29;
                    break;
                case IW_GimmickActionType.DestroyObject:
                    result = 1;
                    break;
                case IW_GimmickActionType.SetActive:
                    result = 2;
                    break;
                case IW_GimmickActionType.SyncHolderInfo:
                    result = 1;
                    break;

                case IW_GimmickActionType.SyncTransform:
                    result = 24;
                    break;

                case IW_GimmickActionType.SyncTransformVelocity:
                    result = 28;
                    break;

                case IW_GimmickActionType.SetParticlePlay:
                    result = 2;
                    break;

                case IW_GimmickActionType.SetComponentActive:
                    // Evaluates to 258.
                    result = 2 + 256; // 2*128
                    break;

                case IW_GimmickActionType.SetText:
                    result = 5 + 200; // 4*50→5*40
                    // Evaluates to 205.
                    break;

                case IW_GimmickActionType.SetVelocity:
                    result = 32;
                    break;
                case IW_GimmickActionType.SetForce:
                    result = 29;
                    break;
                case IW_GimmickActionType.SetAngularVelocity:
                    result = 16;
                    break;
                case IW_GimmickActionType.SetLight:
                    result = 29;
                    break;
                case IW_GimmickActionType.SetMaterial:
                    result = 5;
                    break;

                case IW_GimmickActionType.Timeline:
                    result = 19;
                    break;
                case IW_GimmickActionType.SetSound:
                    result = 24;
                    break;
                case IW_GimmickActionType.PostProcess:
                    // Evaluates to 289.
                    result = 1 + (8 * 36);
                    break;
                case IW_GimmickActionType.SwitchCamera:
                    result = 9;
                    break;
                case IW_GimmickActionType.TargetTextureCameraActive:
                    result = 29;
                    break;
                case IW_GimmickActionType.SelfieCamera:
                    // Evaluates to 84.
                    result = 21 * 4;
                    break;
                case IW_GimmickActionType.SetURL:
                    result = 272;
                    break;

                case IW_GimmickActionType.ChatPickupInfo:
                    result = 10;
                    break;
                case IW_GimmickActionType.TouchPlayer:
                    result = 9;
                    break;

                case IW_GimmickActionType.OnTimer:
                    result = 12;
                    break;

                case IW_GimmickActionType.HousingGhost:
                    result = 37;
                    break;
                case IW_GimmickActionType.HousingFoundation:
                    // This is the largest value in the table.
                    result = 1621;
                    break;
                case IW_GimmickActionType.HousingGimmick:
                    result = 9;
                    break;

                case IW_GimmickActionType.AmbientLight:
                    result = 14;
                    break;
                case IW_GimmickActionType.DirectionalLight:
                    result = 20;
                    break;

                case IW_GimmickActionType.ScheduleOffset:
                    result = 5;
                    break;

                case IW_GimmickActionType.RoomPresent:
                    result = 85;
                    break;

                case IW_GimmickActionType.ValueStore:
                    // Evaluates to 513.
                    result = 1 + (8 * 64);
                    break;

                case IW_GimmickActionType.FadeColor:
                    result = 50;
                    break;
                case IW_GimmickActionType.HousingInterior:
                    result = 25;
                    break;
                case IW_GimmickActionType.PDFDisplay:
                    result = 11;
                    break;
                case IW_GimmickActionType.SetTexture:
                    result = 5;
                    break;

                case IW_GimmickActionType.FlagStore:
                    result = 129;
                    break;
                case IW_GimmickActionType.WebPageDisplay:
                    // Evaluates to 7.
                    result = 2 + (5 * 1);
                    break;

                case IW_GimmickActionType.LieBed:
                    result = 64;
                    break;

                case IW_GimmickActionType.RendererVisibility:
                    result = 2;
                    break;

                case IW_GimmickActionType.WebVideoPlayer:
                    result = 18;
                    break;

                case IW_GimmickActionType.LiveVideoPlayer:
                    result = 9;
                    break;

                case IW_GimmickActionType.TargetAvatarCamera:
                    result = 5;
                    break;
                case IW_GimmickActionType.InquiryServer:
                    result = 129;
                    break;
                case IW_GimmickActionType.SetTransform:
                    result = 53;
                    break;
                case IW_GimmickActionType.ActivateObjectBundle:
                    result = 1;
                    break;
                case IW_GimmickActionType.OperateParticle:
                    result = 13;
                    break;
                case IW_GimmickActionType.MoveTransform:
                    result = 102;
                    break;
                // Types without a case, None included, leave result at 0, so a newly added action
                // type reports 0 bits until it is given a case here.
                default:
                    break;
            }
            return result;
        }
    };
}

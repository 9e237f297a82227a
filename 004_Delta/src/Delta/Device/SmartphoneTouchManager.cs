/*
 * Tracks active screen touches, with the left mouse button folded in as one extra touch, and
 * reports their lifecycle through callbacks registered per event type. Each LateUpdate merges
 * Input.touches with the mouse touch and updates tracked entries whose finger is still down,
 * resetting the rest. It then removes reset entries, firing Remove, and fires Update for the
 * survivors with compacted indices. Last, it adds fingers not yet tracked, firing Add, but skips
 * fingers released in the same call. The raycast helpers cast from the DeviceTypeManager camera
 * through a screen position. The array and list variants drop MeshCollider hits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Core.Utility;

namespace Delta.Device
{
    // タッチマネージャ
    public class SmartphoneTouchManager
    {
        public bool IsTouchUpdateEnable
        {
            set { this.isTouchUpdateEnable_ = value; }
            get { return this.isTouchUpdateEnable_; }
        }

        // スマホ情報
        public class CTouchData
        {
            /// <summary>
            /// Goes through Reset, leaving datIdx_ at -1 and the phase at Ended, so both
            /// IsEnableTouch and IsEnable are false.
            /// </summary>
            public CTouchData()
            {
                this.Reset();
            }

            /// <summary>
            /// idx is the entry's position in the manager's list. datIdxTemp_ stays -1 until Reset
            /// records the index the entry had.
            /// </summary>
            public CTouchData(Touch dat, int idx = 0)
            {
                this.datTouch_ = dat;
                this.datHoldTime_ = 0.0f;
                this.datTouchTime_ = 0.0f;
                this.datFirstPos_ = dat.position;
                this.datRayPos_ = this.datFirstPos_;
                this.datDiffPos_ = Vector2.zero;
                this.datIdx_ = idx;
                this.datIdxTemp_ = -1;
            }

            ////////////////////////////////////////
            // パブリック変数群

            public Touch datTouch_;         // タッチ情報
            public float datHoldTime_;      // ホールドしている時間
            public float datTouchTime_;     // タッチ中の時間
            public Vector2 datFirstPos_;    // 最初のタッチ位置
            public Vector2 datRayPos_;      // 前回のタッチ位置
            public Vector2 datDiffPos_;     // 最初から今の場所までの方向
            public int datIdx_;             // 配列数値
            public int datIdxTemp_;         // 破棄時の配列数値

            // キャンセル判断
            public bool IsTouchCancel
            {
                get { return TouchPhase.Canceled == this.datTouch_.phase; }
            }

            // 移動判断
            public bool IsTouchMove
            {
                get { return TouchPhase.Moved == this.datTouch_.phase; }
            }

            // 有効かどうか判断
            public bool IsEnableTouch
            {
                get { return 0 <= this.datIdx_; }
            }

            ////////////////////////////////////////
            // パブリック関数群

            // パラメータリセット
            public void Reset()
            {
                // The index is saved before it is set to -1, so the Remove event can still report
                // where the entry sat in the list.
                this.datIdxTemp_ = datIdx_;

                this.datTouch_ = new Touch();
                this.datHoldTime_ = 0.0f;
                this.datTouchTime_ = 0.0f;
                this.datIdx_ = -1;
                // The Ended phase makes IsEnable false, which is how LateUpdate finds entries to
                // remove.
                this.datTouch_.phase = TouchPhase.Ended;
                this.datDiffPos_ = Vector2.zero;
            }

            // 更新
            public void Update(float delta, Touch th)
            {
                // Measured from the previously stored touch position, so this is per-update
                // movement. For example, 100,200 followed by 110,195 gives 10,-5.
                this.datDiffPos_ = th.position - this.datTouch_.position;
                this.datTouchTime_ += delta;
                this.datTouch_ = th;
                this.datRayPos_ = this.datTouch_.position;
            }

            // タッチ状況セット
            public void SetTouch(Touch dat)
            {
            }

            // 有効判断
            public bool IsEnable()
            {
                return IsEnable(this.datTouch_);
            }

            /// <summary>
            /// Only Ended and Canceled count as inactive. Began, Moved and Stationary are active.
            /// </summary>
            public static bool IsEnable(Touch dat)
            {
                if (TouchPhase.Ended == dat.phase || TouchPhase.Canceled == dat.phase)
                {
                    return false;
                }

                return true;
            }

            // タッチ情報取得、タッチ中かどうか
            public bool IsTouch(Touch dat)
            {
                // Matches by fingerId alone.
                return dat.fingerId == this.datTouch_.fingerId;
            }

            public bool IsTouch(uint idx)
            {
                return idx == this.datTouch_.fingerId;
            }
        };

        ////////////////////////////////////////
        // コンストラクタ

        // コンストラクタ
        public SmartphoneTouchManager()
        {
            this.touchList_ = new List<CTouchData>();
            // One multicast delegate slot per event type, indexed by eEventType. NUM only sizes
            // the array.
            this.touchEventList_ = new TouchManagerEvent[(int)eEventType.NUM];

            this.isTouchUpdateEnable_ = true;

            // Kept between frames, so the mouse touch retains its last position for the movement
            // check.
            this.pcTouchData_ = new Touch();
        }


        ////////////////////////////////////////
        // パブリック変数群

        // イベントタイプ
        public enum eEventType
        {
            Add,    // 追加
            Remove, // 破棄
            Update, // 更新
            NUM,    // 最大数
        }

        // タッチイベント
        public delegate void TouchManagerEvent(eEventType eve, CTouchData dat, int listIdx);

        // 最後にさわった物
        public CTouchData LastTouchData()
        {
            // New touches are appended and removals keep order, so the last element is the most
            // recently added one.
            if(1 <= this.touchList_.Count)
            {
                return this.touchList_[this.touchList_.Count - 1];
            }

            return null;
        }

        ////////////////////////////////////////
        // パブリック関数群

        // 更新
        public void LateUpdate()
        {
            // タッチ情報更新 ====================================
            List<Touch> ary = new List<Touch>();
            // When disabled, ary stays empty, so every tracked touch is reset and removed in this
            // call.
            if (IsTouchUpdateEnable)
            {
                // スマホとアンドロイド
                ary = new List<Touch>(Input.touches);

                // PCもタッチ判定を行う
                List<Touch> pcTouchList = new List<Touch>();
                // On mouse release neither branch runs, so the mouse entry is missing from ary and
                // gets reset like a lifted finger.
                if (Input.GetMouseButtonDown(0))
                {
                    this.pcTouchData_.phase = TouchPhase.Began;
                    // A fixed fingerId lets the mouse be matched as the same touch across frames.
                    this.pcTouchData_.fingerId = 99999;
                    this.pcTouchData_.position = Input.mousePosition;

                    pcTouchList.Add(this.pcTouchData_);
                }
                else if (Input.GetMouseButton(0))
                {
                    Vector2 pos = Input.mousePosition;
                    // deltaPosition is the previous position minus the current one. Only its
                    // squared length is used: nonzero gives Moved, zero gives Stationary.
                    this.pcTouchData_.deltaPosition = pcTouchData_.position - pos;
                    this.pcTouchData_.phase = (0.0f < this.pcTouchData_.deltaPosition.sqrMagnitude) ? TouchPhase.Moved : TouchPhase.Stationary;
                    this.pcTouchData_.fingerId = 99999;
                    this.pcTouchData_.position = pos;

                    pcTouchList.Add(this.pcTouchData_);
                }

                // PC用のマウスタッチがあったら代入
                if (pcTouchList.Count > 0)
                {
                    ary.AddRange(pcTouchList.ToArray());
                }
            }

            // ll advances alongside the foreach, so touchList_[ll] is the same entry as e.
            int ll = 0;
            List<int> releases = new List<int>();
            foreach (CTouchData e in touchList_)
            {
                int idx = ary.FindIndex(x => x.fingerId == e.datTouch_.fingerId);
                if (0 <= idx)
                {
                    // A finger that is still listed but Ended or Canceled is treated like a
                    // missing one and falls through to the reset.
                    if (ary[idx].phase != TouchPhase.Canceled && ary[idx].phase != TouchPhase.Ended)
                    {
                        e.Update(Time.deltaTime, ary[idx]);

                        ++ll;
                        continue;
                    }
                }

                // fingerId is read before Reset, because Reset replaces datTouch_ with a default
                // Touch.
                releases.Add(this.touchList_[ll].datTouch_.fingerId);
                this.touchList_[ll].Reset();
                ++ll;
            }

            // 廃棄リストを作成する
            ll = 0;
            // ll counts only survivors, giving each a compacted index. For example, entries A, B
            // (reset) and C end up as A=0 and C=1. The --i after RemoveAt keeps the loop on the
            // element that shifted into this slot.
            for (int i = 0; i < touchList_.Count; ++i)
            {
                CTouchData e = touchList_[i];
                e.datIdx_ = ll;

                if (!e.IsEnable())
                {
                    // Remove reports datIdxTemp_, the index the entry had before Reset.
                    CallTouchEvent(eEventType.Remove, e, e.datIdxTemp_);
                    touchList_.RemoveAt(i);
                    --i;
                    continue;
                }

                CallTouchEvent(eEventType.Update, e, e.datIdx_);
                ++ll;
            }

            // 新規入力を追加する
            foreach (Touch dat in ary)
            {
                // A finger released in this call is skipped even though it is still in ary, so an
                // ended touch is never re-added.
                if (0 <= releases.FindIndex(e => e == dat.fingerId))
                {
                    continue;
                }

                // Only untracked fingers are added. The new entry's index equals its list
                // position, which is also the index passed to Add.
                if (this.touchList_.FindIndex(e => e.IsTouch(dat)) < 0)
                {
                    this.touchList_.Add(new CTouchData(dat, this.touchList_.Count));
                    CallTouchEvent(eEventType.Add, this.touchList_[this.touchList_.Count - 1], this.touchList_.Count - 1);
                }
            }
        }

        // タッチイベントセット
        public void SetTouchEvent(eEventType eve, bool isRemove, TouchManagerEvent func)
        {
            // NUM is not an event slot, so it is ignored.
            if (eve == eEventType.NUM)
            {
                return;
            }

            if (isRemove)
            {
                // Removal uses delegate equality, so pass the same method and target that were
                // added.
                touchEventList_[(int)eve] -= func;
            }
            else
            {
                touchEventList_[(int)eve] += func;
            }
        }

        ////////////////////////////////////////
        // プライベート変数群

        List<CTouchData> touchList_;    // に入っているやつ一覧
        TouchManagerEvent[] touchEventList_;

        bool isTouchUpdateEnable_;
        Vector3 rayLastPos_;

        Touch pcTouchData_;

        ////////////////////////////////////////
        // プライベート関数群
        
        // イベント呼び出し
        void CallTouchEvent(eEventType eve, CTouchData dat, int listIdx)
        {
            // A slot with no registered callback is null, so the call is skipped.
            if (eve == eEventType.NUM || touchEventList_[(int)eve] == null)
            {
                return;
            }

            touchEventList_[(int)eve](eve, dat, listIdx);
        }

        // スマホタッチ系関数群 ==============================

        // レイキャスト（タッチスクリーンから座標を飛ばす）
        public bool RaycastTouchScreen(Vector2 pos, out RaycastHit hit, float dist = 100.0f, int mask = 0)
        {
            hit = new RaycastHit();

            Camera cam = SingletonMonoBehaviour<DeviceTypeManager>.getInstance.Camera_;
            // Distances below 1 are rejected before any cast.
            if (null == cam || dist < 1.0f)
            {
                return false;
            }

            // mask lists layers to exclude, because it is inverted. The default 0 therefore hits
            // every layer.
            return Physics.Raycast(cam.ScreenPointToRay(pos), out hit, dist, ~mask);
        }

        public RaycastHit[] RaycastTouchScreen(Vector2 pos, float dist = 100.0f, int mask = 0)
        {
            Camera cam = SingletonMonoBehaviour<DeviceTypeManager>.getInstance.Camera_;
            if (null == cam || dist < 1.0f)
            {
                return null;
            }

            Ray ray = cam.ScreenPointToRay(pos);
            // Stored for the list overload, which returns it as rayPos_.
            rayLastPos_ = ray.origin;

            List<RaycastHit> result = new List<RaycastHit>((Physics.RaycastAll(ray, dist, ~mask)));
            for(int i = 0; i < result.Count; ++i) {
                // MeshCollider hits are removed. The --i keeps the index on the element that
                // shifted into this slot.
                if(result[i].collider as MeshCollider)
                {
                    result.RemoveAt(i);
                    --i;
                }
            }

            return result.ToArray();
        }

        // スマホ用のレイキャスト
        public bool RaycastTouchScreen(ref CTouchData touch, out RaycastHit hit, float dist = 100.0f, int mask = 0)
        {
            hit = new RaycastHit();

            if (null == SingletonMonoBehaviour<DeviceTypeManager>.getInstance.Camera_ || dist < 1.0f)
            {
                return false;
            }

            // Casts from datRayPos_, the position from the last Update.
            if (this.RaycastTouchScreen(touch.datRayPos_, out hit, dist, mask))
            {
                return true;
            }

            return false;
        }

        // スマホ用のレイキャスト
        public bool RaycastTouchScreen(ref CTouchData touch, out List<RaycastHit> hits, out Vector3 rayPos_, float dist = 100.0f, int mask = 0)
        {
            // A null result (no camera or too short a distance) becomes an empty list, so the
            // method returns false. rayPos_ is then the origin from an earlier cast.
            hits = new List<RaycastHit>( this.RaycastTouchScreen(touch.datRayPos_, dist, mask) ?? new RaycastHit[0] );
            rayPos_ = rayLastPos_;

            return 0 < hits.Count;
        }
    }
}

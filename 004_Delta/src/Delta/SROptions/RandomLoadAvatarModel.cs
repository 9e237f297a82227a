/*
 * Spawns a requested number of avatar models at random spots around a base point, loading them one
 * at a time from the current event area's avatar list. SetStatus records the count, centre and
 * spread, and the next Update starts a coroutine with that count. The coroutine cycles through the
 * area's avatar entries. For each entry it starts a bundle load, then waits for the load callback
 * to raise a flag before starting the next. The callback instantiates each loaded model at the
 * position picked when its load began and keeps it in a list that ClearAllModel destroys.
 */
using IwSdk.Component.Gimmick.Avatar;
using SRF;
using SRF.UI.Layout;
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.PARQInput;
using Delta.SubScene;
using Delta.VtClient;
using Delta.VtClient.LIve;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.SROptions
{
    /// <summary>
    /// Carries the spawn position picked in LoadObject through the bundle loader to DoneDelegate,
    /// so each callback places its own model.
    /// </summary>
    public class RandomLoadAvatarCallbackContext : AsyncBundleCallbackContext
    {
        public Vector3 appear_ = Vector3.zero;
    }

    public class RandomLoadAvatarModel : MonoBehaviour
    {
        private int CreateNum { get; set; }
        private Vector3 BasePosition { get; set; }
        /// <summary>
        /// Full side length of the square spawn area; LoadObject halves it to get offsets on either
        /// side of BasePosition.
        /// </summary>
        private float Range { get; set; }

        /// <summary>
        /// モデルの生成枚数
        /// </summary>
        /// <param name="num"></param>
        public void SetStatus(int num,Vector3 pos, float range)
        {
            // Only records the request; loading starts on the next Update.
            CreateNum   = num;
            BasePosition   = pos;
            Range       = range;
        }
    
        /// <summary>
        /// アバターの欠損対策
        /// </summary>
        private Coroutine makeCoroutine_;
        /// <summary>
        /// Example: makeNum 5 with two entries A and B loads A, B, A, B, A, each one only after the
        /// previous load's callback.
        /// </summary>
        private IEnumerator MakeCoroutine(int makeNum)
        {
            // Wait one frame so Update has stored makeCoroutine_ before it can be cleared below.
            yield return null;

            EventAreaInfo areaInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance?._nowEventAreaInfo ?? null;
            // Clearing the handle lets a later request start a new coroutine.
            if (areaInfo == null)
            {
                makeCoroutine_ = null;
                yield break;
            }

            if (0 < makeNum)
            {
                int counter = makeNum;

                // The outer loop wraps around the avatar list until the count is used up.
                while (0 < counter)
                {
                    bool hasAvatar = false;
                    foreach (var avatarInfo in areaInfo.eventAvatarInfos)
                    {
                        hasAvatar = true;
                        // Reset before each load; DoneDelegate sets it to release the wait below.
                        isEndLoadModel_ = false;
                        LoadObject(avatarInfo.binaryCode, avatarInfo.binaryVersion);
                        
                        while (false == isEndLoadModel_)
                            yield return null;
                        
                        // The count drops for every finished load, successful or not.
                        if (0 >= --counter)
                            break;
                    }
                    // An empty avatar list would otherwise loop forever without yielding.
                    if (!hasAvatar)
                        break;
                }
            }

            makeCoroutine_ = null;
        }
        
        /// <summary>
        /// インスタンス生成したオブジェクトリスト
        /// </summary>
        public List<GameObject> instantiated_ = new List<GameObject>();
        
        private bool isEndLoadModel_;

        /// <summary>
        /// 体験版アバターの生成実行
        /// </summary>
        void Update()
        {
            // Only one coroutine runs at a time; a request arriving while it runs is dropped
            // because CreateNum is zeroed below every frame.
            if (null == makeCoroutine_ && 0 < CreateNum)
                makeCoroutine_ = StartCoroutine(MakeCoroutine(CreateNum));
            
            CreateNum = 0;
        }
        
    
        /// <summary>
        /// アバターの読み込み
        /// </summary>
        /// <param name="binaryCode">アバターアドレス</param>
        async void LoadObject(string binaryCode, int binaryVersion, Action onComplete = null)
        {
            AsyncBundleLoader asyncbundleloader = IW_Bridge.Instance.GetComponent<AsyncBundleLoader>();
            
            // Example: Range 10 gives x and z offsets between -5 and 5, with y kept at the base
            // height.
            float range     = Range * 0.5f;
            Vector3 pos     = new Vector3(UnityEngine.Random.Range(-range, range), 0.0f, UnityEngine.Random.Range(-range, range));
            var context = new RandomLoadAvatarCallbackContext();
            context.appear_ = pos + this.BasePosition;

            // DoneDelegate receives the same context back with the chosen position.
            await asyncbundleloader.StartBundleLoadAsync(binaryCode, IwSdk.Common.Constant.CategoryId.Avatar, false, binaryVersion, DoneDelegate, context);
        }

        
        /// <summary>
        /// 読み込み完了時に呼ばれるデリゲート
        /// </summary>
        /// <param name="isSuccess">読み込みが成功したかどうか</param>
        /// <param name="requestName">リクエスト名</param>
        /// <param name="assetName">アセット名</param>
        /// <param name="isInstantiated">インスタンス化したかどうか</param>
        /// <param name="obj">取得したオブジェクト</param>
        /// <param name="context">コンテキストパラメータ</param>
        private bool DoneDelegate(bool isSuccess,
                                  string requestName,
                                  string assetName,
                                  bool isInstantiated,
                                  bool femaleMotion,
                                  UnityEngine.Object obj,
                                  AsyncBundleCallbackContext context,
                                  AsyncBundleLoader.AsyncResult resultInfo)
        {
            // On failure nothing is instantiated or stored.
            if (isSuccess)
            {
                var rContext = (RandomLoadAvatarCallbackContext)context;
                GameObject instTemp = Instantiate(obj) as GameObject;
                instTemp.transform.position = rContext.appear_;
                instantiated_.Add(instTemp);
                
                // Every spawned model gets the male base motion, whatever femaleMotion reports.
                IW_Bridge.ReplaceBaseAnimation( instTemp.GetComponent<Animator>(), IW_AvatarParameter.MotionGenderType.Male );
            }

            // Set on failure too, so the waiting coroutine moves on to the next entry.
            isEndLoadModel_ = true;
            
            return isSuccess;
        }

        /// <summary>
        /// 表示しているモデルを完全に削除する
        /// </summary>
        public void ClearAllModel()
        {
            foreach (var obj in instantiated_)
            {
                // Unity's null check also skips models already destroyed elsewhere.
                if (obj != null)
                {
                    Destroy(obj);
                }
            }

            // Emptied after destroying so later spawns start a fresh list.
            instantiated_.Clear();
        }
    }

}

/*
 * Hosts a network benchmark inside a popup. On its first call, Initialize creates a
 * DetailTestController or SimpleTestController child and gives it the progress list, scroll view
 * and content objects. It then watches the controller's state with UniRx to reposition the result
 * content and refresh the progress text. The single button plays a sound and runs its action
 * either before or after closing. When the popup is destroyed outside application quit, it
 * disconnects the network sessions, saves data from an unfinished test and stops the benchmark's
 * coroutines. CloseTest asks for confirmation before clearing all popups.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Sound;
using NetworkModel;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common.NetworkTest
{
    public class NetworkTestPopup : PopupBase
    {
        //パラメータクラス作成
        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;

            /// <summary>
            /// コンストラクタ.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;

                se = _se;
            }
        }

        [SerializeField]
        protected UiColliderCallbacker eventButton_;

        [SerializeField]
        private Text title_;
        private Param buttonParam_;
        [SerializeField]
        private GameObject testContentObj_;
        [SerializeField]
        private GameObject progressListObj_;

        private BenchmarkBase benchmark_;

        /// <summary>
        /// Set in OnApplicationQuit so that OnDestroy skips its teardown during shutdown. Being
        /// static, the flag applies to every instance.
        /// </summary>
        private static bool isQuit_ = false;

        public void Initialize(string title, Param btnParam = null, BenchmarkBase.TestType type = BenchmarkBase.TestType.SIMPLE)
        {
            // The title and button label are written only when their serialized references exist.
            if (title_)
            {
                title_.text = title;
            }

       
            if ((btnParam != null) && eventButton_)
            {
                eventButton_.SetText = btnParam.title;
            }

            buttonParam_ = btnParam;

            // The content's grandparent is passed as the scroll view object, so testContentObj_
            // must stay exactly two levels below that object in the hierarchy.
            var scrollObj = testContentObj_.transform.parent.parent.gameObject;


            // The controller is created only on the first call and parented to this popup, so it
            // is destroyed along with it. Later calls reuse it with whichever test type it was
            // built for.
            if (benchmark_ == null)
            {
                benchmark_ = (type == BenchmarkBase.TestType.DETAIL) ?
                             benchmark_ = new GameObject("DetailTestController").AddComponent<DetailTestController>() :
                             new GameObject("SimpleTestController").AddComponent<SimpleTestController>();

                benchmark_.transform.parent = transform;
            }

            // Initialize runs on every call to this method, including calls that reuse the
            // existing controller.
            benchmark_.Initialize(progressListObj_, scrollObj, testContentObj_, type);


            //テスト終了のタイミングでコンテンツの表示位置を更新
            benchmark_.ObserveEveryValueChanged(x => x.isFinished).
                Where(x => x == true) .
                Subscribe(_ =>
                 {
                     // A cleared test sets the content pivot to (0,0) and its y position to 0. Any
                     // other result sets the pivot to (0,1) and moves the content to
                     // resultContentHeight.
                     if (benchmark_.resultTestState == BenchmarkBase.TestState.CLEAR)
                     {
                         //スクロールビューのコンテンツのピボット位置を一番上に変更
                         var rt = benchmark_.contentObj.GetComponent<RectTransform>();
                         
                         rt.pivot = new Vector2(0, 0);
                         rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 0f);

                         // ObserveEveryValueChanged checks isFinished every frame. Resetting the
                         // flag to false here lets the next completion register as a new change
                         // that passes the true filter again.
                         benchmark_.isFinished = false;
                     }
                     else
                     {
                         //スクロールビューのピボット位置を一番下に変更
                         var rt = benchmark_.contentObj.GetComponent<RectTransform>();
                         rt.pivot = new Vector2(0, 1);
                         // Forces a layout pass so the content's size is current before its
                         // position is set from resultContentHeight.
                         Canvas.ForceUpdateCanvases();
                         rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, benchmark_.resultContentHeight);
                         benchmark_.isFinished = false;
                     }
                 });

            //テスト項目変更のタイミングで進捗リスト変化
            benchmark_.ObserveEveryValueChanged(x => x.currentServerNo + (int)x.currentStep).
                Where(x => benchmark_.UpdateProggressFlag()).
                Subscribe(_ =>
                {
                    // Only the sum of the server number and the step is observed. This refresh
                    // runs when that sum changes and UpdateProggressFlag returns true at that
                    // moment.
                    benchmark_.UpdateProggressText();
                });
        }


        /// <summary>
        /// A null Param only closes the popup. Otherwise the sound plays and the action runs after
        /// closing or immediately, depending on isClose.
        /// </summary>
        public void Event1()
        {


            if (buttonParam_ != null)
            {

                if (string.IsNullOrEmpty(buttonParam_.se) == false)
                {
                    IWAudioManager.Instance.PlaySound(buttonParam_.se);
                }
                if (buttonParam_.isClose)
                {
                    Close(() =>
                    {
                        buttonParam_.action?.Invoke();
                    });
                }
                else
                {
                    buttonParam_.action?.Invoke();
                }
            }
            else
            {
                Close(null);
            }
        }


        #region PopupBase
        /// <summary>
        /// メニュー項目選択時アクション.
        /// </summary>
        protected override IEnumerator EnterAction()
        {
            // The earlier callback is cleared before Event1 is bound.
            eventButton_.ClearCallback();
            eventButton_.Callback = Event1;
            yield return base.EnterAction();
        }
        #endregion


        private void OnApplicationQuit()
        {
            isQuit_ = true;
        }

        private void OnDestroy()
        {
            // Everything below is skipped once the application has started quitting.
            if (isQuit_) return;

            //接続後の終了だったらDisconnectを呼ぶ
            if (IWClient.Instance.connectionList.Count != 0
                && IWClient.Instance.connectionList[0].state == Delta.Network.RealTime.RealtimeConst.CONNECTION_STATE.SUCCEEDED)
            {
                // Runs only when IWClient has at least one connection and the first one is in the
                // SUCCEEDED state.
                IWClient.Instance.Disconnect();
            }

            //テスト実行前に接続していてかつログインしていたら切断する
            var engine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(MMVVServiceManager.ConnectionType.None);
            // Whenever an engine exists for ConnectionType.None, the service is disconnected and
            // then logged out.
            if (engine != null)
            {
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.None);
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
            }


            // Data is saved unless the test both completed and reached TEST_RESULT, so closing
            // before the results appear still leaves a log.
            if (benchmark_.completedTestFlag == false || benchmark_.currentStep != BenchmarkBase.TestStep.TEST_RESULT)
            {
                //テスト結果が表示される前に終了したらログを保存する
                benchmark_.SaveTestData();
                Debug.Log("ネットワークテストを中断しました。");

            }

            // Stopping the coroutines is the last step, after any data has been saved.
            benchmark_.StopAllCoroutines();
        }

        public static void CloseTest()
        {
            // Opens the shared two-button popup. OK clears every popup through PopupManager.Clear,
            // and the cancel Param only closes the confirmation.
            var obj = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true);

            var popup = obj.GetComponentInChildren<Common2ButtonPopup>();
            popup.Initialize(
                "確認", "接続テストを終了してタイトル画面に戻りますか？",
                new Common2ButtonPopup.Param(
                    "OK",
                    () =>
                    {
                        PopupManager.Instance.Clear();
                    }),
                new Common2ButtonPopup.Param("キャンセル", close: true),
                1000);
        }
    }
}

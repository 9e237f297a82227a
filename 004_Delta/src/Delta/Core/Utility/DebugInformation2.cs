/*
 * Builds an on-screen debug panel that, once set up, redraws every frame with the frame rate,
 * per-second network traffic counts, ping, avatar counts and self-avatar sync settings. Initialize
 * finds the child objects by fixed paths, sets font sizes and wires two buttons: a triple-tapped
 * Appear button opens the scroll view and resets counters, and tapping the FPS entry hides it
 * again. Update does nothing until Initialize ends by setting initialized. Traffic totals are
 * static counters on IWClient and cyvevik.MMVVEngine; about once a second the Update*Record
 * methods copy them into local snapshot fields and zero them, so the panel shows counts per
 * window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Ui.Common;
using Newtonsoft.Json;
using Delta.Network.RealTime;


namespace Delta.Core.Utility
{
    /**
     * スマートフォンでデバッグ情報を参照する
     * 
     */
    public class DebugInformation2 : SingletonMonoBehaviour<DebugInformation2>
    {
        int prevScreenWidth_ = 0;       //< まえのスクリーンサイズ記録
        bool initializedScale_ = false; //< スケール初期化が完了したか

        /// <summary>
        /// Gates Update; only Initialize sets it to true, as its last step.
        /// </summary>
        public bool initialized
        {
            get { return initialized_; }
            set { initialized_ = value; }
        }
        bool initialized_ = false;      //< 初期化が完了したか
        /// <summary>
        /// Counts taps on the Appear button; it returns to 0 on the third tap.
        /// </summary>
        int invokeCounter_ = 0;         //< ボタンクリックカウンター

        GameObject Button_Appear_;      //< Appear　ボタンオブジェクト
        GameObject ScrollView_;         //< スクロールビュー 全体オブジェクト
        GameObject Content_;            //< スクロールビュー 内のスクロールされるオブジェクト

        /// <summary>
        /// These public Text fields are overwritten in Initialize by lookups under Content_, so
        /// references assigned elsewhere are replaced.
        /// </summary>
        public Text Fps;                //< 情報テキスト
        public Text Info1;              //< 情報テキスト
        public Text Info2;              //< 情報テキスト
        public Text Info3;              //< 情報テキスト

        Vector2 sizeDelta_ = Vector2.zero;
        Vector2 anchoredPosition_ = Vector2.zero;
        /// <summary>
        /// Frame rate sampled once per second, already formatted, shown in parentheses next to the
        /// current frame's value.
        /// </summary>
        string fps_ = "";
        float updateTime_ = 0;

        /// <summary>
        /// Length in seconds of one MRS counting window.
        /// </summary>
        const float MrsRecordResetTime = 1;
        /// <summary>
        /// Counts down each frame; starting at 0 makes the first UpdateMrsRecord take a sample at
        /// once.
        /// </summary>
        float mrsRecordResetTimer_ = 0;
        /// <summary>
        /// Snapshot of the last finished window; these are what the panel shows, not the live
        /// totals.
        /// </summary>
        uint mrsReadRecordNum_ = 0;
        uint mrsReadRecordSize_ = 0;
        uint mrsWriteRecordNum_ = 0;
        uint mrsWriteRecordSize_ = 0;

        const float MmvvRecordResetTime = 1;
        float mmvvRecordResetTimer = 0;
        uint mmvvWriteRecordNum = 0;
        uint mmvvWriteRecordSize = 0;
        uint mmvvReadRecordNum = 0;
        uint mmvvReadRecordSize = 0;
        /// <summary>
        /// Reused each frame and cleared before building, instead of concatenating new strings.
        /// </summary>
        System.Text.StringBuilder mmvvInfo = new System.Text.StringBuilder();


        private void Start()
        {
            // Initialize does all its work before its only yield, so setup is finished by the time
            // Start returns.
            StartCoroutine(Initialize());
        }

        private void Update()
        {
            // Until Initialize has run, the Text fields and child objects are not looked up yet.
            if (initialized == false)
            {
                return;
            }

            updateTime_ += Time.deltaTime;
            // Subtracting 1 keeps the overshoot: updateTime_ 1.02 becomes 0.02. The sample is 1 /
            // one frame's deltaTime, not an average; deltaTime 0.016 gives "62.50".
            if (updateTime_ > 1f)
            {
                updateTime_ -= 1f;
                fps_ = string.Format("{0:.00}", 1f / Time.deltaTime);
            }

            {
                string text = "";
                // fps_ is already a string, so the format spec on {1} has no effect on it.
                text = string.Format("FPS: {0:.00} ({1:.00})\n", 1f / Time.deltaTime, fps_);
                text += string.Format("TargetFrameRate: {0}", Application.targetFrameRate);
                Fps.text = text;
            }

            // Refreshing the snapshot first means the lines below show the window that just
            // closed.
            UpdateMrsRecord();
            {
                string text = "";
                text += string.Format("Ping = {0:0.0000}\n", IWClient.Instance.Ping);
                text += string.Format("MRS Read Num = {0}\n", mrsReadRecordNum_);
                text += string.Format("MRS Read Size = {0}\n", mrsReadRecordSize_);
                text += string.Format("MRS Write Num = {0}\n", mrsWriteRecordNum_);
                text += string.Format("MRS Write Size = {0}\n", mrsWriteRecordSize_);
                {
                    if (SingletonMonoBehaviour<OtherAvatarManager>.HasInstance)
                    {
                        OtherPlayerList otherList = SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList;
                        text += string.Format("OtherListCount = {0}\n", otherList.UserDic.Count);
                    }
                }
                text += string.Format("NumberInRadius10m = {0}\n", SingletonMonoBehaviour<RoomInfoManager>.Instance.numberInRadius10m);
                if (SingletonMonoBehaviour<NetworkPlayerManager>.HasInstance)
                {
                    MunObjSync nt = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
                    if (nt != null)
                    {
                        {
                            double sendTimeThreshold = nt.GetSendTimeThreshold(MunObjSync.NearcastType.AVATAR_TRANSFORM);
                            // The threshold line appears only when the value is positive.
                            if (sendTimeThreshold > 0)
                            {
                                text += string.Format("SendTimeThreshold = {0}\n", sendTimeThreshold);
                            }
                        }
                        text += string.Format("sendCameraPosEnabled = {0}\n", nt.sendCameraPosEnabled);
                        text += string.Format("sendCameraRotEnabled = {0}\n", nt.sendCameraRotEnabled);
                        text += string.Format("forceOtherPlayerToLookAtForward = {0}\n", IKController.forceOtherPlayerToLookAtForward);
                    }
                }
                Info1.text = text;
            }

            UpdateMmvvRecord();
            {
                mmvvInfo.Clear();
                mmvvInfo.Append("MMVVEngine : \n");
                mmvvInfo.AppendFormat("Last Ping : {0} ms\n", cyvevik.MMVVEngine.mmvvPing);
                mmvvInfo.AppendFormat("Write Num : {0} / s\n", mmvvWriteRecordNum);
                mmvvInfo.AppendFormat("Write Size : {0} / s\n", mmvvWriteRecordSize);
                mmvvInfo.AppendFormat("Read Num : {0} / s\n", mmvvReadRecordNum);
                mmvvInfo.AppendFormat("Read Size : {0} / s\n", mmvvReadRecordSize);
                Info2.text = mmvvInfo.ToString();
            }
        }

        void UpdateMrsRecord()
        {
            // Example: timer 0.01 and deltaTime 0.016 give -0.006, so a sample is taken and the
            // timer restarts at exactly 1, dropping the overshoot.
            mrsRecordResetTimer_ -= Time.deltaTime;
            if (mrsRecordResetTimer_ <= 0)
            {
                mrsRecordResetTimer_ = MrsRecordResetTime;
                mrsReadRecordNum_ = IWClient.mrsReadRecordNum;
                mrsReadRecordSize_ = IWClient.mrsReadRecordSize;
                mrsWriteRecordNum_ = IWClient.mrsWriteRecordNum;
                mrsWriteRecordSize_ = IWClient.mrsWriteRecordSize;
                // Zeroing the static totals makes the next window count from nothing; the copied
                // values are counts over about one second.
                IWClient.mrsReadRecordNum = 0;
                IWClient.mrsReadRecordSize = 0;
                IWClient.mrsWriteRecordNum = 0;
                IWClient.mrsWriteRecordSize = 0;
            }
        }

        void ResetMrsRecord()
        {
            // With the timer set to this frame's deltaTime, the next UpdateMrsRecord that
            // subtracts an equal or larger deltaTime samples at once, covering only traffic since
            // the reset.
            mrsRecordResetTimer_ = Time.deltaTime;
            mrsReadRecordNum_ = 0;
            mrsReadRecordSize_ = 0;
            mrsWriteRecordNum_ = 0;
            mrsWriteRecordSize_ = 0;
            IWClient.mrsReadRecordNum = 0;
            IWClient.mrsReadRecordSize = 0;
            IWClient.mrsWriteRecordNum = 0;
            IWClient.mrsWriteRecordSize = 0;
        }

        void UpdateMmvvRecord()
        {
            // Same windowing as UpdateMrsRecord, applied to the cyvevik.MMVVEngine counters.
            mmvvRecordResetTimer -= Time.deltaTime;
            if (mmvvRecordResetTimer <= 0)
            {
                mmvvRecordResetTimer = MmvvRecordResetTime;
                mmvvWriteRecordNum = cyvevik.MMVVEngine.mmvvWriteRecordNum;
                mmvvWriteRecordSize = cyvevik.MMVVEngine.mmvvWriteRecordSize;
                mmvvReadRecordNum = cyvevik.MMVVEngine.mmvvReadRecordNum;
                mmvvReadRecordSize = cyvevik.MMVVEngine.mmvvReadRecordSize;
                cyvevik.MMVVEngine.mmvvWriteRecordNum = 0;
                cyvevik.MMVVEngine.mmvvWriteRecordSize = 0;
                cyvevik.MMVVEngine.mmvvReadRecordNum = 0;
                cyvevik.MMVVEngine.mmvvReadRecordSize = 0;
            }
        }

        void ResetMmvvRecord()
        {
            // Same early-sample trick as ResetMrsRecord.
            mmvvRecordResetTimer = Time.deltaTime;
            mmvvWriteRecordNum = 0;
            mmvvWriteRecordSize = 0;
            mmvvReadRecordNum = 0;
            mmvvReadRecordSize = 0;
            cyvevik.MMVVEngine.mmvvWriteRecordNum = 0;
            cyvevik.MMVVEngine.mmvvWriteRecordSize = 0;
            cyvevik.MMVVEngine.mmvvReadRecordNum = 0;
            cyvevik.MMVVEngine.mmvvReadRecordSize = 0;
        }

        /**
         * シーンチェンジ直後に初期化される時にエラーにならないように初期化が終わってから通信する
         */
        public IEnumerator Initialize()
        {
            // Each path must exist under this object; a missing one makes the chained call throw,
            // the coroutine stops, and initialized stays false.
            ScrollView_ = transform.Find("Scroll View").gameObject;
            Content_ = transform.Find("Scroll View/Viewport/Content").gameObject;

            Fps = Content_.transform.Find("FPS/Text").GetComponent<Text>();
            Info1 = Content_.transform.Find("Info1/Text").GetComponent<Text>();
            Info2 = Content_.transform.Find("Info2/Text").GetComponent<Text>();
            Info3 = Content_.transform.Find("Info3/Text").GetComponent<Text>();
            Content_.transform.Find("Info3").gameObject.SetActive(false);

            int fontSize = 26;
            // includeInactive is true, so the hidden Info3 text also receives the font size.
            Component[] texts = Content_.GetComponentsInChildren(typeof(Text), true);
            if (texts != null)
            {
                foreach (Text text in texts)
                {
                    text.fontSize = fontSize;
                }
            }

            // Button_Appear
            Button_Appear_ = transform.Find("Button_Appear").gameObject;
            // Taps one and two only count; the third resets the counter, clears both counter sets
            // and texts, shows the scroll view and hides this button.
            Button_Appear_.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (++invokeCounter_ >= 3)
                {
                    invokeCounter_ = 0;
                    ResetMrsRecord();
                    Info1.text = "";
                    ResetMmvvRecord();
                    Info2.text = "";
                    ScrollView_.SetActive(true);
                    Button_Appear_.SetActive(false);
                }
            });

            // FPS
            Button button_FPS = Content_.transform.Find("FPS").GetComponent<Button>();
            // Hiding brings back the Appear button with its counter at 0, so three more taps are
            // needed to reopen.
            button_FPS.onClick.AddListener(() =>
            {
                ScrollView_.SetActive(false);
                Button_Appear_.SetActive(true);
            });

            // Starting state: panel hidden, only the Appear button visible.
            ScrollView_.SetActive(false);
            Button_Appear_.SetActive(true);

            initialized = true;

            yield return null;
        }
        /// <summary>
        /// Force to update canvases and to layout
        /// </summary>
        public void UpdateLayout()
        {
            // Content_ is assigned in Initialize, so this must run after it; the canvas update
            // comes first so the layout group and size fitter work on current sizes.
            Canvas.ForceUpdateCanvases();
            (Content_.GetComponent<UnityEngine.UI.VerticalLayoutGroup>() as VerticalLayoutGroup).CalculateLayoutInputVertical();
            Content_.GetComponent<UnityEngine.UI.ContentSizeFitter>().SetLayoutVertical();
        }
    }
}

/*
 * Switches tracker objects and their models on or off at runtime and passes the foot tracker
 * transforms to MoveController. Foot trackers are found by comparing GameObject names with
 * lFootObjName and rFootObjName, so those strings must match the names exactly.
 * ChangeTrackerActive toggles every tracker together. ChangeTrackerActiveIndividually handles a
 * single foot by list index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using Delta.Core.Utility;

namespace Delta.Device
{
    public class ViveTrackerDebug : MonoBehaviour
    {
        [SerializeField, Header("トラッカーのオブジェクト")]
        private List<GameObject> trackers;

        [SerializeField, Header("トラッカーのモデル")]
        private List<GameObject> trackerModels;

        private bool isTrackerActive = false;//トラッカー使用中かどうかのフラグ
        private bool isModelView = true;

        public string lFootObjName;
        public string rFootObjName;

        //足トラッカーをトラッカーモデルを表示するか否か
        public void ChangeTrackerViewModels(bool flag)
        {
            isModelView = flag;
            for(int i = 0; i < trackerModels.Count; i++)
            {
                // Every model in the list gets the same state.
                trackerModels[i].SetActive(isModelView);
            }
        }

        //足トラッカーを使うか否かを動的に変更(UIから呼び出そう)
        public void ChangeTrackerActive(bool flag)
        {
            Transform lFoot = null;
            Transform rFoot = null;
            isTrackerActive = flag;

            //トラッカーを使うか否かを変更
            for(int i = 0;i< trackers.Count; i++) {
                // Every tracker in the list is toggled, not only the feet.
                trackers[i].SetActive(isTrackerActive);

                // Feet are located even when flag is false. A foot with no matching name stays
                // null and is passed on as null.
                if (trackers[i].name == lFootObjName) { lFoot = trackers[i].transform; }
                if (trackers[i].name == rFootObjName) { rFoot = trackers[i].transform; }
            }

            //足トラッカーのあるなしの診断＆処理も
            SingletonMonoBehaviour<MoveController>.Instance.ChangeTrackerSetting(flag, lFoot, rFoot);


        }


        //各足トラッカーの使用非使用
        public void ChangeTrackerActiveIndividually(int trackerNum, bool flag)
        {
            // Out-of-range indices are ignored without any message.
            if (0 <= trackerNum && trackerNum <= trackers.Count - 1)
            {
                string trackerName = trackers[trackerNum].name;
                // Only the two named foot trackers can be handled here. Any other tracker logs and
                // returns.
                if (trackerName != lFootObjName && trackerName != rFootObjName)
                {
                    Debug.Log("今は左足・右足のみ");
                    return;
                }
                MoveController.TrackingType trackingType = (trackerName == lFootObjName) ? MoveController.TrackingType.LFoot : MoveController.TrackingType.RFoot;

                // Disabling passes a null transform. Unlike ChangeTrackerActive, this leaves the
                // tracker GameObject's active state unchanged.
                Transform foot = (flag == true) ? trackers[trackerNum].transform : null;

                SingletonMonoBehaviour<MoveController>.Instance.ChangeTrackerSettingIndividually(trackingType, flag, foot);
            }
        }
    }
}

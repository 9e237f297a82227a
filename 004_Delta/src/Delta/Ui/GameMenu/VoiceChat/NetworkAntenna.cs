/*
 * Shows a network-quality antenna in the voice chat UI by turning on at most one of four icon
 * objects according to the current ping. Initialize must run first: it replaces the timer and
 * shows the parent and frame with every icon hidden. Update then samples the ping at most once per
 * UpdateTimeSec, picks an icon from the static thresholds, and hides the rest.
 */
using UnityEngine;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu.VoiceChat
{
    [System.Serializable]
    public class NetworkAntenna
    {
        public GameObject parent;                       //親
        public GameObject frame;                        //フレーム
        public GameObject icon_1;                       //アイコン1
        public GameObject icon_2;                       //アイコン2
        public GameObject icon_3;                       //アイコン3
        public GameObject icon_4;                       //アイコン4

        //カウント
        TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);

        /// <summary>
        /// Interval in seconds between ping samples; the elapsed-time check happens in Update.
        /// </summary>
        const float UpdateTimeSec = 1f;

        //閾値(調整用)
        static public float icon_1_wait = 200f;
        /// <summary>
        /// Thresholds are in milliseconds and static, so they apply to every antenna instance; a
        /// higher ping selects a lower-numbered icon.
        /// </summary>
        static public float icon_2_wait = 75f;
        static public float icon_3_wait = 50f;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            updateTimeMeasurer_ = new TimeMeasurer(false);

            parent.SetActive(true);
            frame.SetActive(true);
            icon_1.SetActive(false);
            icon_2.SetActive(false);
            icon_3.SetActive(false);
            icon_4.SetActive(false);
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            //一定時間経過で更新(帯域の確認はコストがかかるので一定時間更新)
            if (updateTimeMeasurer_ != null && updateTimeMeasurer_.HasPassed(UpdateTimeSec))
            {
                // Restarting the timer right after the check means the next sample comes at least
                // UpdateTimeSec later.
                updateTimeMeasurer_.Reset();

                GameObject on = null;
                var list = new System.Collections.Generic.List<GameObject>();
                list.Add(icon_1);
                list.Add(icon_2);
                list.Add(icon_3);
                list.Add(icon_4);

                // Ping is scaled by 1000 into milliseconds; for example 0.06 gives 60 ms, which
                // fails the 200 and 75 tests and passes 50, selecting icon_3.
                double pingMs = IWClient.Instance.Ping * 1000d;

                // Above 1000 ms, and at zero or below, no icon is chosen, so every icon ends up
                // hidden.
                if (pingMs > 1000) { on = null; }//非表示
                else if (pingMs > icon_1_wait) { on = icon_1; }
                else if (pingMs > icon_2_wait) { on = icon_2; }
                else if (pingMs > icon_3_wait) { on = icon_3; }
                else if (pingMs > 0) { on = icon_4; }

                if (on != null)
                {
                    if (!on.activeSelf)
                    {
                        on.SetActive(true);
                    }
                    // The chosen icon is taken out of the list so the loop below hides only the
                    // others; the activeSelf checks skip redundant SetActive calls.
                    list.Remove(on);
                }
                foreach (GameObject go in list)
                {
                    if (go.activeSelf)
                    {
                        go.SetActive(false);
                    }
                }
            }
        }
    }
}

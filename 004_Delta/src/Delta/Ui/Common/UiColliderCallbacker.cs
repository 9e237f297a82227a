/*
 * UiColliderCallbacker is UiColliderButton with a Button required on the same object. The repeat
 * variant adds hold-to-repeat: while pressed, Update calls onLongPress first after firstWaitTime
 * seconds and then every intervalAction seconds. It fires at most once per frame and measures real
 * time, so time scale has no effect.
 */
using UnityEngine;
using Delta.Sound;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.Ui.Common
{
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public class UiColliderCallbacker : UiColliderButton
    {
        
    }

    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public class UiColliderCallbackerWithRepeat : UiColliderCallbacker, IPointerDownHandler, IPointerUpHandler 
    {
        // 長押しリスナー
        public UnityAction onLongPress { get; set; }

        // 長押しフラグ
        public bool pressed { get; private set; }

        // 最初に発火するまでの待ち時間
        public float firstWaitTime = 0.8f;

        // 2回目以降の発火間隔
        public float intervalAction = 0.05f;

        //trueでクリック判定時にクリックイベントを1度のみ実行する
        public bool callEventFirstPress = false;

        /// <summary>
        /// Real-time moment at which the next long-press call is due.
        /// </summary>
        private float nextTime;

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            if (pressed && nextTime < Time.realtimeSinceStartup)
            {
                onLongPress();
                // Pressed at 10.0 with the defaults, the first call comes after 10.8 and the next
                // ones are due 0.05 seconds after each previous call.
                nextTime = Time.realtimeSinceStartup + intervalAction;
            }
        }

        /// <summary>
        /// ポインタがダウンして来た時の処理
        /// </summary>
        /// <param name="eventData">データ</param>
        public void OnPointerDown(PointerEventData eventData)
        {
            // Re-listing IPointerDownHandler and IPointerUpHandler maps the EventSystem to these
            // public methods. UiColliderButton's overrides, which take and return the
            // UiButtonManager lock, are therefore not called for this class.
            pressed = true;
            if (callEventFirstPress)
            {
                // ButtonClickAction acts only if isClick_ is already set, since this handler does
                // not set it.
                ButtonClickAction();
            }
            nextTime = Time.realtimeSinceStartup + firstWaitTime;
        }

        /// <summary>
        /// ポインタが離れた時の処理
        /// </summary>
        /// <param name="eventData">データ</param>
        public void OnPointerUp(PointerEventData eventData)
        {
            pressed = false;
        }
    }
}

/*
 * Connects a Unity Button to the shared click lock in UiButtonManager, so a press triggers its
 * click actions at most once. On pointer down the button takes the lock if it is free and marks
 * itself as clicking, and on pointer up it gives the lock back. Unity raises the Button's onClick
 * after pointer up, which reaches ButtonClickAction. That method acts only while isClick_ is still
 * set, plays the decide sound and runs BtAction. VR input arrives through the ButtonAction_*
 * overrides, which drive the animator and, on play, call the same ButtonClickAction. Click actions
 * are the serialized UnityEvent followed by the base class callback.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Delta.Sound;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.Ui.Common
{
    public class UiColliderButton : UiColliderBase
    {
        /// <summary>
        /// ボタンアクションリスト
        /// </summary>
        [SerializeField]
        private UnityEvent onButtonAction = new UnityEvent();

        /// <summary>
        /// 決定音のパス
        /// </summary>
        [SerializeField]
        protected string sePath = "se_common_ok";

        /// <summary>
        /// テキスト
        /// </summary>
        [SerializeField]
        protected Text text;

        /// <summary>
        /// クリック中かどうか
        /// </summary>
        private bool isClick_;

        /// <summary>
        /// クリック中に指を離したかどうか
        /// </summary>
        private bool isRelease_;

        //---FucOnlyTest---
        /// <summary>
        /// コールバックで実行する関数のクリア
        /// </summary>
        public void ClearCallback()
        {
            // Removes only listeners added from code. Inspector listeners are kept.
            ClearAction();
        }

        /// <summary>
        /// コールバックで実行する関数。代入でアクセス
        /// </summary>
        public UnityEngine.Events.UnityAction Callback
        {
            set
            {
                // Assigning adds a listener, and earlier ones stay.
                AddAction(value);
            }
        }
        //---FucOnlyTest---

        /// <summary>
        /// クリック中かを外部から取得または設定する
        /// </summary>
        public bool IsClick
        {
            get { return isClick_; }
            // Setting true arms ButtonClickAction for the next onClick or ButtonAction_play, and
            // setting false cancels a pending click.
            set { isClick_ = value; }
        }

        /// <summary>
        /// テキストを変更する
        /// </summary>
        public string SetText
        {
            set
            {
                // Does nothing when no Text is assigned.
                if (text != null)
                {
                    text.text = value;
                }
            }
        }

        /// <summary>
        /// ボタンコントロール
        /// </summary>
        public Button ColliderButton { get; private set; }

        /// <summary>
        /// ボタンごとのidを保持する.
        /// EventTriggerなどで使用する.
        /// </summary>
        public UInt32 id { get; set; }
        
        /// <summary>
        /// ボタンの状態
        /// </summary>
        private enum ButtnState
        {
            /// <summary>
            /// Stay and Disabled have no animation case in SetButtonAnimByState.
            /// </summary>
            On,    //Hit
            Stay,   //Hitままの状態
            Play,   //Pressed
            Release,    //Release
            Disabled
        };

        #region Unity standard events

        /// <summary>
        /// 開始
        /// </summary>
        protected virtual void Awake()
        {
            // A derived Awake that overrides this must call it, or onClick is never wired and
            // Button clicks do nothing.
            ColliderButton = GetComponent<Button>();
            if (ColliderButton)
            {
                ColliderButton.onClick.AddListener(OnClick);
            }
        }

        /// <summary>
        /// クリック時の処理
        /// </summary>
        private void OnClick()
        {
            ButtonClickAction();
        }

        /// <summary>
        /// ポインタがダウンした時の処理
        /// </summary>
        /// <param name="eventData">データ</param>
        public override void OnPointerDown(PointerEventData eventData)
        {
            // A second pointer down during the same press is ignored so the lock is not taken
            // twice. A press released without a click is over, so the next one starts afresh.
            if(isClick_ == true && !isRelease_)
            {
                return;
            }
            // A new press clears the release mark before deciding whether to take the lock.
            isRelease_ = false;
            //クリックアクションが可能かどうか
            if (SingletonMonoBehaviour<UiButtonManager>.Instance.IsEnableAction)
            {
                //クリックしたオブジェクトを格納する
                SingletonMonoBehaviour<UiButtonManager>.Instance.OnClick(gameObject);
                // isClick_ is set only after the lock was taken, which lets the coming onClick
                // act.
                isClick_ = true;
            }
            else
            {
                // Another press holds the lock or buttons are stopped, so the coming onClick is
                // ignored.
                isClick_ = false;
            }
        }

        /// <summary>
        /// ポインタが指を離した時の処理
        /// </summary>
        /// <param name="eventData">データ</param>
        public override void OnPointerUp(PointerEventData eventData)
        {
            // Only a press that took the lock gives it back, and only once per press.
            if(isClick_ && !isRelease_)
            {
                //クリックしていたらクリック可能な状態に戻す
                SingletonMonoBehaviour<UiButtonManager>.Instance.ResetEnableAction();
                // Marks the press as released, so a repeated pointer up does not reset the lock
                // again and the next pointer down may start afresh.
                isRelease_ = true;
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
        }
        #endregion
         
        /// <summary>
        /// クリックによるアクション
        /// </summary>
        protected bool ButtonClickAction()
        {
            if(isClick_)
            {
                // An empty sePath turns the decide sound off.
                if (sePath != "")
                {
                    //クリック音を流す
                    IWAudioManager.Instance.PlaySound(sePath);
                }
                // Cleared before BtAction, so each armed press runs the actions once and a
                // repeated call returns false.
                isClick_ = false;
                BtAction();
                return true;
            }
            return false;
        }

        protected virtual void BtAction()
        {
            // Inspector and code listeners run first, then the callback with this button as
            // argument.
            onButtonAction.Invoke();
            if (callback_ != null)
            {
                callback_(this);
            }
        }

        #region override

        /// <summary>
        /// UiColliderにPickされた時の挙動
        /// </summary>
        public override void ButtonAction_on()
        {
            // Disabled buttons neither play the focus sound nor change animation.
            if (IsButtonDisabled())
            {
                return;
            }
            IWAudioManager.Instance.PlaySound("se_common_focus");
            SetButtonAnimByState(ButtnState.On);
        }

        /// <summary>
        /// UiColliderにPickされた状態が継続の時の挙動
        /// </summary>
        public override void ButtonAction_stay()
        {
        }

        /// <summary>
        /// UiColliderにHandがChildされた時の挙動
        /// </summary>
        /// <param name="t">HandのTransform</param>
        public override void ButtonAction_pointerdown(Transform t = null)
        {
            if (IsButtonDisabled())
            {
                return;
            }
            // Shows the pressed look while the hand holds the button.
            SetButtonAnimByState(ButtnState.Play);
        }

        /// <summary>
        /// UiColliderにHandがTriggerを引かれた時の挙動
        /// </summary>
        /// <param name="t">HandのTransform</param>
        public override void ButtonAction_play(Transform t = null)
        {
            if (IsButtonDisabled())
            {
                return;
            }
            // The release look is set even when isClick_ is not armed and no click follows.
            SetButtonAnimByState(ButtnState.Release);
            ButtonClickAction();
        }

        /// <summary>
        /// UiColliderからPickされた時の挙動
        /// </summary>
        public override void ButtonAction_release()
        {
            if (IsButtonDisabled())
            {
                return;
            }
            IWAudioManager.Instance.PlaySound("se_common_focus");
            SetButtonAnimByState(ButtnState.Release);
        }
        
        /// <summary>
        /// ClickActionを削除する
        /// </summary>
        public void ClearAction()
        {
            // RemoveAllListeners leaves inspector listeners in place. AllClearAction drops those
            // too by replacing the event.
            onButtonAction.RemoveAllListeners();
        }

        /// <summary>
        /// クリックアクションをすべて削除する
        /// </summary>
        public void AllClearAction()
        {
            onButtonAction = new UnityEvent();
        }
        /// <summary>
        /// ClickActionを追加する
        /// </summary>
        /// <param name="action">追加するアクション</param>
        public void AddAction(UnityAction action)
        {
            onButtonAction.AddListener(action);
        }
        #endregion
        
        /// <summary>
        /// ボタンアニメーションを状態によって切り替える
        /// </summary>
        /// <param name="state">状態</param>
        private void SetButtonAnimByState(ButtnState state)
        {
            Button playButton = GetComponent<Button>();
            if (!playButton)
            {
                return;
            }
            switch (state)
            {
                case ButtnState.On:
                    // Animator bools change only when the Button uses the Animation transition,
                    // and exactly one of the three is true afterwards.
                    if (playButton.transition == Selectable.Transition.Animation)
                    {
                        playButton.animator.SetBool("Normal", false);
                        playButton.animator.SetBool("Highlighted", true);
                        playButton.animator.SetBool("Pressed", false);
                    }
                    break;
                case ButtnState.Play:
                    if (playButton.transition == Selectable.Transition.Animation)
                    {
                        playButton.animator.SetBool("Normal", false);
                        playButton.animator.SetBool("Highlighted", false);
                        playButton.animator.SetBool("Pressed", true);
                    }
                    break;
                case ButtnState.Release:
                    if (playButton.transition == Selectable.Transition.Animation)
                    {
                        playButton.animator.SetBool("Normal", true);
                        playButton.animator.SetBool("Highlighted", false);
                        playButton.animator.SetBool("Pressed", false);
                    }
                    break;
            }
        }

        /// <summary>
        /// ボタンを選択不可にする
        /// </summary>
        /// <param name="enabled">選択不可にするかどうか</param>
        public void SetButtonEnabled(bool enabled)
        {
            Button playButton = GetComponent<Button>();
            if (!playButton)
            {
                return;
            }

            // A true argument makes the button non-interactable with "Highlighted" as its disabled
            // trigger. False makes it interactable again with "Disabled" as that trigger.
            if (enabled)
            {
                playButton.animationTriggers.disabledTrigger = "Highlighted";
                playButton.interactable = false;
            }
            else
            {
                playButton.animationTriggers.disabledTrigger = "Disabled";
                playButton.interactable = true;
            }
        }

        /// <summary>
        /// ボタンの選択を切り替える
        /// </summary>
        /// <param name="enabled">選択をするかどうか</param>
        /// <param name="text">テキスト</param>
        public void SwitchButtonEnabled(bool enabled, string text = null)
        {
            Button playButton = GetComponent<Button>();
            if (!playButton)
            {
                return;
            }

            if (enabled)
            {
                // Both triggers are "Highlighted", so the button keeps the highlighted look even
                // when not pointed at.
                playButton.animationTriggers.normalTrigger = "Highlighted";
                playButton.animationTriggers.highlightedTrigger = "Highlighted";

                SwitchButtonAnimSet(true);
            }
            else
            {
                playButton.animationTriggers.normalTrigger = "Normal";
                playButton.animationTriggers.highlightedTrigger = "Highlighted";
                SwitchButtonAnimSet(false);
            }

            // A null text leaves the label unchanged.
            if (text != null)
            {
                SetText = text;
            }
        }

        /// <summary>
        /// ボタンのアニメーションセットを切り替える
        /// </summary>
        /// <param name="enabled">選択をするかどうか</param>
        public void SwitchButtonAnimSet(bool enabled)
        {
            Button playButton = GetComponent<Button>();
            if (!playButton)
            {
                return;
            }

            if (enabled)
            {
                // Clears a pending trigger so it cannot replace the state played right after.
                playButton.animator.ResetTrigger("Normal");
                playButton.animator.Play("Highlighted");
            }
            else
            {
                playButton.animator.ResetTrigger("Highlighted");
                playButton.animator.Play("Normal");
            }
        }

        /// <summary>
        /// ボタンが選択不可かどうかを取得する
        /// </summary>
        /// <returns>選択不可かどうか</returns>
        public bool IsButtonDisabled()
        {
            // Without a Button this reports not disabled, the opposite of the base class's
            // ButtonIsInteractable. The VR overrides then still play sounds, while
            // SetButtonAnimByState returns early.
            Button playButton = GetComponent<Button>();
            if (!playButton)
            {
                return false;
            }

            if (!playButton.interactable)
            {
                return true;
            }
            return false;
        }
    }
}

/*
 * Loudspeaker variant: the On2Off button is visible only while this character holds the
 * microphone, and clicking it puts the microphone back. Once the room is entered and the engine is
 * logged in, Update polls MMVVServiceManager.HasMic each frame. It passes the negated
 * loudspeaker-area flag and resyncs the button only when its state differs. OnClickButton and
 * SetHasMic act on that same visible state, so the button's active flag is what the click path
 * reads.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using cyvevik;
using System;
using TMPro;
using UnityEngine;

namespace Delta.Ui.GameMenu.VoiceChat
{
    /// <summary>
    /// スピーカーの場合は部屋のスピーカーの 真偽 - 譲渡依頼 のとき
    /// やることは2種類
    /// 1. 部屋のスピーカーを得ていないなら取るために許可をとる。渡していないなら譲渡依頼をする
    /// 2. 部屋のスピーカーを譲渡する(現在奪い合いの状態)
    /// </summary>
    public class VoiceChatSwitcherLoudspeaker : VoiceChatSwitcherBase
    {
        [SerializeField] private TextMeshProUGUI buttonOn2OfText;

        public override void Initialize()
        {
            // The label is localized before base Initialize runs, and base Initialize may then
            // hide the button when AppConfig.LinkClicked is set.
            buttonOn2OfText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custon_voice_chat_switcher_1");

            base.Initialize();
        }

        public override void WorldJoinSetUp(bool reconnect = false)
        {
            base.WorldJoinSetUp(reconnect);

            // On a reconnect the button keeps its state. Otherwise it is hidden until Update finds
            // that this character holds the mic.
            if (reconnect) return;

            //スピーカーは必ずありの状況のため状態を変えたら通知する
            SetButtonOn2Off(false);
        }

        void Awake()
        {

        }

        private void Start()
        {
        }

        public override void Update()
        {
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom && MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn)
            {
                var isEnabledLoudspeakerArea = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
                
                // The second argument is true exactly when the loudspeaker area is not enabled;
                // OnClickButton uses the same negation.
                var isCurrentHolder = SingletonMonoBehaviour<MMVVServiceManager>.Instance.HasMic(character_uuid, !isEnabledLoudspeakerArea);

                // Comparing first avoids calling SetActive every frame when nothing changed.
                if (IsActiveButtonOn2Off() != isCurrentHolder)
                {
                    SetButtonOn2Off(isCurrentHolder);
                }
            }
        }

        #region Click EventHandler
        /// <summary>
        /// スピーカーを取る 悪く言うと強奪
        /// </summary>
        public override void OnClickButton()
        {
            // Only a visible On2Off button, meaning this character holds the mic, lets the click
            // act; otherwise it does nothing.
            if (IsActiveButtonOn2Off())
            {
                var isEnabledLoudspeakerArea = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;

                // The holder's UUID is looked up with the same argument as in Update, then passed
                // to the area or world put call that matches the current mode.
                var prevCharacterUuid = SingletonMonoBehaviour<MMVVServiceManager>.Instance.FindMicHolder(character_uuid, !
                    isEnabledLoudspeakerArea);

                if (isEnabledLoudspeakerArea)
                {
                    SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.PutMic_Area(prevCharacterUuid);
                }
                else
                {
                    SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.PutMic_World(prevCharacterUuid);
                }
            }
        }
        #endregion

        /// <summary>
        /// Lets callers push the holder state directly; like Update, it touches the button only
        /// when the value differs.
        /// </summary>
        public void SetHasMic(bool hasMic)
        {
            if (IsActiveButtonOn2Off() != hasMic)
            {
                SetButtonOn2Off(hasMic);
            }
        }
    }
}

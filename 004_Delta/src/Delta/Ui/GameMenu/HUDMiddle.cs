/*
 * Runs the middle strip of the HUD, which holds a share button and a grab-release button.
 * Initialize calls Once only the first time, and Once registers both button callbacks and sets the
 * share button's sprite. Every Initialize call in ticket flow also restarts the room exit
 * countdown. Pressing share sends a fixed message through ShareHandler. Pressing grab-release
 * makes the left hand controller from DeviceTypeManager release its grip. Other code shows or
 * hides the grab-release button through GrabObj.
 */
using UnityEngine;
using Delta.Core.Utility;

using Delta.Ui.Common;
using Cursor = UnityEngine.Cursor;
using Delta.Core.Language;
using Delta.Device;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// HUD中段に表示されている部分のUI処理
    /// </summary>
    public class HUDMiddle : MenuBase
    {
        /// <summary>
        /// HUD左下ボタンエンムア変数
        /// </summary>
        public enum UIButtonType
        {
            /// <summary>
            /// ViewPoint is the only member of this enum.
            /// </summary>
            ViewPoint,
        }

        /// <summary>
        /// グリップリリースボタンのオブジェクト変数取得用
        /// </summary>
        public UnityEngine.GameObject GrabObj {get{return grabRelease.gameObject;}}



        /// <summary>
        /// シェアボタン（右側）
        /// </summary>
        [SerializeField]
        UiColliderCallbacker share = null;

        /// <summary>
        /// シェアボタンの画像
        /// </summary>
        [SerializeField]
        UnityEngine.UI.Image shareButtonImage = null;
        /// <summary>
        /// シェアボタン画像のAndroid用画像
        /// </summary>
        [SerializeField]
        UnityEngine.Sprite androidShareSprite = null;
        /// <summary>
        /// シェアボタン画像の基本画像
        /// </summary>
        [SerializeField]
        UnityEngine.Sprite otherShareSprite = null;
 
        /// <summary>
        /// グリップボタン
        /// </summary>
        [SerializeField]
        UiColliderCallbacker grabRelease = null;

        /// <summary>
        /// チケットホールドアイコン（仮使用中）
        /// </summary>
        [SerializeField]
        RoomExitCountDown roomCountDown = null;

        /// <summary>
        /// Only Once sets this flag, so callback registration and the sprite assignment happen once
        /// per instance, however often Initialize runs.
        /// </summary>
        bool isInitialize = false;


        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="option"></param>
        public override void Initialize(string option = null)
        {
            if (!isInitialize)
            {
                Once();// 初回のみ処理
            }

            // This check sits outside the first-time guard, so in ticket flow the countdown is
            // re-initialized on every Initialize call. Other flow types leave it untouched.
            if (AppConfig.flowType == AppConfig.FlowType.Ticket) // チケットフローのカウントダウン処理
            {
                roomCountDown.Initialize();
            }
        }

        /// <summary>
        /// 初回のみ実施
        /// </summary>
        protected override void Once()
        {
            // シェアボタンのコールバック関数情報登録
            share.Callback = OnSelectShare;
            // シェアボタンの画像を設定
            shareButtonImage.sprite = otherShareSprite;
            // グリップリリースボタンのコールバック関数情報登録
            grabRelease.Callback = () => { OnSelectGrabRelease(); };

            // 初回済
            this.isInitialize = true;
        }


        /// <summary>
        /// シェアボタンが押下された時の処理
        /// </summary>
        void OnSelectShare()
        {
            // The share text and address are fixed, and the third argument is always null.
            ShareHandler.Share("シェアテスト #testFro", "https://share.example/", null);
        }

        /// <summary>
        /// グリップリリースボタンが押下された時の処理
        /// </summary>
        void OnSelectGrabRelease()
        {
            // Only the left hand's controller is asked to release, whichever hand is holding
            // something.
            DeviceTypeManager.Instance.GetHand(Device.HandControllerBase.HandType.L).GrabRelease();
        }

        /// <summary>
        /// グリップボタンを表示する
        /// </summary>
        public void ShowGrabReleaseButton()
        {
            // Like HideGrabReleaseButton, this acts on the grab-release button's own GameObject,
            // not on this HUD object.
            GrabObj?.SetActive(true);
        }

        /// <summary>
        /// グリップボタンを非表示にする
        /// </summary>
        public void HideGrabReleaseButton()
        {
            GrabObj?.SetActive(false);
        }

        /// <summary>
        /// ボタンのアイコン出力切り替え（TVのHUD部分）
        /// </summary>
        /// <param name="flag">出力ON/OFF判定</param>
        public void SetGrabIcon(bool flag)
        {

            if(GrabObj != null)
            {
                // SetGrabIcon(true) gives the same result as ShowGrabReleaseButton, and false the
                // same as HideGrabReleaseButton.
                GrabObj.SetActive(flag);
            }
        }
    }
}

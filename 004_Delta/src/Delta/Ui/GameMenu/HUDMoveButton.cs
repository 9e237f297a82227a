/*
 * Feeds the on-screen W, A, S and D movement buttons into the PC move controller. Every frame,
 * Update fetches MoveController.Instance as a MoveControllerPc until one is found. For each
 * assigned button, it then sets the matching wMove, aMove, sMove or dMove flag to whether that
 * button's Animator is in its "Pressed" state. On the first Initialize, Once reads the user's
 * saved show/hide option and turns this whole HUD object on or off to match. While the object is
 * inactive Unity does not call Update, so the controller flags keep their last written values.
 */
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// PC HUD左下のUIの管理スクリプト
    /// </summary>
    public class HUDMoveButton : MenuBase
    {
        /// <summary>
        /// Each of the four button fields may be left unassigned. Update skips a null one, so that
        /// direction's flag on the controller is never written from here.
        /// </summary>
        [Header("前方向移動ボタンUIオブジェクト格納用")]
        [SerializeField]
        private GameObject _moveWButton = null;

        [Header("左方向移動ボタンUIオブジェクト格納用")]
        [SerializeField]
        private GameObject _moveAButton = null;

        [Header("後方向移動ボタンUIオブジェクト格納用")]
        [SerializeField]
        private GameObject _moveSButton = null;

        [Header("右方向移動ボタンUIオブジェクト格納用")]
        [SerializeField]
        private GameObject _moveDButton = null;

        /// <summary>
        /// PCの移動処理用オブジェクト
        /// </summary>
        MoveControllerPc _MoveControllerPC = null;

        // 初回ならFLASE
        bool isInitialize = false;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="option"></param>
        public override void Initialize(string option = null)
        {
            if (!isInitialize)
            {
                Once(); // 初回のみ処理
            }
        }

        /// <summary>
        /// 毎フレーム確認
        /// </summary>
        private void Update()
        {
            // The lookup is retried every frame until it succeeds. The `as` cast gives null when
            // no instance exists yet or when the instance is a different MoveController type.
            if (_MoveControllerPC == null) // PC移動コントローラー用オブジェクトがnullだった場合
            {
                _MoveControllerPC = MoveController.Instance as MoveControllerPc; // 各スクリプトからインスタンスを取得
            }

            // Without a PC controller no flag is touched this frame.
            if (_MoveControllerPC == null) // PC移動コントローラー用オブジェクトがnullだった場合、Updateから抜ける
            {
                return;
            }
            
            // Each flag is overwritten every frame, so movement stops on the first frame the
            // button's Animator leaves its Pressed state.
            if (_moveWButton != null) // 前方向移動ボタンがnullじゃないなら
            {
                // 前方向移動ボタンのアニメーション状況を確認し、
                // ホールドしていた時はPC移動コントローラー用オブジェクトのホールド状態をTRUE、
                // ホールドしていないときはPC移動コントローラー用オブジェクトのホールド状態をFALSEにする
                _MoveControllerPC.wMove = CheckButtonHold(_moveWButton);
            }

            if (_moveAButton != null) // 左方向移動ボタンがnullじゃないなら
            {
                // 左方向移動ボタンのアニメーション状況を確認し、
                // ホールドしていた時はPC移動コントローラー用オブジェクトのホールド状態をTRUE、
                // ホールドしていないときはPC移動コントローラー用オブジェクトのホールド状態をFALSEにする
                _MoveControllerPC.aMove = CheckButtonHold(_moveAButton);
            }

            if (_moveSButton != null) // 後方向移動ボタンがnullじゃないなら
            {
                // 後方向移動ボタンのアニメーション状況を確認し、
                // ホールドしていた時はPC移動コントローラー用オブジェクトのホールド状態をTRUE、
                // ホールドしていないときはPC移動コントローラー用オブジェクトのホールド状態をFALSEにする
                _MoveControllerPC.sMove = CheckButtonHold(_moveSButton);
            }

            if (_moveDButton != null) // 右方向移動ボタンがnullじゃないなら
            {
                // 右方向移動ボタンのアニメーション状況を確認し、
                // ホールドしていた時はPC移動コントローラー用オブジェクトのホールド状態をTRUE、
                // ホールドしていないときはPC移動コントローラー用オブジェクトのホールド状態をFALSEにする
                _MoveControllerPC.dMove = CheckButtonHold(_moveDButton);
            }
        }

        /// <summary>
        /// 初回のみ実施
        /// </summary>
        protected override void Once()
        {
            SetMoveButtonActive();

            // 初回済
            this.isInitialize = true;
        }

        /// <summary>
        /// 渡されたボタンオブジェクトがホールド状態にあるか確認
        /// </summary>
        /// <param name="buttonobj">確認するボタンオブジェクト</param>
        /// <returns>true:ホールド中 false:ホールドしていない</returns>
        private bool CheckButtonHold(GameObject buttonobj)
        {
            // ボタンオブジェクトからアニメーターを取得し、アニメーたーを格納
            // IF このアニメーターが Ediotr上のアニメーションステートで指定した"Pressed"状態なら、
            // TRUEを返す。
            Animator animator = buttonobj.GetComponent<Animator>();
            // A button without an Animator counts as never held, so its direction stays false.
            if (animator == null)
            {
                return false;
            }
            // Only base layer 0 is checked, and the state must be named exactly "Pressed".
            return animator.GetCurrentAnimatorStateInfo(0).IsName("Pressed");
        }


        /// <summary>
        /// ボタンの表示／非表示を切り替えます
        /// </summary>
        public void SetMoveButtonActive()
        {
            // The option is saved per character, keyed by the logged-in character's uuid and
            // "OptionMouseMoveShowhide". If nothing is saved, AppConfig's mouseMoveShowHide is the
            // default. The stored int is cast straight to the enum.
            AppConfig.MouseMoveShowHide dataType = (AppConfig.MouseMoveShowHide)SaveData.SaveDataManager.GetInt_UserData(SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, "OptionMouseMoveShowhide"
                , (int)AppConfig.Instance.mouseMoveShowHide);
            // Starting from false means any stored value other than Show or Hide hides the
            // buttons.
            bool active = false;
            switch (dataType)
            {
                case AppConfig.MouseMoveShowHide.Show:
                    active = true;
                    break;
                case AppConfig.MouseMoveShowHide.Hide:
                    active = false;
                    break;
            }
            // This turns off this script's own GameObject, which hides all four buttons and also
            // stops Update from running.
            gameObject.SetActive(active);
        }

    }
}

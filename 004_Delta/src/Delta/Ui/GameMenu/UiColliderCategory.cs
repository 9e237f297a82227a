/*
 * A menu page entry button whose serialized buttonState decides what a press does. Setting
 * switches the option menu to its Option page and shows the settings view. Help and Contact open
 * full-screen webviews on URLs held by WebviewControl, and None only logs. An entry set to Debug
 * hides its GameObject when the component starts.
 */
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    public class UiColliderCategory : UiColliderButton
    {
        //*****************************************************
        //  メニューページの１項目が押された時の動作を定義
        //*****************************************************
        //-----------------------------------------------------
        //  列挙型
        //-----------------------------------------------------
        public enum State : int
        {
            None = 0,               //  未設定
            Setting,                //  設定
            Help,                   //  ヘルプ
            Contact,                //  お問い合わせ
            OtherInfo,              //  その他の情報

            Debug,                  // デバック時のみ表示

            MAX
        }

        //-----------------------------------------------------
        //  変数
        //-----------------------------------------------------
        //  ボタンのステート
        [UnityEngine.SerializeField]
        private State buttonState = State.None;

        //-----------------------------------------------------
        //  初期化
        //-----------------------------------------------------
        private void Start()
        {
            //リリース時にデバッグふぃるどゐ非表示にする
            if(buttonState == State.Debug)
                gameObject.SetActive(false);
        }
        //*********************************************************************
        //  ボタンを押された時の機能
        //*********************************************************************
        protected override void BtAction()
        {
            // The option menu is looked up and cast to MenuOption on every press, before the state
            // is checked, even for states that never use it. The cast throws if that menu object
            // is not a MenuOption.
            var optionMenu = (MenuOption)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Option);
            // OtherInfo, Debug and MAX have no case, so pressing them does nothing.
            switch (buttonState)
            {
                //  未設定
                case State.None:
                    // The warning includes the GameObject name, so the unconfigured entry can be
                    // found.
                    UnityEngine.Debug.LogWarning("Not Set Button State : " + name);
                    break;

                //  設定
                case State.Setting:
                    // The menu type is set before ViewSetting is called.
                    optionMenu.SetOptionMenu(MenuOption.Type.Option);
                    optionMenu.ViewSetting();
                    break;

                //  ヘルプ
                case State.Help:
                    Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.HelpURL);
                    break;

                //  連絡先
                case State.Contact:
                    Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.ContactURL);
                    break;
            }
        }
    }
}

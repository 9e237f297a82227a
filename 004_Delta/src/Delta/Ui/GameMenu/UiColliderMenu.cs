/*
 * A game menu entry, backed by a Button, that only records which menu object it stands for. The
 * type is set in the inspector and exposed read-only through the type property. Other code passes
 * MenuObjectType values to GameMenu.GetMenuObj to look up menu objects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    //  コライダーにくっつけるスクリプト
    [RequireComponent(typeof(Button))]
    public class UiColliderMenu : Common.UiColliderButton
    {
        //  メニューオブジェクトの種類
        public enum MenuObjectType
        {
            /// <summary>
            /// None is 999, outside the 0-based run from Profile (0) to close (14), so it never
            /// equals a real entry. MAX is 15.
            /// </summary>
            None = 999,
            Profile = 0,        //  プロフィール
            Live,               //  生配信
            Room,               //  現在接続しているルーム
            Inventory,          //  インベントリ
            Shop,               //  ショップ
            Gacha,              //  ガチャ
            UserShop,           //  ユーザーショップ
            Option,             //  オプション
            Logout,             //  ログアウト
            Ticket,             //  チケット
            TicketDebug,        //  チケット(クリエイター検証用)
            Contact,            //  連絡先
            MailLink,           //  メールアドレス登録
            LinkTicketCode,     //  クリエイターチケット用のリンク先
            close,              //  閉じる (no page)

            MAX
        }

        /// <summary>
        /// Stays None unless assigned in the inspector.
        /// </summary>
        [SerializeField]
        private MenuObjectType _type = MenuObjectType.None;

        //-----------------------------------------------------
        //  プロパティ
        //-----------------------------------------------------
        //  メニューの項目を返す
        public MenuObjectType type { get { return _type; } }
    }
}

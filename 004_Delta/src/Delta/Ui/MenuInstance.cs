/*
 * The scene's entry point to the menu and HUD controllers. Instance finds the object lazily and
 * caches it. Open sends MyInfo to OpenMyInfo and does nothing for Game or Option. CloseMenu closes
 * any current page, then resets the MyInfo display, the page history and the profile data.
 * Initialize sets up the menu controller and then the HUD.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx.Async;

using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;

namespace Delta.Ui
{
    public class MenuInstance : MonoBehaviour
    {
        public enum uiType
        {
            HUD,
            Menu,

            MAX,
        }

        // シーン内に存在するシングルトンインスタンス
        static MenuInstance instance;

        [SerializeField]
        MenuControlGroup menuController;
        [SerializeField]
        HUDController hudController;
        // ログインメニュー・通常メニュー同時押し回避用フラグ
        public bool simultaneouslyPressFlag = false;
        /// <summary>
        /// 現在のMenuInstanceへの参照プロパティ
        /// </summary>
        public static MenuInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    // Nothing registers the instance in Awake, so the first access searches the
                    // scene. The result stays null if no MenuInstance exists.
                    instance = (MenuInstance)FindObjectOfType(typeof(MenuInstance));
                }

                return instance;
            }
        }

        public MenuMyInfomationPage MyInfo
        {
            // Looks the page up by the MyInfo enum member's name as a string.
            get { return menuController.GetPage<MenuMyInfomationPage>(MenuControlGroup.MenuType.MyInfo.ToString()); }
        }

        public void Open(MenuControlGroup.MenuType menuType = MenuControlGroup.MenuType.MyInfo)
        {
            switch (menuType)
            {
                // Game and Option fall through to break, so opening them here has no effect.
                case MenuControlGroup.MenuType.Game:
                case MenuControlGroup.MenuType.Option:
                    break;
                case MenuControlGroup.MenuType.MyInfo:
                    OpenMyInfo(MyInfoGroup.MyInfoType.Profile);
                    break;
            }
        }

        public void OpenMyInfo(MyInfoGroup.MyInfoType myinfoType = MyInfoGroup.MyInfoType.Profile, PageGroup.Log log = null)
        {
            // The MyInfo type is set before Open is called.
            menuController.SetMyInfoType(myinfoType);
            menuController.Open(MenuControlGroup.MenuType.MyInfo.ToString(), false, log);
        }

        /// <summary>
        /// メニュー終了用関数
        /// </summary>
        public void CloseMenu(System.Action onClose = null)
        {
            // Only the close call depends on a current page being open. The three reset steps
            // below run in every case.
            if (menuController.GetCurrent() != null)
            {
                menuController.Close(onClose);
            }

            MyInfo.SetDisplayType(MenuMyInfomationPage.DisplayType.Self);

            // 新規メニュー項目を開いた時のヒストリーを削除
            PageGroup.ClearLog();

            Singleton<ProfilePageDataManager>.Instance.ResetData();
        }

        public void Initialize()
        {
            // Deltaメニューの初期化
            menuController.Initialize();
            hudController.Initialize();            
        }
        /// <summary>
        /// The first call sets the flag and returns true. Later calls return false until something
        /// else clears the public flag.
        /// </summary>
        private bool LoadListCheck()
        {
            if (!simultaneouslyPressFlag)
            {
                simultaneouslyPressFlag = true;
            }
            else
            {
                return false;
            }
            return true;
        }

        public void CloseWorldsMenu()
        {
            // Closes the debug worlds menu through the HUD controller.
            hudController.DebugMenuWorlds.Close();
        }
    }
}

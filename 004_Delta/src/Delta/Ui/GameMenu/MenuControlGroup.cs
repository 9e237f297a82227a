/*
 * Creates the menu's my-info page from a Resources prefab as a child of this group and registers
 * it under the MyInfo name, so SetMyInfoType can find it by that same key and set its type;
 * Initialize must run first.
 */
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 各メニューを管理するクラスです。
    /// </summary>
    public class MenuControlGroup : PageGroup
    {
        /// <summary>
        /// インデックスの名前です。
        /// </summary>
        public enum MenuType
        {
            // インデックス名
            MyInfo,     // マイ情報
            Game,       // ゲーム
            Option,     // 設定

            MAX
        }

        /// <summary>
        /// 初期化処理です。
        /// </summary>
        public void Initialize()
        {
            var info = GameObject.Instantiate(
                    Resources.Load("Prefab/Menu/_Main/MenuMyInfoPage") as GameObject,
                    this.transform)
                .GetComponent<MenuMyInfomationPage>();
            // The key is the enum name as text ("MyInfo"), which GetPage in SetMyInfoType must
            // match exactly.
            AddPage(MenuType.MyInfo.ToString(), info);
        }

        /// <summary>
        /// マイ情報のメニューの種類を設定します。
        /// </summary>
        public void SetMyInfoType(MyInfoGroup.MyInfoType type)
        {
            GetPage<MenuMyInfomationPage>(MenuType.MyInfo.ToString()).menuType = type;
        }
    }
}

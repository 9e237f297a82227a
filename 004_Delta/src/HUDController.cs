/*
 * Controls which HUD objects are visible and wires up the menu buttons. The shared Instance is
 * searched for in the scene on first use. Initialize runs only once: it loads the view data,
 * creates the two debug menus from Resources, sets the button callbacks and builds a map from
 * view-type name to HUD object. After that, every visibility call goes through that map. It can
 * switch all objects on or off, apply the settings of one mode from the loaded data, or switch one
 * type.
 */
using Delta.Core.Utility;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;

using UnityEngine;
using Delta.Avatar.Default;
using System;
using System.Collections.Generic;

/// <summary>
/// 表示HUD管理クラス
/// </summary>
public class HUDController : MonoBehaviour
{
    /// <summary> インスタンス </summary>
    private static HUDController instance = null;
    public static HUDController Instance
    {
        get
        {
            if (instance == null)
            {
                // The scene is searched only while nothing is cached, and the result is null if no
                // HUDController exists.
                instance = (HUDController)FindObjectOfType(typeof(HUDController));
            }

            return instance;
        }
    }

    [SerializeField]
    private UiColliderCallbacker debugRoomMenu = null;
    [SerializeField]
    private UiColliderCallbacker debugDefaultAvatarMenu = null;
    /// <summary>
    /// Indexed by MenuType value, and SetButton reads the first three entries.
    /// </summary>
    [SerializeField,  Delta.Core.Utility.EnumNamedArray(typeof(MenuControlGroup.MenuType))]
    private UiColliderCallbacker[] menuBtns = null;

    /// <summary>
    /// Indexed by HUDViewType value; SetButton copies the first twelve entries into the name map.
    /// </summary>
    [SerializeField, Delta.Core.Utility.EnumNamedArray(typeof(HUDViewData.HUDViewType))]
    private GameObject[] hideSetting = null;

    private HUDViewData viewData = null;

    /// <summary>
    /// Keys are HUDViewType names, the same strings that SelectHideUI compares with
    /// ViewSetting.ViewTypeName.
    /// </summary>
    private Dictionary<string, GameObject> mDicHUDObjects = new Dictionary<string, GameObject>();

    public MenuWorlds DebugMenuWorlds { get; private set; }

    public DefaultAvatarMenu defaultAvatarMenu { get; private set; }

    private bool inited = false;

    public void Initialize()
    {
        if (inited) return;

        viewData = HUDViewData.Load();

        GameObject roomMenuPrefab = Instantiate(Resources.Load("Prefab/Menu/MenuObj/Worlds") as GameObject, transform);
        DebugMenuWorlds = roomMenuPrefab.GetComponent<MenuWorlds>();
        DebugMenuWorlds.gameObject.SetActive(false);

        GameObject defaultAvatarMenuPrefab = Instantiate(Resources.Load("Prefab/Menu/_Main/DefaultAvatarMenuUI") as GameObject, transform);
        defaultAvatarMenu = defaultAvatarMenuPrefab.GetComponent<DefaultAvatarMenu>();
        defaultAvatarMenu.Initialize(null);
        defaultAvatarMenu.Close();

        SetButton();

        inited = true;
    }

    private void SetButton()
    {
        for (int i = 0; i < 3; i++)
        {
            // The type is declared inside the loop so each callback captures its own value rather
            // than the last one.
            var type = (MenuControlGroup.MenuType)Enum.ToObject(typeof(MenuControlGroup.MenuType), i);
            menuBtns[i].Callback = () => { MenuInstance.Instance.Open(type); };
        }

        debugRoomMenu.Callback = () =>
        {
            DebugMenuWorlds.gameObject.SetActive(true);
            DebugMenuWorlds.Initialize();
        };

        debugDefaultAvatarMenu.Callback = () =>
        {
            defaultAvatarMenu.Open();
        };

        // Maps enum values 0 to 11 onto the matching hideSetting entries by name. For example,
        // value 0 maps to hideSetting[0] under that value's name.
        for (int i = 0; i < 12; i++)
        {
            var type = (HUDViewData.HUDViewType)Enum.ToObject(typeof(HUDViewData.HUDViewType), i);
            mDicHUDObjects[type.ToString()] = hideSetting[i];
        }
        // The array is released after copying, so the map becomes the only reference the
        // controller keeps to these objects.
        hideSetting = null;
    }

    private void SelectHideUI(HUDViewData.ViewSetting[] hideTypes)
    {
        if (hideTypes == null) return;

        foreach (var hideType in hideTypes)
        {
            if (mDicHUDObjects.ContainsKey(hideType.ViewTypeName))
            {
                // The flag is applied directly: true shows the object and false hides it.
                mDicHUDObjects[hideType.ViewTypeName].SetActive(hideType.viewFlg);
            }
        }
    }

    public void HideAllHUD()
    {
        foreach (var hudViewObj in mDicHUDObjects.Values)
            hudViewObj.SetActive(false);
    }

    public void DisplayAllHUD()
    {
        foreach (var hudViewObj in mDicHUDObjects.Values)
            hudViewObj.SetActive(true);
    }

    public void SelectHideHUD(string hudType)
    {
        // Every mode whose name matches is applied in order. When two matching modes set the same
        // object, the later one wins.
        foreach (var list in viewData.HUDModes)
        {
            if (list.modeType == hudType)
            {
                SelectHideUI(list.ViewSettings);
            }
        }
    }

    public void SetIndividualUI(HUDViewData.HUDViewType type, bool viewActive)
    {
        if (mDicHUDObjects.ContainsKey(type.ToString()))
        {
            mDicHUDObjects[type.ToString()].SetActive(viewActive);
        }
    }

    private void OnDestroy()
    {
        viewData = null;
    }
}

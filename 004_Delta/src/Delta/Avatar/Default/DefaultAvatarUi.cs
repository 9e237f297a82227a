/*
 * Builds the avatar editor's pooled option panels. DefaultAvatarUiGenerator hands out instances of
 * DefaultAvatarUiBase subclasses, reusing one whose isUse flag is false before loading a new
 * prefab, and tracks shown panels on a stack so sibling order follows creation order. The two
 * panel types fill a DefaultAvatarScrollView from DefaultAvatarCache records for the avatar's
 * current gender: one lists parts or presets, the other palette colors. Both preselect a saved id,
 * run scroll highlighting ahead of the caller's select callback, and offer an init button that
 * restores the id given at Initialize.
 */
using System.Collections.Generic;
using System.Security.Principal;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Utility;
using Delta.Base;
using Delta.Core.Utility;
using Delta.Ui.Arrow;
using Delta.Core.Language;
using Delta.Avatar;
using Delta.Ui;
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.UI;
using System;
using JetBrains.Annotations;
using Delta.Avatar.Z;
using Delta.Network.Container;
using UnityEngine.Events;
using Delta.Network.Master;
using Delta.Misc;

namespace Delta.Avatar.Default
{
    public class DefaultAvatarUiBase : MonoBehaviour
    {
        /// <summary>
        /// Pool flag that is true while the generator has handed this instance out. The generator's
        /// Release clears it so Create can reuse the object.
        /// </summary>
        public bool isUse { get; set; }

        /// <summary>
        /// Hooks called by the generator; the panel subclasses empty their scroll view in Release.
        /// </summary>
        public virtual void Release() { }

        public virtual void Redraw() { }
    }


    public class DefaultAvatarUiGenerator : MonoBehaviour
    {
        /// <summary>
        /// Every instance ever created, in use or not. Entries are added but never removed, so the
        /// pool only grows.
        /// </summary>
        private List<DefaultAvatarUiBase> uis = new List<DefaultAvatarUiBase>();
        /// <summary>
        /// Panels shown since the last Release, most recent on top. Its count gives the next
        /// sibling index.
        /// </summary>
        private Stack<DefaultAvatarUiBase> siblingStack = new Stack<DefaultAvatarUiBase>();

        /// <summary>
        /// Returns null when path or parent is missing or when the prefab cannot be loaded. Pooled
        /// instances match by runtime type with is T, so an idle subclass of T can be handed out
        /// for T.
        /// </summary>
        public T Create<T>(string path, Transform uiParent) where T : DefaultAvatarUiBase
        {
            if (string.IsNullOrEmpty(path) || uiParent == null)
            {
                return default(T);
            }

            foreach (var ui in uis)
            {
                if (ui is T && ui.isUse == false)
                {
                    ui.isUse = true;
                    ui.gameObject.SetActive(true);
                    // The sibling index equals the number of panels already shown, so panels line
                    // up in call order: the first Create after Release goes to index 0, the next
                    // to index 1.
                    ui.transform.SetSiblingIndex(siblingStack.Count);
                    siblingStack.Push(ui);
                    return (T)ui;
                }
            }

            // Only reached when no idle instance of T exists. The new instance joins the pool and
            // is placed the same way as a reused one.
            var obj = Resources.Load(path) as GameObject;
            var generatedUi = default(T);

            if (obj != null)
            {
                generatedUi = Instantiate(obj, Vector3.zero, Quaternion.identity).GetComponent<T>();
                // Passing false for worldPositionStays keeps the prefab's local layout under the
                // new parent instead of preserving its world position.
                generatedUi.transform.SetParent(uiParent, false);

                generatedUi.isUse = true;
                generatedUi.gameObject.SetActive(true);
                uis.Add(generatedUi);

                generatedUi.transform.SetSiblingIndex(siblingStack.Count);
                siblingStack.Push(generatedUi);
            }

            return generatedUi;

        }

        /// <summary>
        /// Returns every in-use panel to the pool: its own Release runs first, then it is hidden
        /// and marked free. Clearing the stack restarts sibling numbering at 0.
        /// </summary>
        public void Release()
        {
            foreach (var ui in uis)
            {
                if (ui.isUse == true)
                {
                    ui.Release();
                    ui.gameObject.SetActive(false);
                    ui.isUse = false;

                }
            }
            siblingStack.Clear();
        }

        /// <summary>
        /// A stack enumerates last-pushed first, so after creating A and then B this calls B.Redraw
        /// and then A.Redraw.
        /// </summary>
        public void Redraw()
        {
            foreach (var ui in siblingStack)
            {
                ui.Redraw();
            }
        }

    }

    public class DefaultAvatarUiHorizontalSelect : DefaultAvatarUiBase
    {
        public enum Type
        {
            BodyPreset,
            Face,
            HairStyle,
            Cheek,
            EyeShadow,
            Lip,
            Pupil,
            FacePaint,
        }

        [SerializeField]
        List<Sprite> bodyPresetSprites = new List<Sprite>();
        [SerializeField]
        private Text labelText;
        [SerializeField]
        private DefaultAvatarScrollView scrollview;

        [SerializeField]
        private UiColliderCallbacker initBtnCol;
        /// <summary>
        /// Saved id captured at Initialize, which the init button reselects.
        /// </summary>
        private int initSelectMstId;

        /// <summary>
        /// Builds the scroll entries for the given type, then preselects saveData_wearId.
        /// BodyPreset and Face use preset record arrays, the category types filter part records by
        /// category id, and FacePaint uses the avatar's owned face paints. A type with no case
        /// leaves the list empty.
        /// </summary>
        public void Initialize(Type type, string label, int saveData_wearId, DefaultAvatarScrollData.OnSelect onSelectFunc)
        {
            List<DefaultAvatarScrollData> dataList = new List<DefaultAvatarScrollData>();

            switch (type)
            {
                case Type.BodyPreset:

                    // Records are fetched for the gender at the moment Initialize runs, so the
                    // list reflects that gender until Initialize is called again.
                    var bodyPresetRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPresetBodyRecords(
                            MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.wrapper.GetGender());

                    for (int i = 0; i < bodyPresetRecord.Length; i++)
                    {
                        DefaultAvatarScrollData data = new DefaultAvatarScrollData();
                        data.thumbnailName = bodyPresetRecord[i].thumbnail_name;
                        data.mstDataId = bodyPresetRecord[i].id;
                        data.index = i;
                        dataList.Add(data);
                    }
                    break;
                case Type.Face:

                    var faceRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPresetFaceRecords(
                        MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.wrapper.GetGender());

                    for (int i = 0; i < faceRecord.Length; i++)
                    {
                        DefaultAvatarScrollData data = new DefaultAvatarScrollData();
                        data.thumbnailName = faceRecord[i].thumbnail_name;
                        data.mstDataId = faceRecord[i].id;
                        data.index = i;
                        dataList.Add(data);
                    }
                    break;
                case Type.HairStyle:
                    dataList = GetContentListData(1001002);
                    break;
                case Type.Cheek:
                    dataList = GetContentListData(1003001);
                    break;
                case Type.EyeShadow:
                    dataList = GetContentListData(1003003);
                    break;
                case Type.Lip:
                    dataList = GetContentListData(1003004);
                    break;
                case Type.Pupil:
                    dataList = GetContentListData(1003007);
                    break;
                case Type.FacePaint:

                    // Face paints come from propertyParts, and when it is null the list stays
                    // empty. Paints whose part record is not found for the gender are dropped.
                    var propertyParts = MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.propertyParts;

                    if (propertyParts != null)
                    {
                        var facePaints = propertyParts.facePaintList;
                        for (int i = 0; i < facePaints.Length; i++)
                        {
                            DefaultAvatarScrollData data = new DefaultAvatarScrollData();

                            var row = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecordByPartsId(facePaints[i].mstAvatarPartsId
                                                                                                                 , MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.wrapper.GetGender());
                            if (row != null)
                            {

                                data.thumbnailName = row.thumbnail_name;
                                data.mstDataId = facePaints[i].mstAvatarPartsId;
                                // index is the position in facePaints, counted before any dropped
                                // entries.
                                data.index = i;

                                dataList.Add(data);
                            }
                        }
                    }


                    break;
                default:
                    break;
            }


            // Stays 0 when no entry matches the saved id, and the last match wins if several
            // match. It sets the initial scroll position, while ApplaySelectByMasterDataId below
            // sets the highlight.
            int saveDataIndex = 0;
            foreach (var data in dataList)
            {
                if (data.mstDataId == saveData_wearId)
                {
                    saveDataIndex = data.index;
                }

                data.color = new Color(255, 255, 255, 1);
                data.onSelect = null;
                // The highlight runs first and the caller's handler second, because delegates
                // combined with += run in the order they were added.
                data.onSelect = (selectData) =>
                {
                    scrollview.ApplaySelectByMasterDataId(selectData.mstDataId);

                };
                data.onSelect += onSelectFunc;
                data.removeSelectStyle = null;
                // The foreach variable is fresh per iteration in C# 5 and later, so each closure
                // removes the highlight of its own entry.
                data.removeSelectStyle = () =>
                {
                    scrollview.RemoveSelectByMasterDataId(data.mstDataId);
                };
            }
            scrollview?.Initialize(dataList, saveDataIndex, GridScrollView<DefaultAvatarScrollCell, DefaultAvatarScrollData>.SpecifiedPositionType.FIT);
            scrollview?.ApplaySelectByMasterDataId(saveData_wearId);
            initSelectMstId = saveData_wearId;



            if (labelText != null && string.IsNullOrEmpty(label) == false)
            {
                // label is a localization key, not display text. An empty key leaves the prefab's
                // text unchanged.
                labelText.text = ApplicationLanguage.Instance.Localiz.GetUIText(label);
            }

            if (initBtnCol != null)
            {
                initBtnCol.Initialize();
            }

        }

        /// <summary>
        /// コールバック設定
        /// </summary>
        public void SetOnPressInitButtonEvent(UnityAction<int> callback)
        {
            // A null callback leaves any earlier handler in place. The handler restores the
            // highlight to the id from Initialize and reports that id to the caller.
            if (null != callback)
            {
                initBtnCol.Callback = () =>
                {
                    scrollview.ApplaySelectByMasterDataId(initSelectMstId);
                    callback(initSelectMstId);
                };
            }
        }

        /// <summary>
        /// Runs the base hook, then empties the scroll view so a pooled instance starts clean when
        /// reused.
        /// </summary>
        public override void Release()
        {
            base.Release();
            scrollview?.ClearListView();
        }

        /// <summary>
        /// Keeps the gender's part records whose mst_category_id equals category_id, in record
        /// order. index is the position in the filtered array, so it matches the entry's place in
        /// the returned list.
        /// </summary>
        private List<DefaultAvatarScrollData> GetContentListData(int category_id)
        {
            List<DefaultAvatarScrollData> dataList = new List<DefaultAvatarScrollData>();

            var gender = MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.wrapper.GetGender();
            var records = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPartsRecords(gender);
            records = Array.FindAll(records, (r) => r.mst_category_id == category_id);

            for (int i = 0; i < records.Length; i++)
            {
                DefaultAvatarScrollData data = new DefaultAvatarScrollData();
                data.thumbnailName = records[i].thumbnail_name;
                data.mstDataId = records[i].id;
                data.index = i;
                dataList.Add(data);
            }

            return dataList;
        }
    }

    public class DefaultAvatarUiSelectColor : DefaultAvatarUiBase
    {
        public enum Type
        {
            Hair,
            Eyebrow,
            Pupil,
            Tops,
            Bottoms,
            Shoes,
            AccessoryFace,
        }
        [SerializeField]
        private Text labelText;
        [SerializeField]
        private DefaultAvatarScrollView scrollview;

        [SerializeField]
        private UiColliderCallbacker initBtnCol;
        private int initSelectMstId;

        [SerializeField]
        private Sprite sprite;

        /// <summary>
        /// Follows the same flow as the horizontal selector, but every type lists palette colors
        /// for one category, and a type with no case leaves the list empty. Entries get an empty
        /// thumbnail name, so they carry a color rather than an image.
        /// </summary>
        public void Initialize(Type type, string label, int saveData_wearId, DefaultAvatarScrollData.OnSelect onSelectFunc)
        {
            var gender = MenuSingleton<DefaultAvatarMenu>.Instance.avatarSetting.wrapper.GetGender();

            List<DefaultAvatarScrollData> dataList = new List<DefaultAvatarScrollData>();

            var faceRecord = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetPresetFaceRecords(gender);
            switch (type)
            {
                case Type.Hair:
                    dataList = GetContentListData(1001002);
                    break;
                case Type.Eyebrow:
                    dataList = GetContentListData(1003006);
                    break;
                case Type.Pupil:
                    dataList = GetContentListData(1003007);
                    break;
                case Type.Tops:
                    dataList = GetContentListData(1001004);
                    break;
                case Type.Bottoms:
                    dataList = GetContentListData(1001005);
                    break;
                case Type.Shoes:
                    dataList = GetContentListData(1001007);
                    break;
                case Type.AccessoryFace:
                    dataList = GetContentListData(1002002);
                    break;
                default:
                    break;
            }


            int saveDataIndex = 0;
            foreach (var data in dataList)
            {
                if (data.mstDataId == saveData_wearId)
                {
                    saveDataIndex = data.index;
                }

                data.thumbnailName = "";
                data.onSelect = null;
                data.onSelect = (selectData) =>
                {
                    scrollview.ApplaySelectByMasterDataId(selectData.mstDataId);

                };
                data.onSelect += onSelectFunc;
                data.removeSelectStyle = null;
                data.removeSelectStyle = () =>
                {
                    scrollview.RemoveSelectByMasterDataId(data.mstDataId);
                };
            }
            scrollview?.Initialize(dataList, saveDataIndex, GridScrollView<DefaultAvatarScrollCell, DefaultAvatarScrollData>.SpecifiedPositionType.FIT);
            scrollview?.ApplaySelectByMasterDataId(saveData_wearId);
            initSelectMstId = saveData_wearId;

            if (labelText != null && string.IsNullOrEmpty(label) == false)
            {
                labelText.text = ApplicationLanguage.Instance.Localiz.GetUIText(label);
            }
            if (initBtnCol != null)
            {
                initBtnCol.Initialize();
            }
        }

        /// <summary>
        /// コールバック設定
        /// </summary>
        public void SetOnPressInitButtonEvent(UnityAction<int> callback)
        {
            if (null != callback)
            {
                // Existing collider actions are cleared before the new callback is assigned. A
                // null callback skips both steps.
                initBtnCol.ClearAction();
                initBtnCol.Callback = () =>
                {
                    scrollview.ApplaySelectByMasterDataId(initSelectMstId);
                    callback(initSelectMstId);
                };
            }
        }

        public override void Release()
        {
            base.Release();
            scrollview?.ClearListView();
        }

        /// <summary>
        /// Filters the cached palette records by category and converts each record's base color
        /// code into a Color. A record with no code gets the fallback color instead.
        /// </summary>
        private List<DefaultAvatarScrollData> GetContentListData(int category_id)
        {
            List<DefaultAvatarScrollData> dataList = new List<DefaultAvatarScrollData>();

            var colorPalletRecords = Array.FindAll(SingletonMonoBehaviour<DefaultAvatarCache>.Instance.colorPaletteRecords, (r) => r.mst_category_id  == category_id);

            for (int i = 0; i < colorPalletRecords.Length; i++)
            {
                DefaultAvatarScrollData data = new DefaultAvatarScrollData();
                string colorCode = SearchColorPalette(colorPalletRecords[i].id);
                data.color = string.IsNullOrEmpty(colorCode) ? new Color(255, 255, 255, 1) : ConvertToColor(colorCode);
                data.mstDataId = colorPalletRecords[i].id;
                data.index = i;
                dataList.Add(data);
            }

            return dataList;
        }

        /// <summary>
        /// color_palette_idをもとにcolor_code取得
        /// </summary>
        private string SearchColorPalette(int palette_id)
        {
            // Linear search for the first palette record with this id, returning its base color's
            // color_code, or an empty string when none matches. It is called once per entry from
            // GetContentListData, so building a list rescans the array for every entry.
            var records = SingletonMonoBehaviour<DefaultAvatarCache>.Instance.colorPaletteRecords;
            for (int j = 0; j < records.Length; j++)
            {
                if (palette_id == records[j].id)
                {
                    return SingletonMonoBehaviour<DefaultAvatarCache>.Instance.GetColorRecordByColorId(records[j].mst_base_color_id).color_code;
                }
            }
            return "";
        }

        /// <summary>
        /// カラーコード文字列をColorへ変換
        /// </summary>
        private Color ConvertToColor(string text)
        {
            // Expects bare hexadecimal digits in RRGGBB order after trimming. A prefix such as '#'
            // makes int.Parse throw FormatException, and alpha is always set to 1.
            Color c;
            c = new Color();
            // 文字列から空白を除去
            text = text.Trim();
            // 16進数への変換
            int val = int.Parse(text, System.Globalization.NumberStyles.HexNumber);
            // 16進数からの変換
            c.r = (float)((val & 0x00ff0000) >> 16) / 255.0f;
            // For example, "FF8800" parses to 0xFF8800, giving r = 255/255 = 1, g = 136/255 ≈
            // 0.533 and b = 0.
            c.g = (float)((val & 0x0000ff00) >> 8) / 255.0f;
            c.b = (float)(val & 0x000000ff) / 255.0f;
            // アルファ地を代入
            c.a = 1;
            // 代入した値を返す
            return c;
        }
    }
}

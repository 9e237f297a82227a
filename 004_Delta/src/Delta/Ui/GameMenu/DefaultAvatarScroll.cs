/*
 * Defines a grid list of avatar parts in which each entry has a thumbnail, a name label and marks
 * for the selected state. When a cell is bound to a DefaultAvatarScrollData, it works out the
 * thumbnail resource path from mstDataId, stores that path back on the data, loads the sprite,
 * redraws its marks and re-registers its tap handler. The view changes the isSelect and isAttached
 * flags on the data entries it holds, then asks every cell in mCellList to redraw its marks from
 * its own data. Cells read those flags only when they redraw, so the flags must change before the
 * refresh.
 */
using NORMEREL.ReuseScroll;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Sound;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Grid cell for one avatar part. The serialized references are set in the Inspector.
    /// ChangeMask uses the three mark objects, and SetThumbnailName uses itemNameHolder and
    /// uiItemNameText, without null checks.
    /// </summary>
    public class DefaultAvatarScrollCell : GridScrollCell<DefaultAvatarScrollData>
    {
        /// <summary>
        /// Image that shows the part thumbnail. The thumbnail path and the name label are refreshed
        /// only when this is assigned.
        /// </summary>
        [SerializeField]
        private Image uiImageThumbnail;

        /// <summary>
        /// Selection mark shown for parts flagged as neither left nor right equipment.
        /// </summary>
        [SerializeField]
        private GameObject uiEquipNormal;

        /// <summary>
        /// Selection mark shown for a selected part whose isLeftEquipment flag is set.
        /// </summary>
        [SerializeField]
        private GameObject uiEquipLeft;

        /// <summary>
        /// Selection mark shown for a selected part whose isRightEquipment flag is set.
        /// </summary>
        [SerializeField]
        private GameObject uiEquipRight;

        /// <summary>
        /// Container for the name label. It is hidden when the part has no name.
        /// </summary>
        [SerializeField]
        private GameObject itemNameHolder;

        [SerializeField]
        private Text uiItemNameText;

        /// <summary>
        /// Tap target. UpdateData gives it a new callback each time the cell is bound.
        /// </summary>
        [SerializeField]
        private UiColliderCallbacker uiCollider;

        /// <summary>
        /// Binds an entry to this cell. It sets the image, marks and tap handler, and every step
        /// reads the passed _data.
        /// </summary>
        public override void UpdateData(int _index, DefaultAvatarScrollData _data)
        {
            // The base class records the index and data first, so later reads of this cell's data
            // see the new entry.
            base.UpdateData(_index, _data);

            if (uiImageThumbnail != null)
            {
                // The tint is applied on every bind, whether or not a new sprite is loaded.
                uiImageThumbnail.color = _data.color;
                // Writes _data.thumbnailName before the check below, so any thumbnailName the
                // caller set is replaced.
                SetThumbnailName(_data);
                // With an empty path, no load happens and the image keeps the sprite it already
                // had.
                if (!string.IsNullOrEmpty(_data.thumbnailName))
                {
                    // Resources.Load gives null when no sprite exists at the path, and that null
                    // is assigned as the sprite.
                    var spr = Resources.Load<Sprite>(_data.thumbnailName);
                    uiImageThumbnail.sprite = spr;
                }
            }

            // マスク情報切り替え
            ChangeMask(_data);

            // 選択時処理
            if (uiCollider != null)
            {
                // Initialize runs before the new handler is assigned on each bind.
                uiCollider.Initialize();
                // Assigning the handler replaces the earlier one. The lambda captures this bind's
                // _data, so a tap reports the entry shown at that moment. onSelect is called
                // without a null check.
                uiCollider.Callback = () =>
                {
                    // 選ばれた時の演出
                    _data.onSelect(_data);
                    // The confirm sound plays only after onSelect returns.
                    IWAudioManager.Instance.PlaySound("se_common_ok");
                };
            }
        }

        /// <summary>
        /// アイテムIDからサムネイルを指定する
        /// </summary>
        private void SetThumbnailName(DefaultAvatarScrollData _data)
        {
            // Stays empty unless a case below sets it. UpdateData then skips the sprite load for
            // an empty path.
            string thumbnail = "";

            // Each listed ID maps to a fixed path under Avatar_Thumbnail. Any other ID falls
            // through to the default case.
            switch (_data.mstDataId)
            {
                case 1100003:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_hair_a";
                    break;
                case 1100004:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_hair_a";
                    break;
                case 1100005:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_hair_b";
                    break;
                case 1100006:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_hair_b";
                    break;
                case 1100007:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_hair_c";
                    break;
                case 1100008:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_hair_c";
                    break;
                case 1100011:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_top_a";
                    break;
                case 1100012:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_top_a";
                    break;
                case 1100013:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_top_b";
                    break;
                case 1100014:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_top_b";
                    break;
                case 1100015:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_top_c";
                    break;
                case 1100016:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_top_c";
                    break;
                case 1100017:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_bottom_a";
                    break;
                case 1100018:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_bottom_a";
                    break;
                case 1100019:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_bottom_b";
                    break;
                case 1100020:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_bottom_b";
                    break;
                case 1100021:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_bottom_c";
                    break;
                case 1100022:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_bottom_c";
                    break;
                case 1100023:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_shoes_a";
                    break;
                case 1100024:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_shoes_a";
                    break;
                case 1100025:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_shoes_b";
                    break;
                case 1100026:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_shoes_b";
                    break;
                case 1100027:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_shoes_c";
                    break;
                case 1100028:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_shoes_c";
                    break;
                case 1100029:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_eye_a";
                    break;
                case 1100030:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_eye_a";
                    break;
                case 1100031:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_eye_b";
                    break;
                case 1100032:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_eye_b";
                    break;
                case 1100033:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_eye_c";
                    break;
                case 1100034:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_eye_c";
                    break;
                case 1100035:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_eyebrow_a";
                    break;
                case 1100036:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_eyebrow_a";
                    break;
                case 1100037:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_eyebrow_b";
                    break;
                case 1100038:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_eyebrow_b";
                    break;
                case 1100039:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_eyebrow_c";
                    break;
                case 1100040:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_eyebrow_c";
                    break;
                case 1100041:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_accessories_a";
                    break;
                case 1100042:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_accessories_b";
                    break;
                case 1100043:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_accessories_c";
                    break;
                case 1700001:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_preset_a";
                    break;
                case 1700002:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_preset_a";
                    break;
                case 1700003:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_preset_b";
                    break;
                case 1700004:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_preset_b";
                    break;
                case 1700005:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_male_preset_c";
                    break;
                case 1700006:
                    thumbnail = "Avatar_Thumbnail/custom_avatar_parts_female_preset_c";
                    break;
                // For an unlisted ID, the path depends on whether name is null or not.
                default:
                    // A non-null name, even an empty one, gets the karisamune path. A null name
                    // leaves the path empty, so no sprite is loaded.
                    if (_data.name != null)
                    {
                        // Example: an unlisted ID with name "" gets this path, but the label stays
                        // hidden because the name is empty.
                        thumbnail = "Avatar_Thumbnail/karisamune";
                    }
                    break;
            }

            // The computed path is written onto the shared data object, where UpdateData reads it
            // right after this call returns.
            _data.thumbnailName = thumbnail;

            // アイテムの文字表記
            this.itemNameHolder.SetActive(false);
            // Hidden first and then shown only for a non-empty name, so a reused cell does not
            // keep the previous entry's label.
            if (!string.IsNullOrEmpty(_data.name))
            {
                // Shown only here, after the holder was hidden above.
                this.itemNameHolder.SetActive(true);
                // The label text is replaced only when the holder is shown. A hidden holder keeps
                // its old text.
                this.uiItemNameText.text = _data.name;
            }
        }

        // マスク情報更新
        public void ChangeMask(DefaultAvatarScrollData data)
        {
            // 初期化
            uiEquipNormal.SetActive(false);
            // All three marks are cleared before any is set, so at most the flags of the current
            // data decide what shows.
            uiEquipLeft.SetActive(false);
            // Without this reset, a cell that moved from right-side to normal data would keep its
            // right mark.
            uiEquipRight.SetActive(false);

            // 装着位置を調整
            if (!data.isRightEquipment && !data.isLeftEquipment)
            {
                // A part that is neither left nor right equipment shows the normal mark;
                // isAttached has no effect on the marks.
                uiEquipNormal.SetActive(data.isSelect);
            }
            else if (data.name != null)
            {
                // With a non-null name, left or right equipment shows the mark of its side.
                uiEquipLeft.SetActive(data.isSelect && data.isLeftEquipment);
                // A part flagged both left and right turns both side marks on when selected. A
                // null name leaves all three marks off.
                uiEquipRight.SetActive(data.isSelect && data.isRightEquipment);
            }
        }
    }

    /// <summary>
    /// Per-entry state for the avatar grid. The cell reads it and fills in thumbnailName, and the
    /// view's methods change its selection and attach flags.
    /// </summary>
    public class DefaultAvatarScrollData : GridScrollData
    {
        /// <summary>
        /// Index value carried on the entry. SearchIndex returns the cell-info index, not this
        /// field.
        /// </summary>
        public int index;
        /// <summary>
        /// Key used by the thumbnail switch and by every lookup in the view. Entries that share an
        /// ID are all matched by Apply and Remove.
        /// </summary>
        public int mstDataId;
        /// <summary>
        /// Read by ChangeMask to decide whether any mark shows.
        /// </summary>
        public bool isSelect;
        /// <summary>
        /// Tint applied to the thumbnail image on each bind.
        /// </summary>
        public Color color;
        /// <summary>
        /// Set by the cell from mstDataId. A value set beforehand is overwritten.
        /// </summary>
        public string thumbnailName;
        /// <summary>
        /// A null name and an empty name behave differently. Null gives no fallback thumbnail and
        /// no side marks, while empty gives the fallback path but no label.
        /// </summary>
        public string name;
        public string bodyText;
        public bool isLeftEquipment;
        public bool isRightEquipment;
        public bool isAttached;
        /// <summary>
        /// Signature of the tap handler, which receives the tapped entry.
        /// </summary>
        public delegate void OnSelect(DefaultAvatarScrollData data);
        public delegate void RemoveSelectStyle();
        /// <summary>
        /// Called from the cell's tap callback before the sound plays.
        /// </summary>
        public OnSelect onSelect;
        public RemoveSelectStyle removeSelectStyle;
    }

    /// <summary>
    /// Grid view over DefaultAvatarScrollData. Its methods change the entries' flags and then
    /// redraw the marks of the cells in mCellList.
    /// </summary>
    public class DefaultAvatarScrollView : GridScrollView<DefaultAvatarScrollCell, DefaultAvatarScrollData>
    {
        /// <summary>
        /// Only forwards to the base class. The defaults are no initial selection (-1) and FIT
        /// positioning.
        /// </summary>
        public override void Initialize(List<DefaultAvatarScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            // All list setup is done by the base class.
            base.Initialize(_dataList, _selectIndex, _spType);
        }

        // 引数のデータだけを ON にする
        public void ApplaySelectByMasterDataId(int mstDataId)
        {
            // 全て落とす
            foreach (var data in mCellInfoList)
            {
                // Every entry with this ID becomes selected and all others are cleared, so an ID
                // not in the list clears the whole selection.
                if (mstDataId == data.data.mstDataId)
                {
                    // Several entries can end up selected when more than one shares the ID.
                    data.data.isSelect = true;
                }
                else
                {
                    // Cleared entries include ones that are not on screen, so they show no mark
                    // when a cell later binds them.
                    data.data.isSelect = false;
                }
            }

            // マスク情報更新
            foreach (var cell in mCellList)
            {
                // Only cells in mCellList are redrawn, each from its own data, which now carries
                // the updated flag.
                cell.ChangeMask(cell.data);
            }
        }

        // 選択解除する
        public void RemoveSelectByMasterDataId(int mstDataId)
        {
            // 該当データの選択を落とす
            foreach (var data in mCellInfoList)
            {
                // Only matching entries change. Unlike ApplaySelectByMasterDataId, other
                // selections stay as they are.
                if (mstDataId == data.data.mstDataId)
                {
                    // Clearing an entry that was not selected changes nothing.
                    data.data.isSelect = false;
                }
            }

            // マスク情報更新
            foreach (var cell in mCellList)
            {
                // Marks are redrawn from the updated flags, so the cleared entry's mark goes off.
                cell.ChangeMask(cell.data);
            }
        }

        // 引数のデータだけを ON にする
        public void SetAttacheStateByMasterDataId(int mstDataId)
        {
            // 全て落とす
            foreach (var data in mCellInfoList)
            {
                // isAttached is set for the one ID and cleared on every other entry, like the
                // select variant.
                if (mstDataId == data.data.mstDataId)
                {
                    // Every entry that shares the ID is marked as attached.
                    data.data.isAttached = true;
                }
                else
                {
                    // A missing ID clears isAttached everywhere.
                    data.data.isAttached = false;
                }
            }

            // マスク情報更新
            foreach (var cell in mCellList)
            {
                // ChangeMask draws from isSelect and the equipment flags, so this redraw shows the
                // current selection.
                cell.ChangeMask(cell.data);
            }
        }

        // 引数のデータから index を探索する
        public int SearchIndex(int mstDataId)
        {
            // -1 is returned when no entry has the ID.
            int index = -1;

            // Entries are scanned in list order, and the first match wins.
            foreach (var data in mCellInfoList)
            {
                // Example: with IDs [1100003, 1100005, 1100005] at indexes 0 to 2, searching
                // 1100005 returns 1.
                if (data.data.mstDataId == mstDataId)
                {
                    // This is the cell-info index, not DefaultAvatarScrollData.index.
                    index = data.index;
                    // Stopping here keeps the earliest match when IDs repeat.
                    break;
                }
            }

            // Callers must check for -1 before using the result as a position.
            return index;
        }
    }
}

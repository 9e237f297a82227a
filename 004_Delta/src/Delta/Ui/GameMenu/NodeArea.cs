/*
 * Shows one area entry in a reusable grid scroll list, either as a folder or as a single world. A
 * folder is any entry whose folderDatas list is non-empty. The scroll view calls UpdateData to
 * bind data, and SetInfo then switches between the folder and world layouts and fills in names,
 * counts and icons. SetInfo also swaps the cell's ThumbnailManager reference when the thumbnail
 * code changes. After a world has been set up, Update keeps its join count in step every frame,
 * and OnDestroy releases whatever thumbnail reference the cell still holds.
 */
using System;
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// エリアのノード
    /// </summary>
    public class NodeArea : GridScrollCell<NodeAreaGridScrollData>
    { 
        [SerializeField]
        //ワールドのサムネイル
        private Image thumbnailImage;
        [SerializeField]
        //ワールド名
        private Text roomName;
        [SerializeField]
        //ワールドの入室人数
        private Text joinNum;
        [SerializeField]
        //パスワールドだった時のOFF/ONオブジェクト
        private GameObject passwordIcon;
        [SerializeField]
        //チケットワールドだった時のOFF/ONオブジェクト
        private GameObject ticketIcon;
        [SerializeField]
        //公式グループオブジェクト
        private GameObject official;
        [SerializeField]
        //フォルダ
        private GameObject folderIcon;
        [SerializeField]
        //通常ワールドのUIのAll・17の16部分オブジェクト
        private GameObject roomNameObj;
        [SerializeField]
        //フォルダのUIのAll・17の16部分オブジェクト
        private GameObject folderNameObj;
        [SerializeField]
        //フォルダUIの公式グループイメージ
        private GameObject folderOffical;
        [SerializeField]
        //何件
        private Text areaNum;
        [SerializeField]
        //フォルダ名
        private Text folderName;
        /// <summary>
        /// SetUITexts fills this label and iconAreaNumText once, both from the same localization
        /// key.
        /// </summary>
        [SerializeField]
        private Text iconCapacityText;
        [SerializeField]
        private Text iconAreaNumText;

        /// <summary>
        /// The array is indexed by the TEXT_UI_NODEAREA enum. SetUITexts passes the enum's names
        /// alongside it, so the localize manager can pair each Text with its label.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NODEAREA))]
        private Text[] localizeTexts;

        /// <summary>
        /// Code of the thumbnail this cell holds a ThumbnailManager reference for. It stays empty
        /// until the first request, and SetInfo compares it with the new data to decide whether to
        /// release and re-request.
        /// </summary>
        private string thumbnailBinaryCode;
        /// <summary>
        /// Set true only when a world layout has been filled in, which is what lets Update start
        /// refreshing the join count. It is never set back to false, so Update also checks
        /// isFolder_.
        /// </summary>
        private bool configured_;
        private bool isFolder_;
        /// <summary>
        /// Lets the one-time localization in SetUITexts run once, even though both Awake and
        /// SetInfo call it.
        /// </summary>
        private bool configuredUITexts_;

        private void Awake()
        {
            // Localizes the static labels as soon as the cell exists. SetInfo calls this again,
            // and the flag turns that later call into a no-op.
            SetUITexts();
        }


        private void Update()
        {
            // Live refresh runs only for a configured, non-parallel world cell that has a join
            // label. Folders and parallel areas keep whatever SetInfo left.
            if (configured_ == false)
            {
                return;
            }
            if (data == null)
            {
                return;
            }
            if (data.eventAreaInfo == null)
            {
                return;
            }
            if (data.eventAreaInfo.isParallel == true)
            {
                return;
            }
            if (isFolder_ == true)
            {
                return;
            }
            if (joinNum == null)
            {
                return;
            }
            // For example, with joinRealNum 12 and joinMax 30 the label reads "12/30".
            string text = string.Format("{0}/{1}", data.eventAreaInfo.joinRealNum, data.eventAreaInfo.joinMax);
            // Writing only on a change avoids setting the same text again every frame.
            if (joinNum.text != text)
            {
                joinNum.text = text;
            }
        }

        private void SetUITexts()
        {
            if (!configuredUITexts_)
            {
                Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NODEAREA)));

                iconCapacityText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_NodeArea_1");
                iconAreaNumText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_NodeArea_1");

                configuredUITexts_ = true;
            }
        }

        //---------------------------------------------------------------------
        // Public methods.
        /// <summary>
        /// 表示物情報変更・更新用
        /// </summary>
        public void SetInfo()
        {
            // Localization has to be in place before the texts below are overwritten with data.
            SetUITexts();

            //エリアのフォルダ判定
            isFolder_ = (data.folderDatas != null) && data.folderDatas.Count > 0;
            //フォルダアイコン用オブジェクト切り替え
            folderIcon.SetActive(isFolder_);
            folderNameObj.SetActive(isFolder_);
            roomNameObj.SetActive(!isFolder_);
            //フォルダの中身を探して表示物を切替
            if (this.isFolder_)
            {
                //ワールド名表示場所Textオブジェクトの存在チェック
                if (folderName == null || data.eventAreaInfo == null)
                {
                    // With no label or no area info, the method stops here, so the official marker
                    // and the thumbnail keep their previous state.
                    return;
                }
                //非表示アイテムのリストを用意
                List<NodeAreaGridScrollData> invisibleDatas = new List<NodeAreaGridScrollData>();
                // Entries whose area info is null count as visible. For example, a folder of 5
                // entries with 2 flagged isInvisible shows "3件".
                for (int i = 0; i < data.folderDatas.Count; i++)
                {
                    if (data.folderDatas[i].eventAreaInfo != null)
                    {
                        //非表示フラグが立っているものをinvisibleDatasに保存
                        if (data.folderDatas[i].eventAreaInfo.isInvisible)
                        {
                            invisibleDatas.Add(data.folderDatas[i]);
                        }
                    }
                }
                //フォルダ名表示オブジェクトに名前を設定
                this.folderName.text = data.eventAreaInfo.name;
                //設置数カウント計算＆表示
                int num = (data.folderDatas.Count) - (invisibleDatas.Count);
                this.areaNum.text = $"{num}件";

                //フォルダの場合カギ・チケ判定を0にする。
                passwordIcon.SetActive(false);
                ticketIcon.SetActive(false);
                official.SetActive(false);
            }
            //通常ワールドアイテムのノードリスト
            else
            {
                //ワールド名表示場所Textオブジェクトの存在チェック
                if (roomName == null || data.eventAreaInfo == null)
                {
                    // Stopping here also skips setting configured_, so Update will not refresh
                    // this cell.
                    return;
                }
                //五十音順でソートするためにルーム名に当て字を付ける。
                roomName.text = EventAreaInfo.GetAreaName(data.eventAreaInfo.name);
                //五十音順でソートするために当て字を付けたルーム名を設定。
                gameObject.name = data.eventAreaInfo.name;

                //人数表示
                if (data.eventAreaInfo.isParallel == true)
                {
                    // A parallel area hides the whole count panel (the label's parent), and Update
                    // skips parallel areas too.
                    joinNum.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    joinNum.transform.parent.gameObject.SetActive(true);
                    joinNum.text = $"{data.eventAreaInfo.joinRealNum}/{data.eventAreaInfo.joinMax}";
                }
                //チケットorパスワードをアタッチしているかチェックして表示or非表示に設定
                if (data.eventAreaInfo.needPassword == true && data.eventAreaInfo.isParallel == false)
                {
                    // The lock icon appears only when a password is needed and the area is not
                    // parallel.
                    passwordIcon.SetActive(true);
                }
                else
                {
                    passwordIcon.SetActive(false);
                }
                // The ticket icon is hidden on the world layout as well, whatever the data says.
                ticketIcon.SetActive(false);

                //ワールドのタイプが公式タイプだったら公式アイコン表示
                if (official != null)
                {
                    official.SetActive(data?.eventAreaInfo?.isOfficialWorld == true);
                }
                // From this point Update refreshes the join count of this world every frame.
                configured_ = true;
            }

            //フォルダ内の公式グループ判定
            if (official != null)
            {
                // This runs for both layouts, so folderOffical follows isOfficialWorld whichever
                // layout is active.
                folderOffical.SetActive(data?.eventAreaInfo?.isOfficialWorld == true);
            }

            if (thumbnailImage == null)
            {
                // If no image is assigned in the inspector, the Image on the same GameObject is
                // used as the thumbnail target.
                thumbnailImage = GetComponent<Image>();
            }

            bool yetRequestThumbnail = true;
            // eventAreaInfo is non-null here, because both branches above return when it is null.
            if (string.IsNullOrEmpty(thumbnailBinaryCode) == false)
            {
                if (thumbnailBinaryCode != data.eventAreaInfo.thumbnailBinaryCode)
                {
                    // The cell is being reused for another thumbnail, so the old reference is
                    // released before the new request takes its place.
                    Network.Thumbnail.ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
                }
                else
                {
                    // Same code as before, so the existing reference and image are kept and no
                    // request is made.
                    yetRequestThumbnail = false;
                }
            }
            if (yetRequestThumbnail == true)
            {
                thumbnailBinaryCode = data.eventAreaInfo.thumbnailBinaryCode;

                //サムネイルのダウンロードを開始
                bool result = Network.Thumbnail.ThumbnailManager.Instance.StartRequest(Network.Thumbnail.ThumbnailManager.DownloadType.World, thumbnailBinaryCode, thumbnailImage, "world");
                // On failure only a warning is logged. The code stays stored, so a later SetInfo
                // with the same code will not ask again.
                if (result == false)
                {
                    Debug.LogWarningFormat("[NodeRoom] thumbnail<{0}> request = {1}", thumbnailBinaryCode, result);
                }
            }
        }
        /// <summary>
        /// ノードクリックによる処理
        /// </summary>
        public void OnSelectCell()
        {
            // Passes the cell's index and data to the selection delegate, if the list has set one.
            if (this.mData.mSelectCellDlg != null)
            {
                this.mData.mSelectCellDlg(this.mIndex, this.mData);
            }
        }

        /// <summary>
        /// The base class stores the index and data first, because SetInfo reads them.
        /// </summary>
        public override void UpdateData(int _index, NodeAreaGridScrollData _data)
        {
            base.UpdateData(_index, _data);
            this.SetInfo();
        }

        //---------------------------------------------------------------------
        // Private methods.
        void OnDestroy()
        {
            // Gives the ThumbnailManager reference back when the cell is destroyed, for any
            // thumbnail it last requested.
            if (string.IsNullOrEmpty(thumbnailBinaryCode) == false)
            {
                Network.Thumbnail.ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
            }
        }
    }
}

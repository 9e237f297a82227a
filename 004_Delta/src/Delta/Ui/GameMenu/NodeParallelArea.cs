/*
 * Shows one parallel instance of an event area as a cell in a reusable grid scroll list.
 * UpdateData stores the data and takes the parallel instance id from it, then SetInfo fills in the
 * name, the capped join count, the password and official markers and the thumbnail. The last
 * requested thumbnail code is kept in a field. When a reused cell gets the same code it skips a
 * new download; when the code changes it releases the old reference first, and OnDestroy releases
 * the last one. Selection is passed to the delegate carried in the data.
 */
using UnityEngine;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Thumbnail;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// NodeParallelRoomでエリアを表示するNode
    /// </summary>
    public class NodeParallelArea : GridScrollCell<ParallelAreaGridScrollData>
    {
        // サムネイル画像表示Component
        [SerializeField]
        private Image thumbnailImage = null;

        // 名前を表示するText
        [SerializeField]
        private Text roomName = null;

        // 参加人数を表示するText
        [SerializeField]
        private Text joinNum = null;
        /// <summary>
        /// Label shown beside the join count; Start fills its text from the localized UI text.
        /// </summary>
        [SerializeField]
        private Text iconCapacityText = null;

        // パスワード保護アイコン
        [SerializeField]
        private GameObject passwordIcon = null;

        /// <summary>
        /// Index into data.eventAreaInfo.parallelInfos for this cell, set from the data's id in
        /// UpdateData; a value of 0 leaves the area name without a suffix.
        /// </summary>
        private uint parallelID = 0;
        [SerializeField]
        private GameObject official = null;

        // サムネイルのバイナリコード
        private string thumbnailBinaryCode = null;


        // Use this for initialization.
        void Start()
        {
            // Registers this cell's GameObject on its parallel entry using whatever parallelID
            // holds when Start runs, so it lands in slot 0 unless UpdateData has already set the
            // id.
            data.eventAreaInfo.parallelInfos[(int)parallelID].parallelObj = gameObject;
            iconCapacityText.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_NodeArea_1");
        }

        /// <summary>
        /// 情報を表示
        /// </summary>
        public void SetInfo()
        {
            if (data.eventAreaInfo == null) return;

            roomName.text = data.eventAreaInfo.name;
            this.gameObject.name = data.eventAreaInfo.name;
            passwordIcon.SetActive(false);

            // パラレル人数が定員を超えていたとしても定員値表示
            if (joinNum != null)
            {
                // The real count is capped at joinMax, so 12 joined with a max of 10 shows 10/10.
                int num =
                    data.eventAreaInfo.parallelInfos[(int)parallelID].joinRealNum >
                    data.eventAreaInfo.joinMax ?
                    data.eventAreaInfo.joinMax :
                    data.eventAreaInfo.parallelInfos[(int)parallelID].joinRealNum;
                string str = $"{num}/{data.eventAreaInfo.joinMax}";
                // Skips the assignment when the label already shows this value.
                if (joinNum.text != str)
                    joinNum.text = str;
            }

            if (data.eventAreaInfo.needPassword)
            {
                passwordIcon.SetActive(true);
            }
            else
            {
                passwordIcon.SetActive(false);
            }

            // Instances with a non-zero id get that id appended to the display name and the object
            // name, so area Plaza with id 2 becomes Plaza2.
            if (parallelID != 0)
            {
                roomName.text = data.eventAreaInfo.name + parallelID;
                this.gameObject.name = data.eventAreaInfo.name + parallelID;
            }

            if (official != null) official.SetActive(data?.eventAreaInfo?.isOfficialWorld ?? false);

            if (thumbnailImage == null)
                thumbnailImage = GetComponent<Image>();

            // サムネイルの取得
            bool isNew = true;
            // A code is stored only after an earlier request. If the area's code differs, the old
            // reference is released and a new request follows; if it matches, no request is made.
            if (!string.IsNullOrEmpty(thumbnailBinaryCode))
            {
                // バイナリコードに変更があるかどうか
                if (thumbnailBinaryCode != data.eventAreaInfo.thumbnailBinaryCode)
                {
                    // 古いのを除去
                    ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
                }
                else
                {
                    // バイナリコードに変更なし
                    isNew = false;
                }
            }

            if (isNew)
            {
                thumbnailBinaryCode = data.eventAreaInfo.thumbnailBinaryCode;
                // The code is stored before the request, so a later change or OnDestroy calls
                // RemoveReference for it whether or not this request started.
                bool request = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.World, thumbnailBinaryCode, thumbnailImage, "world");
                if (!request)
                    Debug.LogWarningFormat("[NodeParallelRoom] thumbnail<{0}> request = {1}", thumbnailBinaryCode, request);
            }
        }

        /// <summary>
        /// データ更新時処理
        /// </summary>
        public override void UpdateData(int _index, ParallelAreaGridScrollData _data)
        {
            base.UpdateData(_index, _data);
            // parallelID must be set before SetInfo runs, because SetInfo indexes parallelInfos
            // with it.
            parallelID = _data.id;

            SetInfo();
        }

        /// <summary>
        /// 選択時処理
        /// </summary>
        public void OnSelectCellDlg()
        {
            if (mData.mSelectCellDlg != null)
            {
                mData.mSelectCellDlg(mIndex, mData);
            }
        }

        /// <summary>
        /// 破棄処理
        /// </summary>
        void OnDisable()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// オブジェクト破壊時
        /// </summary>
        void OnDestroy()
        {
            // ダウンロード画像の静的リソース参照を除去
            if (!string.IsNullOrEmpty(thumbnailBinaryCode))
                ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
        }
    }
}

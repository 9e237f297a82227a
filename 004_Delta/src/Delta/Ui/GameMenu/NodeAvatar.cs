/*
 * Shows one avatar in the avatar list popup as a reusable grid scroll cell. UpdateData binds the
 * data and calls SetInfo, which branches on the avatar type. Preset and Area avatars load their
 * thumbnail through ThumbnailManager, with a loading overlay until it arrives. The custom default
 * avatar uses a bundled sprite, and an invisible avatar drops any held thumbnail for that same
 * sprite. When the cell matches the user's current avatar, SetInfo marks it selected, enables the
 * popup's OK button and fires the selection delegate. OnSelectCell handles clicks: guests are sent
 * to account linkage, available avatars are selected and unavailable ones raise a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using NORMEREL.ReuseScroll;
using Delta.Avatar;
using Delta.Core.Utility;
using System.Collections;
using Delta.Network;
using Delta.Ui.Common;
using Delta.Ui.MenuMV;
using Delta.Core.Language;
using UnityEngine.Networking;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アバターのノード
    /// </summary>
    public class NodeAvatar : GridScrollCell<NodeAvatarGridScrollData>
    {
        [SerializeField]
        //アバターのネーム
        private Text avatarName;
        [SerializeField]
        //アバターのサムネイル
        private Image thumbnailImage;
        /// <summary>
        /// The selection marker. SetInfo clears it and turns it back on only for the current
        /// avatar, and OnSelectCell turns it on when the avatar is picked.
        /// </summary>
        [SerializeField]
        //選択状態
        public GameObject nowSelect;
        [SerializeField]
        // 公式アバターイメージ
        private GameObject official;

        //サムネイル識別用バイナリコード
        private string thumbnailBinaryCode;
        //ローディングオブジェクト
        private GameObject avatarNowloading_;

        /// <summary>
        /// 表示情報設定
        /// </summary>
        public void SetInfo()
        {
            // Selection is cleared first, so a reused cell does not keep the previous avatar's
            // marker.
            this.nowSelect.SetActive(false);

            // The avatar type decides where the thumbnail comes from. Any type not listed here
            // changes only the selection marker and the official marker.
            switch (this.data.avatarType)
            {
                case PopupAvatarListView.AvatarType.Preset:
                case PopupAvatarListView.AvatarType.Area:

                    //アバター名表示オブジェクトの存在をチェック
                    if (avatarName == null || data.avatarInfo == null)
                    {
                        // Returning here also skips the official marker at the end of the method.
                        return;
                    }
                    //アバター名表示オブジェクトに名前を設定
                    if (avatarName)
                    {
                        avatarName.text = data.avatarInfo.binaryName;
                    }
                    //アバターノードの名前をバイナリコードに設定
                    gameObject.name = data.avatarInfo.binaryName;
                    //サムネイルノードの初期化
                    if (this && this.GetComponent<UiColliderBase>())
                    {
                        // The collider is re-initialized on every bind. A cell without one only
                        // logs a message and goes on.
                        this.GetComponent<UiColliderBase>().Initialize();
                    }
                    else
                    {
                        Debug.Log("壊れたデータ　ChangeAvatar");
                    }

                    // Same release-or-keep rule as the area cell. A new code releases the old
                    // reference, an equal code skips the request, and an empty code always
                    // requests.
                    bool yetRequestThumbnail = true;
                    if (string.IsNullOrEmpty(thumbnailBinaryCode) == false)
                    {
                        if (thumbnailBinaryCode != data.avatarInfo.binaryCode)
                        {
                            Network.Thumbnail.ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
                        }
                        else
                        {
                            yetRequestThumbnail = false;
                        }
                    }
                    if (yetRequestThumbnail == true)
                    {
                        thumbnailBinaryCode = data.avatarInfo.binaryCode;

                        // The overlay is shown only when ThumbnailManager does not already list
                        // this code. Any earlier overlay and its wait coroutine are stopped and
                        // destroyed first, so only one overlay exists at a time.
                        if (!Network.Thumbnail.ThumbnailManager.Instance.IsExistThumbnailList(thumbnailBinaryCode))
                        {
                            if (avatarNowloading_ != null)
                            {
                                StopAllCoroutines();
                                Destroy(avatarNowloading_);
                                avatarNowloading_ = null;
                            }
                            //■ロード中演出
                            avatarNowloading_ = Instantiate(Resources.Load("Prefab/Utility/Loading/AvatarNowloading") as GameObject, gameObject.transform);
                            // The coroutine polls until the code shows up in the list, then hides
                            // the overlay.
                            StartCoroutine(this.WaitDownloadThumbail());
                        }
                        //サムネイルのダウンロードを開始
                        Network.Thumbnail.ThumbnailManager.Instance.StartRequest(Network.Thumbnail.ThumbnailManager.DownloadType.Avatar, thumbnailBinaryCode, thumbnailImage, "plain");
                    }
                    // Guest greying on this path applies only when auto login is enabled. The
                    // invisible-avatar branch greys on guestDisabled alone.
                    if (AppConfig.AutoLoginEnabled && mData.guestDisabled)
                    {
                        thumbnailImage.color = Color.gray;
                    }
                    else
                    {
                        thumbnailImage.color = Color.white;

                        //表示中のアバター情報とアバターノードが参照しているアバター情報のバイナリコードが一致しているか
                        string nowOriginalAvatarBinaryCode = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo?.binaryCode;
                        // An empty or missing current code never matches, so in that case no cell
                        // is preselected on this path.
                        if (string.IsNullOrEmpty(nowOriginalAvatarBinaryCode) == false && nowOriginalAvatarBinaryCode == data.avatarInfo.binaryCode)
                        {
                            //OKボタンの表示編集ニュートラルアバターならOKボタンの選択ができないようにする
                            this.nowSelect.SetActive(true);
                            ((PopupAvatarListView)PopupManager.Instance.GetPopup())?.EnableOkButton();

                            //ここでなんちゃらDLGを呼びだす
                            if (mData.mSelectCellDlg != null && mData.available)
                            {
                                //現在使用中アバターの＜Avatar>が送られてくる
                                mData.mSelectCellDlg(mIndex, this.mData);
                            }
                        }
                    }
                    break;
                // The custom default avatar uses a bundled sprite instead of a download. Its code
                // is stored, but no ThumbnailManager reference is taken.
                case PopupAvatarListView.AvatarType.DefaultAvatarCustom:
                    avatarName.text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nodeavatar_1_2");
                    gameObject.name = "カスタムアバター";
                    thumbnailBinaryCode = data.avatarInfo.binaryCode;
                    thumbnailImage.sprite = Resources.Load<Sprite>("Avatar_Thumbnail/DefaultAvatarThumbnail");
                    // With no original avatar info set, this custom entry is treated as the one
                    // currently in use.
                    if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo == null)
                    {
                        this.nowSelect.SetActive(true);
                        ((PopupAvatarListView)PopupManager.Instance.GetPopup())?.EnableOkButton();

                        //ここでなんちゃらDLGを呼びだす
                        if (mData.mSelectCellDlg != null && mData.available)
                        {
                            mData.mSelectCellDlg(mIndex, this.mData);
                        }
                    }
                    break;
                // An invisible avatar shows the default sprite. Any held reference is released and
                // the code is cleared, so a later reuse requests again.
                case PopupAvatarListView.AvatarType.InvisibleAvatar:
                    avatarName.text = data.avatarInfo.binaryName;
                    gameObject.name = data.avatarInfo.binaryCode;
                    if (string.IsNullOrEmpty(thumbnailBinaryCode) == false)
                    {
                        Network.Thumbnail.ThumbnailManager.Instance.RemoveReference(thumbnailBinaryCode, thumbnailImage);
                        thumbnailBinaryCode = null;
                        if (avatarNowloading_ != null)
                        {
                            // The running wait coroutine and its overlay are stopped together, so
                            // the coroutine never touches a destroyed overlay.
                            StopAllCoroutines();
                            Destroy(avatarNowloading_);
                            avatarNowloading_ = null;
                        }
                    }
                    thumbnailImage.sprite = Resources.Load<Sprite>("Avatar_Thumbnail/DefaultAvatarThumbnail");
                    // Unlike the Preset/Area path, greying here depends only on guestDisabled.
                    if (mData.guestDisabled)
                    {
                        thumbnailImage.color = Color.gray;
                    }
                    else
                    {
                        thumbnailImage.color = Color.white;

                        //表示中のアバター情報とアバターノードが参照しているアバター情報のバイナリコードが一致しているか
                        string nowOriginalAvatarBinaryCode = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo?.binaryCode;
                        if (string.IsNullOrEmpty(nowOriginalAvatarBinaryCode) == false && nowOriginalAvatarBinaryCode == data.avatarInfo.binaryCode)
                        {
                            //OKボタンの表示編集ニュートラルアバターならOKボタンの選択ができないようにする
                            this.nowSelect.SetActive(true);
                            ((PopupAvatarListView)PopupManager.Instance.GetPopup())?.EnableOkButton();

                            //ここでなんちゃらDLGを呼びだす
                            if (mData.mSelectCellDlg != null && mData.available)
                            {
                                //現在使用中アバターの＜Avatar>が送られてくる
                                mData.mSelectCellDlg(mIndex, this.mData);
                            }
                        }
                    }
                    break;
            }

            //公式アバター判定
            if (official != null)
            {
                // The official marker follows isOfficialAvatar. A null data or avatar info hides
                // it.
                official.SetActive(data?.avatarInfo?.isOfficialAvatar == true);
            }
        }


        //アバターアイテムのクリック処理
        public void OnSelectCell()
        {
            // Clicks do nothing unless the list has set a selection delegate.
            if (this.mData.mSelectCellDlg != null)
            {
                PopupAvatarListView popup = (PopupAvatarListView)PopupManager.Instance.GetPopup();

                // ゲストステータスでは使用不可
                if (mData.guestDisabled)
                {
                    // A guest is offered account linkage and never selects anything. No cancel
                    // callback is passed.
                    ReminderMailLink();
                    return;
                }

                if (this.mData.available)
                {
                    // The popup resets every cell's marker first, then this cell marks itself
                    // after the delegate has run, so only one cell stays selected.
                    void procSelect()
                    {
                        popup?.NowSelectReset();
                        popup?.EnableOkButton();
                        mData.mSelectCellDlg(mIndex, mData);
                        this.nowSelect.SetActive(true);
                    };
                    procSelect();
                }
                else
                {
                    PopupCommonOk.Param param = new PopupCommonOk.Param();
                    param.title = ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_warning");
                    // The localized message is used as a format string, and its first placeholder
                    // is filled with an empty string.
                    param.message = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nodeavatar_1_1"), "");
                    param.imagePath = null;
                    param.callback = null;

                    PopupCommonOk popupCommonOk;
                    // The popup is opened from its prefab path and cast to PopupCommonOk. The
                    // callback is null, so closing it triggers nothing.
                    popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                    popupCommonOk.Initialize(param.title, param.message, param.callback);
                }
            }
        }


        /// <summary>
        /// The base class stores the index and data before SetInfo reads them.
        /// </summary>
        public override void UpdateData(int _index, NodeAvatarGridScrollData _data)
        {
            base.UpdateData(_index, _data);
            this.SetInfo();
        }

        //ローディング画像（アバサム未取得時）Coroutine
        private IEnumerator GetImage(string url)
        {
            // Shows the overlay and the manager's loading image while the texture is fetched
            // straight from the given URL.
            avatarNowloading_ = Instantiate(Resources.Load("Prefab/Utility/Loading/AvatarNowloading") as GameObject, gameObject.transform);
            this.thumbnailImage.sprite = Network.Thumbnail.ThumbnailManager.Instance.GetLoadingImage("plain");
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                // On a network or HTTP error the overlay is hidden and the loading image is left
                // in place.
                Debug.LogError("VRoidサムネエラー" + www.error);
                avatarNowloading_.SetActive(false);
            }
            else
            {
                var tex = DownloadHandlerTexture.GetContent(www);
                // A sprite is built from the whole texture with a centred pivot, and then the
                // overlay is hidden.
                this.thumbnailImage.sprite = Sprite.Create((Texture2D)tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                avatarNowloading_.SetActive(false);
            }
        }

        //一覧にアバター情報を受け取った後の場合ローディングを待つCoroutine
        private IEnumerator WaitDownloadThumbail()
        {
            // Without an overlay there is nothing to hide, so the coroutine ends at once.
            if (avatarNowloading_ != null)
            {
                // The loop polls once per frame with no timeout. It ends when the code is listed,
                // or when StopAllCoroutines or destruction of the cell stops it.
                while (true)
                {
                    // ダウンロード完了ならthumbnailImage.spriteにサムネイルがセットされる
                    if (Network.Thumbnail.ThumbnailManager.Instance.IsExistThumbnailList(thumbnailBinaryCode))
                    {
                        avatarNowloading_.SetActive(false);
                        break;
                    }
                    yield return null;
                }
            }
        }

        /// <summary> リマインダーメール紐付け </summary>
        private static void ReminderMailLink(System.Action cancelcallback = null)
        {
            // A two-button confirm popup. The first button opens the account linkage screen, and
            // the second runs the optional cancel callback. The last argument, 1000, is passed
            // through to Initialize as given.
            var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
            popup.Initialize(
                    ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_confirm")
                    , ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nodeAvatar_1_1")
                    , new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nodeAvatar_1_2")
                        , () => { SingletonMonoBehaviour<AccountLinkageManager>.Instance.Open(); })
                    , new Common2ButtonPopup.Param(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nodeAvatar_1_3")
                        , () => { cancelcallback?.Invoke(); })
                    , 1000
                );
        }
    }
}

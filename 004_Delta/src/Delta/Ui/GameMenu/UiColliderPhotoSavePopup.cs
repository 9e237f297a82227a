/*
 * Handles the buttons of the photo save popup, each acting by its buttonState on the photo held by
 * the open PopupPhotoSave. Clicks arrive either from the Button listener added in Initialize or
 * from ButtonAction_play, and both go to BtAction. Cancel closes the popup, Save writes the photo
 * and opens a localized OK popup, and ShareTwitter posts through TwitterManager after getting
 * OAuth tokens, reusing tokens stored in TwitterSettings when all three are present. The tweet
 * result comes back through CallbackTweetSuccsess or CallbackTweetFailed.
 */
using UnityEngine;
using UnityEngine.UI;
using Twity;
using UniRx;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 写真保存ポップアップで使用するボタン制御クラス.
    /// </summary>
    public class UiColliderPhotoSavePopup : UiColliderButton
    {
        /// <summary>
        /// スクリーンショットを保存するファイル名.
        /// </summary>
        private const string FILENAME = "screenShot.png";

        /// <summary>
        /// ボタンの状況を表したタイプ.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// None matches no case, so BtAction does nothing for it.
            /// </summary>
            None,
            Cancel,
            ShareTwitter,
            Save,
        }
        /// <summary>
        /// ボタンの状態.
        /// </summary>
        [SerializeField]
        private State buttonState;

        /// <summary>
        /// ツイート用のメッセージ文字列
        /// </summary>
        [SerializeField]
        private string tweetMessage;

        /// <summary>
        /// ツイートのハッシュタグ
        /// </summary>
        [SerializeField]
        private string hashTag;

        /// <summary>
        /// ツイートのリンク先
        /// </summary>
        [SerializeField]
        private string link;

        /// <summary>
        /// アクションイベントをセットする.
        /// </summary>
        /// <returns></returns>
        public override bool Initialize()
        {
            // 初期化済みは即returnする.
            if (!base.Initialize())
            {
                return false;
            }

            // A missing Button is allowed; the collider path through ButtonAction_play still
            // reaches BtAction.
            var button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(BtAction);
            }

            return true;
        }

        /// <summary>
        /// ボタンクリック.
        /// </summary>
        public override void ButtonAction_play(Transform t = null)
        {
            base.ButtonAction_play(t);
            BtAction();
        }

        /// <summary>
        /// ボタン押下時の動作.
        /// </summary>
        private void BtAction()
        {
            // Does nothing unless the current popup is a PopupPhotoSave, since the photo comes
            // from it.
            PopupPhotoSave photoSave = PopupManager.Instance.GetPopup() as PopupPhotoSave;

            if (photoSave == null)
            {
                return;
            }
            Texture2D screenShot = photoSave.PhotoImage;

            switch (buttonState)
            {
                // キャンセルしてポップアップを閉じる.
                case State.Cancel:
                    photoSave.Close();
                    break;

                // Twitterへ投稿処理.
                case State.ShareTwitter:
                    // With an access token, secret and PIN all stored from an earlier run, they
                    // are copied into Twity.Oauth and the tweet is sent at once.
                    if ((!string.IsNullOrEmpty(TwitterKit.Unity.Settings.TwitterSettings.AccessToken)) &&
                        (!string.IsNullOrEmpty(TwitterKit.Unity.Settings.TwitterSettings.AccessTokenSecret)) &&
                        (!string.IsNullOrEmpty(TwitterKit.Unity.Settings.TwitterSettings.PinCode)))
                    {
                        Twity.Oauth.accessToken = TwitterKit.Unity.Settings.TwitterSettings.AccessToken;
                        Twity.Oauth.accessTokenSecret = TwitterKit.Unity.Settings.TwitterSettings.AccessTokenSecret;
                        Twity.Oauth.oauth_verifier = TwitterKit.Unity.Settings.TwitterSettings.PinCode;
                        TweetMake();
                        break;
                    }
                    // Without stored tokens the flow takes two presses: the first, with no request
                    // token, fetches one and opens the authorize page in a full-screen webview
                    // with the popups hidden; a later press, once a request token exists,
                    // exchanges Twity.Oauth.oauth_verifier for an access token.
                    if (string.IsNullOrEmpty(Twity.Oauth.requestToken))
                    {
                        TwitterManager.Init();

                        StartCoroutine(Twity.Client.GenerateRequestToken((bool result) =>
                        {
                            if (result)
                            {
                                // Popupをすべて隠す.
                                PopupManager.Instance.HidePopupChild();
                                // The callback passed to the webview shows the popups again.
                                SingletonMonoBehaviour<Delta.Webview.WebviewControl>.Instance.WebviewIndicate_Full(Twity.Oauth.authorizeURL, () =>
                                {
                                    // Popupをすべて表示する.
                                    PopupManager.Instance.ShowPopupChild();
                                }
                                );
                            }
                        }));
                    }
                    else
                    {
                        StartCoroutine(Twity.Client.GenerateAccessToken(Twity.Oauth.oauth_verifier, (bool result) =>
                        {
                            if (result)
                            {
                                // Stores the new tokens in TwitterSettings so later presses take
                                // the direct path above.
                                TwitterKit.Unity.Settings.TwitterSettings.AccessToken = Twity.Oauth.accessToken;
                                TwitterKit.Unity.Settings.TwitterSettings.AccessTokenSecret = Twity.Oauth.accessTokenSecret;
                                TwitterKit.Unity.Settings.TwitterSettings.PinCode = Twity.Oauth.oauth_verifier;
                                TweetMake();
                            }
                            return;

                        }));
                    }
                    break;

                // 写真を保存する.
                case State.Save:
                    // The callback opens the common OK popup with localized title and message
                    // texts.
                    SingletonMonoBehaviour<Utility.PhotoSave>.Instance.Save(screenShot, (isSucceeded, saveDir, fileName) =>
                    {
                        PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                        popup.Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uicolliderphotosavepopup_1_1"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uicolliderphotosavepopup_1_2"));

                    });
                    break;


            }
        }
        /// <summary>
        /// ツイートの下準備
        /// </summary>
        public void TweetMake()
        {
            TwitterManager.DelFuncs delegateFunction
                = new TwitterManager.DelFuncs(
                    new TwitterManager.DelFuncs.CallbackSuccess(CallbackTweetSuccsess),
                    new TwitterManager.DelFuncs.CallbackFaied(CallbackTweetFailed));

            // saveDir and FileName are joined directly with nothing in between, so saveDir has to
            // end with a separator for the path to point at the file.
            string picPath = SingletonMonoBehaviour<Utility.PhotoSave>.Instance.saveDir + SingletonMonoBehaviour<Utility.PhotoSave>.Instance.FileName;

            // The text is the message, a blank line, the hashtag and then the link on its own
            // line; message "Hi", tag "#t" and link "L" give "Hi\n\n#t\nL".
            TwitterManager.TweetSet(delegateFunction, tweetMessage + "\n\n" + hashTag + "\n" + link, picPath);

        }
        /// <summary>
        /// ツイートが成功した時
        /// </summary>
        private void CallbackTweetSuccsess()
        {
            Debug.Log("ツイート成功！");
            PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
            popup.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uicolliderphotosavepopup_2_1"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_uicolliderphotosavepopup_2_2"));

            // Disables this button after a successful tweet, so the same popup cannot send it
            // again.
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.interactable = false;
            }
        }
        /// <summary>
        /// ツイートが失敗した時
        /// </summary>
        /// <param name="errMsg"></param>
        private void CallbackTweetFailed(string errMsg)
        {
            // Failure is only logged; no popup is shown.
            Debug.Log("ツイート失敗… :" + errMsg);
        }
    }
}

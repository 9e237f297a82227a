using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Avatar;
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using Delta.Ui.Common;
using Delta.Webview;
using Delta.Ui.Common.Loading;
using Delta.Ui.Common.MessageBody;
using Delta.Network.WebRequest;
using Delta.Network.Port1.Container;
using Delta.Network.Container;
using Delta.SaveData;
using UnityEngine.Networking;


namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Terms-of-service pop-up: shows the downloaded terms and enables the OK button once the user
    /// has either ticked the check mark or scrolled the text to the end.
    /// </summary>
    public class PopupCheckTermsOfService : PopupBase
    {
        /// <summary>
        /// Set once the downloaded title and body have been copied into the texts, so Update copies
        /// them only once per pop-up.
        /// </summary>
        [SerializeField]
        [Header("APIからの利用規約設定完了フラグ")]
        private bool apiTermsOfUseSetFlag = false;

        [SerializeField] private Text title;
        [SerializeField] private Text mstBody;
        [SerializeField] private Text body;
        [SerializeField] private Text policy;
        [SerializeField] private Text serviceCheck;
        [SerializeField] private Scrollbar richTextScrollbar;
        [SerializeField] private GameObject ok_Disabled;
        [SerializeField] private GameObject serviceCheckObject;
        [SerializeField] private Image serviceCheckImage;

        private Action agreeAction;
        private Action disagreeAction;

        private string pelmeDorTermsOfUseJapanURL = "https://terms.example/txt/terms-of-serviceview-jpn.json";
        private string pelmeDorTermsOfUseEngURL = "https://terms.example/txt/terms-of-serviceview-eng.json";

        private AppConfig.ProjectId projectId_;

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_USERPOLICYPOPUP))]
        private Text[] localizeTexts;

        /// <summary>
        /// リクエスト
        /// </summary>
        private IEnumerator GetTermsOfUseRequest(string uri, TermsOfUse setbox)
        {
            // Marked before the request starts so a second Initialize call while this download is
            // still running does not start another download.
            setbox.gettingNowFlag = true;  
            using (UnityWebRequest request = UnityWebRequest.Get(uri))
            {
                yield return request.SendWebRequest();

                // On failure getFlag stays false and gettingNowFlag is cleared, so the next
                // Initialize tries the download again.
                if (request.isNetworkError || request.isHttpError)
                {
                    // エラーが発生した場合、エラーメッセージを表示
                    setbox.getFlag = false;
                    setbox.gettingNowFlag = false;
                    Debug.Log("GET Request Failure");
                    Debug.Log(request.error);
                }
                else
                {
                    // メッセージを表示
                    TermsOfUse dddd = JsonUtility.FromJson<TermsOfUse>(request.downloadHandler.text);
                    // Fields are copied into the shared container rather than replacing it,
                    // because other pop-ups read the same UserInfoManager instance.
                    setbox.title = dddd.title;
                    setbox.body = dddd.body;
                    setbox.getFlag = true;
                    setbox.gettingNowFlag = false;
                }
            }
        }

        public void Initialize(AppConfig.ProjectId projectId, Action agree, Action disagree)
        {
            // Both values fall back to an empty string when the language service or its code is
            // missing; two empty strings compare equal, which selects the Japanese text.
            string language = ApplicationLanguage.Instance?.Language ?? "";
            string str = ApplicationLanguage.Instance?.Code?.GetCode(SystemLanguage.Japanese) ?? "";

            // Downloads only when no request is running and nothing has been fetched yet; once
            // fetched, the cached terms are reused for the rest of the session.
            if(UserInfoManager.Instance.getXrCloudTermsOfUse.gettingNowFlag == false && UserInfoManager.Instance.getXrCloudTermsOfUse.getFlag == false)
            {
                if (language == str)
                {
                    StartCoroutine(GetTermsOfUseRequest(pelmeDorTermsOfUseJapanURL, UserInfoManager.Instance.getXrCloudTermsOfUse));
                }
                else
                {
                    StartCoroutine(GetTermsOfUseRequest(pelmeDorTermsOfUseEngURL, UserInfoManager.Instance.getXrCloudTermsOfUse));
                }
            }

            projectId_ = projectId;
            agreeAction = agree;
            disagreeAction = disagree;

            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_USERPOLICYPOPUP)));

            if (serviceCheckObject != null)
            {
                // The check mark starts out shown and unticked, so Update's scroll rule stays off
                // and only SwitchServiceCheck can enable OK.
                serviceCheckObject.SetActive(true);
            }
            if (serviceCheckImage != null)
            { 
                serviceCheckImage.enabled = false;
            }
        }
        private void Update()
        {
            if (apiTermsOfUseSetFlag == false)
            {
                if (UserInfoManager.Instance.getXrCloudTermsOfUse.getFlag)
                {
                    title.text = UserInfoManager.Instance.getXrCloudTermsOfUse.title;
                    // The downloaded body uses the "¥n" sequence for line breaks; it is turned
                    // into real newlines here.
                    mstBody.text = UserInfoManager.Instance.getXrCloudTermsOfUse.body.Replace("¥n", "\n");
                    // Only the alpha changes, to fully opaque; the text colour set in the prefab
                    // is kept.
                    mstBody.color = new Color(mstBody.color.r, mstBody.color.g, mstBody.color.b, 1.0f);
                    apiTermsOfUseSetFlag = true;
                }
            }

            // The scroll rule applies only when there is no check mark. A scrollbar value of 0 is
            // the bottom of a vertical scroll view, so reaching the end of the text enables OK,
            // and OK is not disabled again afterwards.
            if (serviceCheckObject == null || serviceCheckObject.activeSelf == false)
            {
                if (richTextScrollbar != null)
                {
                    if (ok_Disabled != null)
                    {
                        if (ok_Disabled.activeInHierarchy)
                        {
                            if (richTextScrollbar.value <= 0.0f)
                            {
                                ok_Disabled.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        public void UserPolicy()
        {
            // The pop-up layer is hidden while the full-screen web view is open and shown again
            // from the close callback.
            PopupManager.Instance.gameObject.SetActive(false);
            WebviewControl.Instance.WebviewIndicate_Full(ProductURL.Instance.TermsOfService, delegate ()
            {
                PopupManager.Instance.gameObject.SetActive(true);
            }, null, null, false);
        }

        public void Agree()
        {
            // The callback runs after the pop-up has closed, so the caller can open another pop-up
            // without this one still on screen.
            Close(delegate ()
            {
                if (agreeAction != null)
                {
                    agreeAction();
                }
            });
        }

        public void DisAgree()
        {
            Close(delegate ()
            {
                if (disagreeAction != null)
                {
                    disagreeAction();
                }
            });
        }

        public void SwitchServiceCheck()
        {
            if (serviceCheckImage != null)
            { 
                // Ticking hides the disabled-OK overlay and unticking shows it again, so OK always
                // follows the check mark.
                serviceCheckImage.enabled = !serviceCheckImage.enabled;

                if (ok_Disabled != null)
                {
                    ok_Disabled.SetActive(!serviceCheckImage.enabled);
                }
            }
        }
    }
}

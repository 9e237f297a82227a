/*
 * Stores a notify type and a list of titled, serialized parameter records on a gimmick action, and
 * reads or writes the values that belong to each type. Each typed getter first checks that
 * notifyType_ matches its type. It then looks up its record by a PARAM_NAME_ title through
 * FindParameter and reads fixed slots of the record's string, int, float or GameObject lists,
 * returning a default when anything is missing. Each Change method overwrites or creates the
 * matching record and then switches notifyType_, so records for other types stay in the list but
 * go unread. Static helpers scan whole hierarchies to validate and collect inquiry post and
 * interphone names.
 */
using IwSdk.Common.Constant;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    //	ローカル通知用の基本IW_GimmickActionクラス
    public class IW_GimmickAction_LocalNotify : IW_GimmickActionCluster
    {
        /// <summary>
        /// One named bag of values. Title is the key FindParameter matches, and the getter and
        /// Change method that share that title decide what each list slot means.
        /// </summary>
        [Serializable]
        public class Parameter
        {
            public string Title { get { return title_; } }
            /// <summary>
            /// The setters store the caller's list reference rather than a copy, so later changes
            /// to that list show up in the record.
            /// </summary>
            public void SetTitle(string title) { title_ = title; }

            public List<int> IntParams { get { return intParams_; } }
            public void SetIntParams(List<int> list) { intParams_ = list; }

            public List<float> FloatParams { get { return floatParams_; } }
            public void SetFloatParams(List<float> list) { floatParams_ = list; }

            public List<string> StrParams { get { return strParams_; } }
            public void SetStrParams(List<string> list) { strParams_ = list; }

            public List<GameObject> GameObjectParams { get { return gameObjectParams_; } }
            public void SetGameObjectParams(List<GameObject> list) { gameObjectParams_ = list; }

            public List<Texture> TextureParams { get { return textureParams_; } }
            public void SetTextureParams(List<Texture> list) { textureParams_ = list; }

            /// <summary>
            /// The title starts empty and every list starts empty, so a fresh record fails the
            /// Count checks in the getters instead of throwing.
            /// </summary>
            [SerializeField]
            private string title_ = "";
            [SerializeField]
            private List<int> intParams_ = new List<int>();
            [SerializeField]
            private List<float> floatParams_ = new List<float>();
            [SerializeField]
            private List<string> strParams_ = new List<string>();
            [SerializeField]
            private List<GameObject> gameObjectParams_ = new List<GameObject>();
            [SerializeField]
            private List<Texture> textureParams_ = new List<Texture>();
        }

        /// <summary>
        /// Selects which getters return data. Getters for any other type return their defaults even
        /// when a matching record exists.
        /// </summary>
        [SerializeField]
        private IW_LocalNotifyType notifyType_;    // アクションタイプ
        /// <summary>
        /// Can hold records for several types at once. If two records share a title, only the first
        /// is ever found or updated.
        /// </summary>
        [SerializeField]
        private List<Parameter> parameters_ = new List<Parameter>();    // 汎用設定値

        public IW_LocalNotifyType NotifyType { get { return notifyType_; } }
        public void SetNotifyType(IW_LocalNotifyType tp) { notifyType_ = tp; }

        //	汎用設定値の検索
        public bool FindParameter(string paramName, out Parameter param)
        {
            // List.Find returns the first record whose Title equals paramName, or null if there is
            // none, and the bool result reports which happened.
            param = parameters_.Find(n => n.Title == paramName);
            return (param != null);
        }

        //	汎用設定値の追加
        public void AddParameter(Parameter param)
        {
            // Appends without checking for an existing title. The Change methods call
            // FindParameter first, so they reuse a record rather than adding a second one.
            parameters_.Add(param);
        }

        /// <summary>
        /// The titles below are the keys of records in parameters_ and are saved with the data, so
        /// renaming one leaves records serialized under the old title unfound.
        /// </summary>
        public const string PARAM_NAME_INQUIRY_POST = "__InquiryPost";    // 問い合わせポストタイトル名(文字列)

        public const string PARAM_NAME_VIEW3D = "__View3D";              // 3Dビューオブジェクト(複数)

        public const string PARAM_NAME_INTERPHONE = "__Interphone";      // インターフォンタイトル名(文字列)

        public const string PARAM_NAME_FREEZESELF = "__FreezeSelf";      // 自己凍結操作操可否(boolean)

        /// <summary>
        /// Layout written by ChangePDF: StrParams[0] is the URL, IntParams[0] the bank assign,
        /// IntParams[1] the sync flag and IntParams[2] the all-users flag.
        /// </summary>
        public const string PARAM_NAME_OPENPDF = "__OpenPDF";            // PDFビューアURL(文字列) パック銀行割当番号 同期表示フラグ 全員公開フラグ(数値)
        public const string PARAM_NAME_OPENWEBVIEW = "__OpenWebview";    // Webビューアー閲覧Webサイト(文字列)
        public const string PARAM_NAME_OPENBROWSER = "__OpenBrowser";    // ブラウザ起動WebサイトURL(文字列)
        public const string PARAM_NAME_OPENADVPRO = "__OpenADVPro";      // ADVProモニター名(文字列)
        public const string PARAM_NAME_OPENIMAGE = "__OpenImage";        // 画像表示表示URL ファイル名(文字列) 画像保存フラグ(数値)
        /// <summary>
        /// Layout written by ChangeShareCamera: FloatParams[0] is the distance, IntParams[0] the
        /// available-to-all flag and IntParams[1] the bitrate.
        /// </summary>
        public const string PARAM_NAME_SHARECAMERA = "__ShareCamera"; // 共有カメラパラメータ カメラと対象オブジェクトの距離（m）, 起動ユーザー以外の他ユーザー参加可能/NG判定, 送信Bitrate[kbps](数値配列)
        /// <summary>
        /// Layout written by ChangePikeViewer: StrParams[0] is the PDF URL, StrParams[1] the open
        /// URL and IntParams[0] the bank assign.
        /// </summary>
        public const string PARAM_NAME_PIKEVIEWER = "__PikeViewer";      // PikeViewer アクションVer1.3.0 開いた後にファイルに属性値の付与を行うPDFファイルURL 属性値の付与を行うWebサイトURL カスタム銀行割当番号(文字列) 
        public const string PARAM_NAME_MYSAVEDATA = "__MySaveData";      // MySave(お買物関連)全体共有セーブの表示
        public const string PARAM_NAME_RANKINGSAVEDATA = "__RankingSaveData";  // myなランキング(お買物関連)
        /// <summary>
        /// GetLifeShopId reads StrParams[0] as the ticket shop id and StrParams[1] as the item shop
        /// id under this title.
        /// </summary>
        public const string PARAM_NAME_LIFESHOP = "__LifeShop";
        public const string PARAM_NAME_OENNFTITEM = "__OpenNFTItem";      // Open NFT Item アクションVer1.5.0
        /// <summary>
        /// GetLowLatencyStreamingParameter and ChangeLawLatencyStreaming keep StrParams[0] as the
        /// URL and StrParams[1] as the channel id under this title.
        /// </summary>
        public const string PARAM_NAME_LAWLATENCYSTEAMING = "__OpenLawLatencyStreaming";

        //	派生クラスの種類取得処理
        public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.LocalNotify; }

        //	初期化
        protected override void OnReset()
        {
            //	親クラスの初期化
            base.OnReset();
        }

        //	エラーチェックオールインワン
        public static void ErrorCheckOverAll(List<string> errorList, GameObject[] rootObjects)
        {
            // The name lists span all roots, so uniqueness is checked across the whole set rather
            // than per root. The two lists are separate, so an inquiry post and an interphone may
            // share a name.
            List<string> inquiryPostNameList = new List<string>();
            List<string> interphoneNameList = new List<string>();

            foreach (var root in rootObjects)
            {
                // Passing true to GetComponentsInChildren includes inactive objects, so disabled
                // actions are validated too.
                foreach (var action in root.GetComponentsInChildren<IW_GimmickAction_LocalNotify>(true))
                {
                    string editName;
                    // Notify types other than these two match no case and get no check.
                    switch (action.notifyType_)
                    {
                        case IW_LocalNotifyType.InquiryPost:
                            // GetInquiryPostName returns empty for a missing record or a missing
                            // string, so those cases are reported here as unnamed.
                            editName = action.GetInquiryPostName();
                            if (editName == "")
                            {
                                errorList.Add("名前が入力されていない問い合わせポストアクションが存在します " + root.name);
                            }
                            else
                            {
                                // The first action with a given name registers it, and each later
                                // one is reported. For example, three InquiryPost actions named A
                                // produce two duplicate errors, each tagged with the name of the
                                // root being scanned.
                                if (inquiryPostNameList.Contains(editName))
                                {
                                    errorList.Add("問い合わせポストアクションの名前が被っています " + editName + " " + root.name);
                                }
                                else
                                {
                                    inquiryPostNameList.Add(editName);
                                }
                            }
                            break;
                        case IW_LocalNotifyType.Interphone:
                            // Same rule as the inquiry post branch, using the separate interphone
                            // list.
                            editName = action.GetInterphoneName();
                            if (editName == "")
                            {
                                errorList.Add("名前が入力されていないインターフォンアクションが存在します " + root.name);
                            }
                            else
                            {
                                if (interphoneNameList.Contains(editName))
                                {
                                    errorList.Add("インターフォンの名前が被っています " + editName + " " + root.name);
                                }
                                else
                                {
                                    interphoneNameList.Add(editName);
                                }
                            }
                            break;
                    }
                }
            }
        }

        //	問い合わせタイトル取得
        public string GetInquiryPostName()
        {
            // The type check comes first, so an action that holds an inquiry post record but is
            // set to another type reports no name.
            if (notifyType_ != IW_LocalNotifyType.InquiryPost) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_INQUIRY_POST, out param) == false) return "";
            // An existing record that has no strings also yields empty.
            if (param.StrParams.Count == 0) return "";

            return param.StrParams[0];
        }

        //	インターフォンタイトル取得
        public string GetInterphoneName()
        {
            if (notifyType_ != IW_LocalNotifyType.Interphone) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_INTERPHONE, out param) == false) return "";
            if (param.StrParams.Count == 0) return "";

            return param.StrParams[0];
        }

        //	問い合わせポストの名前一覧取得
        public static List<string> CollectionInquiryPostName(UnityEngine.GameObject[] rootObjects)
        {
            // Unlike ErrorCheckOverAll, empty and repeated names are kept, in the order the
            // actions are found.
            List<string> set = new List<string>();

            foreach (var root in rootObjects)
            {
                foreach (var action in root.GetComponentsInChildren<IW_GimmickAction_LocalNotify>(true))
                {
                    switch (action.notifyType_)
                    {
                        case IW_LocalNotifyType.InquiryPost:
                            string name = action.GetInquiryPostName();
                            set.Add(name);
                            break;
                    }
                }
            }

            return set;
        }

        //	インターフォンの名前一覧取得
        public static List<string> CollectionInterphoneName(UnityEngine.GameObject[] rootObjects)
        {
            // Same collection as CollectionInquiryPostName, but for Interphone actions; empty and
            // repeated names are included.
            List<string> set = new List<string>();

            foreach (var root in rootObjects)
            {
                foreach (var action in root.GetComponentsInChildren<IW_GimmickAction_LocalNotify>(true))
                {
                    switch (action.notifyType_)
                    {
                        case IW_LocalNotifyType.Interphone:
                            string name = action.GetInterphoneName();
                            set.Add(name);
                            break;
                    }
                }
            }

            return set;
        }

        //	3DView ターゲットオブジェクト取得
        public GameObject[] GetView3DObjectList()
        {
            // Every failed check returns a new empty array rather than null, so callers can
            // iterate over the result directly.
            if (notifyType_ != IW_LocalNotifyType.View3D) return new GameObject[0];

            Parameter param;
            if (FindParameter(PARAM_NAME_VIEW3D, out param) == false) return new GameObject[0];

            // ToArray copies the list, so changes to the returned array do not touch the record.
            return param.GameObjectParams.ToArray();
        }

        #region WildCard

        /// <summary>
        /// True for the base WildCard and each WildCard_ type the Change methods set. LifeShop,
        /// InquiryPost, Interphone and View3D are not included.
        /// </summary>
        public bool IsWildCardNotify()
        {
            return notifyType_ == IW_LocalNotifyType.WildCard ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenPDF ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenADVPro ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenBrowser ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenWebView ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenImage ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenShareCamera ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenPikeViewer ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenNftItem ||
                   notifyType_ == IW_LocalNotifyType.WildCard_OpenLowLatencyStreaming;
        }

        /// <summary>
        /// Only the type is reset. Records written by earlier Change calls stay in parameters_ and
        /// are read again once their type is set back.
        /// </summary>
        public void ChangeWildCardDefault()
        {
            notifyType_ = IW_LocalNotifyType.WildCard;
        }

        public string GetWebViewURL()
        {
            // Gives empty when the type, the record or the string is missing.
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenWebView) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_OPENWEBVIEW, out param) == false) return "";
            if (param.StrParams.Count == 0) return "";

            return param.StrParams[0];
        }

        /// <summary>
        /// Both branches leave the URL as the only string. Other lists of an existing record are
        /// left as they were, and the type is switched last.
        /// </summary>
        public void ChangeWebView(string url)
        {
            Parameter param;
            if (FindParameter(PARAM_NAME_OPENWEBVIEW, out param))
            {
                List<string> list = new List<string>();
                list.Insert(0, url);
                param.SetStrParams(list);
            }
            else
            {
                // A new record is created only when no record with this title exists.
                param = new Parameter();
                param.SetTitle(PARAM_NAME_OPENWEBVIEW);

                List<string> list = new List<string>();
                list.Insert(0, url);
                param.SetStrParams(list);

                AddParameter(param);
            }

            notifyType_ = IW_LocalNotifyType.WildCard_OpenWebView;
        }

        public string GetBrowserURL()
        {
            // Same lookup as GetWebViewURL, but under the browser type and title.
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenBrowser) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_OPENBROWSER, out param) == false) return "";
            if (param.StrParams.Count == 0) return "";

            return param.StrParams[0];
        }

        /// <summary>
        /// Same pattern as ChangeWebView, but under the browser title and type.
        /// </summary>
        public void ChangeBrowser(string url)
        {
            Parameter param;
            if (FindParameter(PARAM_NAME_OPENBROWSER, out param))
            {
                List<string> list = new List<string>();
                list.Insert(0, url);
                param.SetStrParams(list);
            }
            else
            {
                param = new Parameter();
                param.SetTitle(PARAM_NAME_OPENBROWSER);

                List<string> list = new List<string>();
                list.Insert(0, url);
                param.SetStrParams(list);

                AddParameter(param);
            }

            notifyType_ = IW_LocalNotifyType.WildCard_OpenBrowser;
        }

        /// <summary>
        /// The outputs are set to defaults first (bank assign -1, both flags 0), so a false return
        /// still leaves defined values.
        /// </summary>
        public bool GetPDFURL(out string url, out int bankAssign, out int isSync, out int isAvailableToAllUsers)
        {
            url = "";
            bankAssign = -1;
            isSync = 0;
            isAvailableToAllUsers = 0;

            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenPDF) return false;

            Parameter param;
            if (FindParameter(PARAM_NAME_OPENPDF, out param) == false) return false;
            // Null lists count as missing data here. At least one string and two ints are needed
            // for success.
            if (param.StrParams == null || param.IntParams == null) return false;
            if (param.StrParams.Count == 0 || param.IntParams.Count < 2) return false;

            url = param.StrParams[0];
            bankAssign = param.IntParams[0];
            isSync = param.IntParams[1];
            // The all-users flag is optional. A record with ints {3, 1} returns true with
            // bankAssign 3, isSync 1 and isAvailableToAllUsers 0.
            isAvailableToAllUsers = param.IntParams.Count > 2 ? param.IntParams[2] : 0;

            return true;
        }

        /// <summary>
        /// Always writes all three ints in the slot order GetPDFURL reads, replacing both lists
        /// whole.
        /// </summary>
        public void ChangePDF(string url, int bankAssign, int isSync, int isAvailableToAllUsers)
        {
            Parameter param;
            if (FindParameter(PARAM_NAME_OPENPDF, out param))
            {
                List<string> list1 = new List<string>();
                list1.Insert(0, url);
                param.SetStrParams(list1);

                List<int> list2 = new List<int>();
                list2.Insert(0, bankAssign);
                list2.Insert(1, isSync);
                list2.Insert(2, isAvailableToAllUsers);
                param.SetIntParams(list2);
            }
            else
            {
                param = new Parameter();
                param.SetTitle(PARAM_NAME_OPENPDF);

                List<string> list1 = new List<string>();
                list1.Insert(0, url);
                param.SetStrParams(list1);

                List<int> list2 = new List<int>();
                list2.Insert(0, bankAssign);
                list2.Insert(1, isSync);
                list2.Insert(2, isAvailableToAllUsers);
                param.SetIntParams(list2);

                AddParameter(param);
            }

            notifyType_ = IW_LocalNotifyType.WildCard_OpenPDF;
        }

        public string GetADVProMonitorName()
        {
            // Gives empty unless the type is WildCard_OpenADVPro and the record has at least one
            // string.
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenADVPro) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_OPENADVPRO, out param) == false) return "";
            if (param.StrParams.Count == 0) return "";

            return param.StrParams[0];
        }

        /// <summary>
        /// Stores the monitor name as the only string, then switches the type.
        /// </summary>
        public void ChangeADVPro(string monitorname)
        {
            Parameter param;
            if (FindParameter(PARAM_NAME_OPENADVPRO, out param))
            {
                List<string> list1 = new List<string>();
                list1.Insert(0, monitorname);
                param.SetStrParams(list1);
            }
            else
            {
                param = new Parameter();
                param.SetTitle(PARAM_NAME_OPENADVPRO);

                List<string> list1 = new List<string>();
                list1.Insert(0, monitorname);
                param.SetStrParams(list1);

                AddParameter(param);
            }

            notifyType_ = IW_LocalNotifyType.WildCard_OpenADVPro;
        }

        public string GetImageURL()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenImage) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_OPENIMAGE, out param) == false) return "";
            // When the record exists but holds no strings, this returns null, while a wrong type
            // or a missing record returns empty.
            if (param.StrParams.Count == 0) return null;

            return param.StrParams[0];
        }

        public string GetImageFileName()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenImage) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_OPENIMAGE, out param) == false) return "";
            // The file name sits in slot 1. Fewer than two strings yields null, while a wrong type
            // or a missing record yields empty.
            if (param.StrParams.Count <= 1) return null;

            return param.StrParams[1];
        }

        public bool GetImageSaveFlag()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenImage) return false;

            Parameter param;
            if (FindParameter(PARAM_NAME_OPENIMAGE, out param) == false) return false;
            if (param.IntParams.Count == 0) return false;

            // Any nonzero int counts as true. ChangeImage writes 1 or 0.
            return param.IntParams[0] != 0;
        }

        /// <summary>
        /// fileName defaults to empty, so a call with only a URL still writes two strings, and
        /// GetImageFileName then returns empty rather than null.
        /// </summary>
        public void ChangeImage(string url, bool saveOK = false, string fileName = "")
        {
            Parameter param;
            if (FindParameter(PARAM_NAME_OPENIMAGE, out param))
            {
                List<string> list1 = new List<string>();
                list1.Insert(0, url);
                list1.Insert(1, fileName);
                param.SetStrParams(list1);

                List<int> list2 = new List<int>();
                list2.Insert(0, saveOK ? 1 : 0);
                param.SetIntParams(list2);
            }
            else
            {
                param = new Parameter();
                param.SetTitle(PARAM_NAME_OPENIMAGE);

                List<string> list1 = new List<string>();
                list1.Insert(0, url);
                list1.Insert(1, fileName);
                param.SetStrParams(list1);

                List<int> list2 = new List<int>();
                list2.Insert(0, saveOK ? 1 : 0);
                param.SetIntParams(list2);

                AddParameter(param);
            }

            notifyType_ = IW_LocalNotifyType.WildCard_OpenImage;
        }

        public float GetShareCameraDistance()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenShareCamera) return 0f;

            Parameter param;
            if (FindParameter(PARAM_NAME_SHARECAMERA, out param) == false) return 0f;
            // Returns 0 when the type, the record or the float is missing.
            if (param.FloatParams.Count == 0) return 0;

            return param.FloatParams[0];
        }

        /// <summary>
        /// The available-to-all flag is read from IntParams[0]; it is 0 when the type, the record
        /// or the int is missing.
        /// </summary>
        public int GetShareCameraAvailableToAllUser()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenShareCamera) return 0;

            Parameter param;
            if (FindParameter(PARAM_NAME_SHARECAMERA, out param) == false) return 0;
            if (param.IntParams.Count == 0) return 0;

            return param.IntParams[0];
        }

        public int GetShareCameraBitrate()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenShareCamera) return 0;

            Parameter param;
            if (FindParameter(PARAM_NAME_SHARECAMERA, out param) == false) return 0;
            // The bitrate is in slot 1, so at least two ints are needed. For example, ints {1,
            // 800} return 800, and ints {1} return 0.
            if (param.IntParams.Count <= 1) return 0;

            return param.IntParams[1];
        }
        
        /// <summary>
        /// Writes one float and two ints into the slots the three share-camera getters read.
        /// </summary>
        public void ChangeShareCamera(float distance, int availableToAll, int bitrate)
        {
            Parameter param;
            if (FindParameter(PARAM_NAME_SHARECAMERA, out param))
            {
                List<float> list1 = new List<float>();
                list1.Insert(0, distance);
                param.SetFloatParams(list1);

                List<int> list2 = new List<int>();
                list2.Insert(0, availableToAll);
                list2.Insert(1, bitrate);
                param.SetIntParams(list2);
            }
            else
            {
                param = new Parameter();
                param.SetTitle(PARAM_NAME_SHARECAMERA);

                List<float> list1 = new List<float>();
                list1.Insert(0, distance);
                param.SetFloatParams(list1);

                List<int> list2 = new List<int>();
                list2.Insert(0, availableToAll);
                list2.Insert(1, bitrate);
                param.SetIntParams(list2);

                AddParameter(param);
            }

            notifyType_ = IW_LocalNotifyType.WildCard_OpenShareCamera;
        }

        public string GetPikeViewerPDFURL()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenPikeViewer) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_PIKEVIEWER, out param) == false) return "";
            // Both PikeViewer URL getters need at least two strings, so a record holding only the
            // PDF URL reads as empty for both.
            if (param.StrParams.Count <= 1) return "";

            return param.StrParams[0];
        }

        public string GetPikeViewerOpenURL()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenPikeViewer) return "";

            Parameter param;
            if (FindParameter(PARAM_NAME_PIKEVIEWER, out param) == false) return "";
            if (param.StrParams.Count <= 1) return "";

            return param.StrParams[1];
        }

        public int GetPikeViewerBankAssign()
        {
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenPikeViewer) return 0;

            Parameter param;
            if (FindParameter(PARAM_NAME_PIKEVIEWER, out param) == false) return 0;
            // The bank assign falls back to 0 here, while GetPDFURL falls back to -1.
            if (param.IntParams.Count == 0) return 0;

            return param.IntParams[0];
        }

        /// <summary>
        /// The ints are written before the strings here. The order has no effect, because each list
        /// is replaced whole.
        /// </summary>
        public void ChangePikeViewer(string pdfurl, string openurl, int bankassign)
        {
            Parameter param;
            if (FindParameter(PARAM_NAME_PIKEVIEWER, out param))
            {
                List<int> list1 = new List<int>();
                list1.Insert(0, bankassign);
                param.SetIntParams(list1);

                List<string> list2 = new List<string>();
                list2.Insert(0, pdfurl);
                list2.Insert(1, openurl);
                param.SetStrParams(list2);
            }
            else
            {
                param = new Parameter();
                param.SetTitle(PARAM_NAME_PIKEVIEWER);

                List<int> list1 = new List<int>();
                list1.Insert(0, bankassign);
                param.SetIntParams(list1);

                List<string> list2 = new List<string>();
                list2.Insert(0, pdfurl);
                list2.Insert(1, openurl);
                param.SetStrParams(list2);

                AddParameter(param);
            }

            notifyType_ = IW_LocalNotifyType.WildCard_OpenPikeViewer;
        }

        /// <summary>
        /// Both ids start empty. The check is for the LifeShop type, which is not a WildCard type,
        /// and both strings must exist before this returns true.
        /// </summary>
        public bool GetLifeShopId(out string ticketShopId, out string itemShopId)
        {
            ticketShopId = itemShopId = "";

            if (notifyType_ != IW_LocalNotifyType.LifeShop) { return false; }

            Parameter param;
            if (FindParameter(PARAM_NAME_LIFESHOP, out param) == false) { return false; }
            if (param.StrParams.Count < 2) { return false; }

            ticketShopId = param.StrParams[0];
            itemShopId = param.StrParams[1];

            return true;
        }

        public bool GetNftItemURL(out string url)
        {
            // url stays empty on every false return.
            url = "";
            // NFT アクションチェック
            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenNftItem) { return false; }

            // パラメータ取得
            Parameter param;
            // ChangeNFTItem writes under the same title constant, so values it stores are read
            // back here.
            if (FindParameter(PARAM_NAME_OENNFTITEM, out param) == false) { return false; }
            if (param.StrParams.Count == 0) { return false; }
            url = param.StrParams[0];
            return true;
        }

        /// <summary>
        /// Stores the URL as the only string, then switches the type.
        /// </summary>
        public void ChangeNFTItem(string url)
        {
            // パラメータ設定
            Parameter param;
            if (FindParameter(PARAM_NAME_OENNFTITEM, out param))
            {
                List<string> list = new List<string>();
                list.Insert(0, url);
                param.SetStrParams(list);
            }
            else
            {
                param = new Parameter();
                param.SetTitle(PARAM_NAME_OENNFTITEM);

                List<string> list = new List<string>();
                list.Insert(0, url);
                param.SetStrParams(list);

                AddParameter(param);
            }

            // アクションタイプ変更
            notifyType_ = IW_LocalNotifyType.WildCard_OpenNftItem;
        }

        public bool GetLowLatencyStreamingParameter(out string url, out string channelId)
        {
            url = "";
            channelId = "";

            if (notifyType_ != IW_LocalNotifyType.WildCard_OpenLowLatencyStreaming) { return false; }
            Parameter param;
            if (FindParameter(PARAM_NAME_LAWLATENCYSTEAMING, out param) == false) { return false; }
            // Both the URL and the channel id must be present; if either slot is missing, both
            // outputs stay empty.
            if (param.StrParams.Count <= 1) { return false; }
            url = param.StrParams[0];
            channelId = param.StrParams[1];
            return true;
        }

        /// <summary>
        /// Writes the URL and channel id into the two slots the getter reads, then switches the
        /// type.
        /// </summary>
        public void ChangeLawLatencyStreaming(string url, string channelId)
        {
            Parameter param;
            if (FindParameter(PARAM_NAME_LAWLATENCYSTEAMING, out param))
            {
                List<string> list = new List<string>();
                list.Insert(0, url);
                list.Insert(1, channelId);
                param.SetStrParams(list);
            }
            else
            {
                param = new Parameter();
                param.SetTitle(PARAM_NAME_LAWLATENCYSTEAMING);

                List<string> list = new List<string>();
                list.Insert(0, url);
                list.Insert(1, channelId);
                param.SetStrParams(list);

                AddParameter(param);
            }

            notifyType_ = IW_LocalNotifyType.WildCard_OpenLowLatencyStreaming;
        }

        #endregion WildCard
    }
}

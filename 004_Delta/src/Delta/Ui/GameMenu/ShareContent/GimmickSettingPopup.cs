/*
 * Lets the user choose and configure what a world gimmick shows (a PDF, an on-demand or live
 * video, a web view, a browser link, an image or a shared camera) and sends that choice to the
 * server. Initialize loads the watched gimmick's saved content from the cached content list into
 * prevSettingInfo_ and copies it into curSettingInfo_. Toggle, input-field and file-picker
 * handlers then edit curSettingInfo_. On Apply, SetCurrentSettingInfo pulls field texts and file
 * bytes into it, the validators light error objects, and after confirmation ApplySettings posts
 * it. Player movement is locked while the popup is in front, and the static
 * OnChangeThumbnailAction applies a received change to the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Paroxe.PdfRenderer;
using Delta.Avatar;
using Delta.Ui.GameMenu;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Device;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using SFB;
using IwSdk.Component.Gimmick.Gadget;
using System.IO;
using Delta.EditMode;
using System.Collections.Generic;
using Delta.Ui.Common.Native;
using Delta.Ui.Common.Native.Interface;
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;

namespace Delta.Ui.GameMenu.ShareContent {
    /// <summary>
    /// Initialize must run once before any handler. It creates the two SettingInfo objects and the
    /// texture list that the other methods dereference, and it wires every callback and listener.
    /// </summary>
    public class GimmickSettingPopup : PopupBase {

        /// <summary>
        /// Initialize fills these from the names of the label enum, so the array's element order
        /// must follow that enum's order.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_GIMMICKSETTINGPOPUP))] private Text[] localizeTexts;

        //ファイルサイズ上限(デフォルト値)
        [SerializeField] private int pdfFileSizeLimit;
 
        //必要なUIを設定
        [SerializeField] private GameObject parentObj_;
        /// <summary>
        /// Hidden for synced PDFs and for images, whose thumbnail is made from the content itself
        /// (the PDF's first page or the picked image), and shown again whenever another type is
        /// switched on.
        /// </summary>
        [SerializeField] private GameObject thumbnailSettingUIObj_;
        /// <summary>
        /// Its RectTransform height is added to or taken from settingUIList_[7] when the advanced
        /// toggle shows or hides it.
        /// </summary>
        [SerializeField] private GameObject shareCameraAdvancedSettingUIObj_;
        /// <summary>
        /// OnValueChangeGimmickType indexes this list as 0 PDF (both variants), 1 on-demand without
        /// sync, 2 on-demand with sync, 3 live, 4 web view, 5 browser, 6 image, 7 share camera.
        /// Element 7 is also resized by the advanced-setting toggle, so the order must stay as it
        /// is.
        /// </summary>
        [SerializeField] private List<GameObject> settingUIList_;                   // ギミック内容設定UIリスト
        /// <summary>
        /// Each of these three lists must hold the circle panel at index 0 and the rectangle panel
        /// at index 1, because ChangeMoviePlayAreaType picks index 0 for Toggle_CircleArea and 1
        /// for Toggle_RectangleArea.
        /// </summary>
        [SerializeField] private List<GameObject> onDemandNoSyncMoviePlayAreaTypeSettingUIList_; //[09/26] 再生範囲指定方法（VOD、デバイス同期しない）追加
        [SerializeField] private List<GameObject> onDemandSyncMoviePlayAreaTypeSettingUIList_;//[09/26] 再生範囲指定方法（VOD、デバイス同期する）追加
        [SerializeField] private List<GameObject> liveMoviePlayAreaTypeSettingUIList_;            //[09/26] 再生範囲指定方法（Live）追加

        //共有カメラの配信ビットレート
        [SerializeField] private string shareCameraDefaultBitrate_;
        /// <summary>
        /// These are the option labels for the bitrate dropdown, added in order, so dropdown index
        /// i means element i. OnValueChangeShareCameraBitrate removes the localized 13_1 text from
        /// the chosen label and parses what is left as an integer. A label that does not reduce to
        /// digits gives bitrate 0.
        /// </summary>
        [SerializeField] private List<string> shareCameraBitrateList_;

        [SerializeField] private UnityEngine.UI.Dropdown shareCameraBitrateDropdown_;
        /// <summary>
        /// Scrolled to the bottom by ScrollBottom one frame after the share-camera panel changes
        /// height.
        /// </summary>
        [SerializeField] private ScrollRect scrollRect_;

        //イベントを設定
        [SerializeField] private UiColliderCallbacker callbackerReset_;
        /// <summary>
        /// Its Button is disabled when a picked PDF reaches the size limit in OpenFileBrowser and
        /// enabled again by an acceptable pick.
        /// </summary>
        [SerializeField] private UiColliderCallbacker callbackerClose_;
        [SerializeField] private UiColliderCallbacker callbackerApply_;

        [SerializeField] private UiColliderCallbacker callbackerSelectThumbnailFile_;
        [SerializeField] private UiColliderCallbacker callbackerSelectPdfFile_;
        [SerializeField] private UiColliderCallbacker callbackerSelectImageFile_;
        /// <summary>
        /// All seven play-range callbackers share OnClickedPlayRange. It picks the values from the
        /// current gimmick type and area type in curSettingInfo_, not from which button was
        /// pressed.
        /// </summary>
        [SerializeField] private UiColliderCallbacker callbackerOnDemandNoSyncVideoPlayRange_;       //[09/26] VOD（デバイス同期しない）で動画再生範囲を確認
        [SerializeField] private UiColliderCallbacker callbackerOnDemandNoSyncRectangleVideoPlayRange_;       //[09/26] VOD（デバイス同期しない）で動画再生範囲を確認
        [SerializeField] private UiColliderCallbacker callbackerOnDemandSyncVideoPlayRange_;       //[09/26] VOD（デバイス同期する）で動画再生範囲を確認
        [SerializeField] private UiColliderCallbacker callbackerOnDemandSyncRectangleVideoPlayRange_;       //[09/26] VOD（デバイス同期する）で動画再生範囲を確認
        [SerializeField] private UiColliderCallbacker callbackerLiveVideoPlayRange_;                //[09/26]Liveで動画再生範囲を確認
        [SerializeField] private UiColliderCallbacker callbackerLiveRectangleVideoPlayRange_;                //[09/26]Liveで動画再生範囲を確認                            
        [SerializeField] private UiColliderCallbacker callbackerShareCameraPlayRange_;                //共有カメラの動画再生範囲を確認                            
  
        /// <summary>
        /// Switched on by OnClickedPlayRange when the range preview replaces the popup, and
        /// switched off by OnClickedReturnPopup when the popup comes back.
        /// </summary>
        [SerializeField] private UiColliderCallbacker callbackerReturnPopup_;

        //ギミック情報を設定
        [SerializeField] private ToggleGroup gimmickTypeToggleGroup_;
        /// <summary>
        /// MakePrevSettingInfo indexes this list as 0 local PDF, 1 synced PDF, 2 on-demand without
        /// sync, 3 on-demand with sync, 4 live, 5 web view, 6 browser, 7 image, 8 share camera.
        /// OnValueChangeGimmickType tells the toggles apart by GameObject name instead, so both the
        /// order and the names must match the scene.
        /// </summary>
        [SerializeField] private List<Toggle> gimmickTypeToggleList_;
        [SerializeField] private Toggle pdfSaveToggle_;
        [SerializeField] private Toggle pdfAvailableToAllUsersToggle_;
        [SerializeField] private Toggle movieLoopToggle_;
        [SerializeField] private Toggle movieAutoPlayToggle_;
   
        [SerializeField] private ToggleGroup onDemandNoSyncMoviePlayAreaTypeToggleGroup_;        //[09/26] 再生範囲指定方法グループ（VOD、デバイス同期しない）
        /// <summary>
        /// When a saved setting is loaded, the stored area value is used as an index into these
        /// lists. The toggle order must therefore match PlayMovieAreaType: Circle first, Rectangle
        /// second.
        /// </summary>
        [SerializeField] private List<Toggle> onDemandNoSyncMoviePlayAreaTypeToggleList_;       //[09/26] 再生範囲指定方法（VOD、デバイス同期しない）
        [SerializeField] private ToggleGroup onDemandSyncMoviePlayAreaTypeToggleGroup_;        //[09/26] 再生範囲指定方法グループ（VOD、デバイス同期する）
        [SerializeField] private List<Toggle> onDemandSyncMoviePlayAreaTypeToggleList_;       //[09/26] 再生範囲指定方法（VOD、デバイス同期する）
        [SerializeField] private ToggleGroup liveMoviePlayAreaTypeToggleGroup_;        //[09/26] 再生範囲指定方法グループ（Live）
        [SerializeField] private List<Toggle> liveMoviePlayAreaTypeToggleList_;       //[09/26] 再生範囲指定方法（Live）

        [SerializeField] private Toggle imageFullScreenToggle_;
        [SerializeField] private Toggle shareCameraAvailableToAllUsersToggle_;
        /// <summary>
        /// OnValueChangeShareCameraAdvancedSetting relabels its child Text and resizes the
        /// share-camera panel whenever it changes.
        /// </summary>
        [SerializeField] private Toggle shareCameraAdvancedSettingToggle_;
        /// <summary>
        /// SetCurrentSettingInfo copies the URL and range texts of the chosen variant into
        /// curSettingInfo_ on Apply. The range fields also write into it on every change through
        /// their listeners, while the URL fields only clear error objects.
        /// </summary>
        [SerializeField] private InputField onDemandNoSyncMovieUrlInputField_;
        [SerializeField] private InputField onDemandNoSyncMoviePlayRangeInputField_;
        [SerializeField] private InputField onDemandNoSyncMovieRectangleWidthPlayRangeInputField_;  //[09/26] VOD（デバイス同期しない）長方形範囲の横の再生範囲指定
        [SerializeField] private InputField onDemandNoSyncMovieRectangleDepthPlayRangeInputField_;  //[09/26] VOD（デバイス同期しない）長方形範囲の縦の再生範囲指定
        [SerializeField] private InputField onDemandSyncMovieUrlInputField_;
        [SerializeField] private InputField onDemandSyncMoviePlayRangeInputField_;
        [SerializeField] private InputField onDemandSyncMovieRectangleWidthPlayRangeInputField_;  //[09/26] VOD（デバイス同期する）長方形範囲の横の再生範囲指定
        [SerializeField] private InputField onDemandSyncMovieRectangleDepthPlayRangeInputField_;  //[09/26] VOD（デバイス同期する）長方形範囲の縦の再生範囲指定
        [SerializeField] private InputField liveMovieUrlInputField_;
        [SerializeField] private InputField liveMoviePlayRangeInputField_;
        [SerializeField] private InputField liveMovieRectangleWidthPlayRangeInputField_;            //[09/26] Live長方形範囲の横の再生範囲指定
        [SerializeField] private InputField liveMovieRectangleDepthPlayRangeInputField_;            //[09/26] Live長方形範囲の縦の再生範囲指定
        [SerializeField] private InputField webUrlInputField_;
        [SerializeField] private InputField browserUrlInputField_;
        [SerializeField] private InputField shareCameraPlayRangeInputField_;

        //ファイル情報を設定
        [SerializeField] private Text selectThumbnailText_;
        /// <summary>
        /// Shows either the 5_1 prompt or the 4_1 format filled with a file name;
        /// ResetCurrentSettingInfo, MakePrevSettingInfo, OpenFileBrowser and the full-screen toggle
        /// all rewrite it.
        /// </summary>
        [SerializeField] private Text selectPdfFileText_;
        [SerializeField] private Text selectImageFileText_;
        /// <summary>
        /// Formatted once in Initialize with pdfFileSizeLimit.
        /// </summary>
        [SerializeField] private Text pdfFileSelectText_;
        /// <summary>
        /// Retitled with 17_1 or 17_2 when switching between the local and the synced PDF toggle.
        /// </summary>
        [SerializeField] private Text pdfSettingTitleText_;

        //エラー情報を設定
        [SerializeField] private GameObject gimmickTypeSelectErrorObj_;
        /// <summary>
        /// Error objects are switched on by the validators and by file checks. They are switched
        /// off when the user edits the matching field, picks a file, or when
        /// ResetCurrentSettingInfo runs. OnValueChangeImageFullScreen also switches this one on to
        /// ask for a new pick.
        /// </summary>
        [SerializeField] private GameObject thumbnailFileSelectErrorObj_;
        /// <summary>
        /// Shared by the missing-PDF check in IsNotEntered and the size limit in OpenFileBrowser,
        /// and OpenFileBrowser rewrites its text.
        /// </summary>
        [SerializeField] private GameObject pdfFileSelectErrorObj_;
        [SerializeField] private GameObject onDemandNoSyncMovieUrlErrorObj_;
        [SerializeField] private GameObject onDemandNoSyncMoviePlayRangeErrorObj_;
        [SerializeField] private GameObject onDemandSyncMovieUrlErrorObj_;
        [SerializeField] private GameObject onDemandSyncMoviePlayRangeErrorObj_;
        [SerializeField] private GameObject liveMovieUrlErrorObj_;
        [SerializeField] private GameObject liveMoviePlayRangeErrorObj_;
        /// <summary>
        /// IsSettableUrl rewrites the text of this object and of the browser one with either the
        /// format message or the filter message before showing it.
        /// </summary>
        [SerializeField] private GameObject webViewURLErrorObj_;
        [SerializeField] private GameObject browserURLErrorObj_;
        [SerializeField] private GameObject imageFileSelectErrorObj_;
        [SerializeField] private GameObject shareCameraPlayRangeErrorObj_;

        /// <summary>
        /// Holds the settings being edited. ResetCurrentSettingInfo, MakePrevSettingInfo and the
        /// Apply confirmation replace or copy it wholesale, so handlers must always reach it
        /// through this field and never keep their own reference.
        /// </summary>
        private SettingInfo curSettingInfo_;
        /// <summary>
        /// Serves as the baseline: the setting loaded from the server cache, or the last applied
        /// one. Its isPrevInfo flag enables Reset, and it makes a type switch restore a copy of it.
        /// IsSameSettingInfo compares against it on Close.
        /// </summary>
        private SettingInfo prevSettingInfo_;
        /// <summary>
        /// Textures created while building upload bytes. UnloadResources destroys them before each
        /// rebuild on Apply and on Close, and nothing else frees them.
        /// </summary>
        private List<Texture2D> createTexture2DList_;
        /// <summary>
        /// Set by OnClickedPlayRange and destroyed and cleared by OnClickedReturnPopup.
        /// </summary>
        private PlayVideoRange playVideoRange_;

        /// <summary>
        /// Cast to int for the update request and cast back from ActionInfo.gimmickType in
        /// OnChangeThumbnailAction, so the member order is part of the data exchanged with the
        /// server. None means no type toggle is on, and IsNotEntered reports it.
        /// </summary>
        public enum GimmickType {
            None,
            Pdf,
            MovieOnDemand,
            MovieLive,
            Webview,
            Browser,
            Image,
            ShareCamera
        }

        /// <summary>
        /// Chooses how OpenFileBrowser stores a picked path and how MakeFileBytes turns a path into
        /// bytes.
        /// </summary>
        public enum FileType { 
            Thumbnail,
            Pdf,
            Image
        }
        //[09/26]　再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
        public enum PlayMovieAreaType {
            /// <summary>
            /// Circle uses one radius value and Rectangle uses a width and a depth. The int values
            /// (0 and 1) are sent to the server, read back from saved content, and used as indices
            /// into the area-type toggle lists.
            /// </summary>
            Circle,
            Rectangle
        }

        /// <summary>
        /// Filled by JsonUtility in OnChangeThumbnailAction, so field names must match the JSON
        /// keys, and playMovieAreaType arrives as its int value.
        /// </summary>
        public class ActionInfo {
            public int roomId;
            public int gimmickType;
            public string gimmickName;
            public int contentNumber;
            public string path;
            public string thumbnailPath;
            public string url;
            public bool isMovieSync;
            public bool isMovieLoop;
            public bool isMovieAutoPlay;
            public float playMovieRange;
            public bool isPdfDownload;
            public bool isPdfSync;
            public bool isPdfSyncAvailableToAllUsers;
            public bool isImageFullScreen;
            public float playShareCameraRange;
            public int thumbnailNumber;
            public string fileName;
            public bool isShareCameraAvailableToAllUsers;
            public int shareCameraBitrate;
            public bool isReset;
            //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
            public PlayMovieAreaType playMovieAreaType;
            public float rectangleWidthPlayMovieRange;
            public float rectangleDepthPlayMovieRange;                      
        }

        //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
        public class SettingInfo {

            /// <summary>
            /// Every part of SettingInfo is a struct stored in a field. Code such as
            /// curSettingInfo_.pdfInfo.isSync = true edits the stored value in place, but copying a
            /// part into a local variable and editing that would change only the copy.
            /// </summary>
            public struct GimmickTypeInfo {
                public GimmickType gimmickType;

                public GimmickTypeInfo(GimmickType type) {
                    this.gimmickType = type;
                }
            }

            /// <summary>
            /// filePath holds either a local path from the file picker or an http(s) URL set from
            /// the server cache. fileBytes is filled only for local paths, when
            /// SetCurrentSettingInfo builds the upload.
            /// </summary>
            public struct ThumbnailInfo {
                public string fileName;
                public string filePath;
                public byte[] fileBytes;

                public ThumbnailInfo(string name, string path, byte[] bytes) {
                    this.fileName = name;
                    this.filePath = path;
                    this.fileBytes = bytes;
                }
            }

            /// <summary>
            /// isSync decides whether the thumbnail is rendered from the PDF's first page instead
            /// of being picked, and several thumbnail checks outside PDF handling test it as well.
            /// </summary>
            public struct PdfInfo {
                public bool isSave;
                public bool isSync;
                public bool isAvailableToAllUsers;
                public string fileName;
                public string filePath;
                public byte[] fileBytes;

                public PdfInfo(bool isSaveFlag, bool isSyncFlag, bool isAvailableToAllUsersFlag, string name, string path, byte[] bytes) {
                    this.isSave = isSaveFlag;
                    this.isSync = isSyncFlag;
                    this.isAvailableToAllUsers = isAvailableToAllUsersFlag;
                    this.fileName = name;
                    this.filePath = path;
                    this.fileBytes = bytes;
                }
            }

            /// <summary>
            /// Range values are kept as raw input text and parsed only where needed, so empty or
            /// malformed text stays until the validators or OnClickedPlayRange look at it.
            /// </summary>
            public struct MovieInfo {
                public bool isLoop;
                public bool isSync;
                public bool isAutoPlay;
                public PlayMovieAreaType playMovieAreaType;                                 //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
                public string playRange;
                public string rectangleWidthPlayMovieRange;                                 //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
                public string rectangleDepthPlayMovieRange;                                 //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
                public string playUrl;

                public MovieInfo(bool isLoopFlag, bool isSyncFlag,bool isAutoPlayFlag, PlayMovieAreaType areaType, string range, string width, string depth, string url) {
                    this.isLoop = isLoopFlag;
                    this.isSync = isSyncFlag;
                    this.isAutoPlay = isAutoPlayFlag;
                    this.playMovieAreaType = areaType;
                    this.playRange = range;
                    this.rectangleWidthPlayMovieRange = width;                              //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
                    this.rectangleDepthPlayMovieRange = depth;                              //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
                    this.playUrl = url;
                }
            }

            public struct WebviewInfo {
                public string openUrl;

                public WebviewInfo(string url) {
                    this.openUrl = url;
                }
            }

            public struct BrowserInfo {
                public string openUrl;

                public BrowserInfo(string url) {
                    this.openUrl = url;
                }
            }

            public struct ImageInfo {
                public bool isFullScreen;
                public string fileName;
                public string filePath;
                public byte[] fileBytes;

                public ImageInfo(bool isFullScreenFlag, string name, string path, byte[] bytes) {
                    this.isFullScreen = isFullScreenFlag;
                    this.fileName = name;
                    this.filePath = path;
                    this.fileBytes = bytes;
                }
            }

            public struct ShareCameraInfo {
                public bool isAvailableToAllUsers;
                public string playRange;
                public int playBitrate;

                public ShareCameraInfo(bool isAvailableToAllUsersFlag, string range,int bitrate) {
                    this.isAvailableToAllUsers = isAvailableToAllUsersFlag;
                    this.playRange = range;
                    this.playBitrate = bitrate;
                }
            }

            /// <summary>
            /// Set true only by MakePrevSettingInfo for a gimmick with saved content and by the
            /// Apply completion callback.
            /// </summary>
            public bool isPrevInfo = false;
            /// <summary>
            /// The defaults form a blank setting: no type, empty strings, null byte arrays, Circle
            /// area and bitrate 0. ResetCurrentSettingInfo relies on these when no saved setting
            /// exists.
            /// </summary>
            public GimmickTypeInfo gimmickTypeInfo = new GimmickTypeInfo(GimmickType.None);
            public ThumbnailInfo thumbnailInfo = new ThumbnailInfo(string.Empty, string.Empty, null);
            public PdfInfo pdfInfo = new PdfInfo(false, false, false, string.Empty, string.Empty, null);
            public MovieInfo movieInfo = new MovieInfo(false, false, false, PlayMovieAreaType.Circle, string.Empty, string.Empty, string.Empty, string.Empty);                      //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
            public WebviewInfo webviewInfo = new WebviewInfo(string.Empty);
            public BrowserInfo browserInfo = new BrowserInfo(string.Empty);
            public ImageInfo imageInfo = new ImageInfo(false, string.Empty, string.Empty, null);
            public ShareCameraInfo shareCameraInfo = new ShareCameraInfo(false, string.Empty, 0);

            /// <summary>
            /// MemberwiseClone copies the struct fields by value, but reference members inside
            /// them, such as the fileBytes arrays, are shared by both objects.
            /// </summary>
            public SettingInfo ShallowCopy() {
                return (SettingInfo)this.MemberwiseClone();
            }

            /// <summary>
            /// The returned object is the memberwise clone from ShallowCopy. Its struct parts are
            /// independent copies, while any fileBytes arrays stay shared with this instance.
            /// </summary>
            public SettingInfo DeepCopy() {
                var info = ShallowCopy();
                this.isPrevInfo = info.isPrevInfo;
                this.gimmickTypeInfo = info.gimmickTypeInfo;
                this.thumbnailInfo = info.thumbnailInfo;
                this.pdfInfo = info.pdfInfo;
                this.movieInfo = info.movieInfo;
                this.webviewInfo = info.webviewInfo;
                this.browserInfo = info.browserInfo;
                this.imageInfo = info.imageInfo;
                return info;
            }
        }

        public void Initialize() {

            // Localized texts are matched to the serialized labels by the enum names, in the
            // enum's order.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(Core.Language.LocalizeTextLabel.TEXT_UI_GIMMICKSETTINGPOPUP)));

            // These must exist before MakePrevSettingInfo runs, because its toggle changes reach
            // handlers that write into curSettingInfo_ and read prevSettingInfo_.
            curSettingInfo_ = new SettingInfo();
            prevSettingInfo_ = new SettingInfo();
            createTexture2DList_ = new List<Texture2D>();

            //UiColliderCallbackerの設定
            callbackerReset_.Callback = this.OnClickedReset;
            callbackerClose_.Callback = this.OnClickedClose;
            callbackerApply_.Callback = this.OnClickedApply;
            callbackerSelectPdfFile_.Callback = this.OnClickedSelectPdfFile;
            callbackerSelectThumbnailFile_.Callback = this.OnClickedSelectThumbnailFile;
            callbackerSelectImageFile_.Callback = this.OnClickedSelectImageFile;
            callbackerOnDemandNoSyncVideoPlayRange_.Callback = this.OnClickedPlayRange;
            callbackerOnDemandNoSyncRectangleVideoPlayRange_.Callback = this.OnClickedPlayRange;        //[09/26]　VOD（デバイス同期しない）の場合の再生範囲確認を追加
            callbackerOnDemandSyncVideoPlayRange_.Callback = this.OnClickedPlayRange;        //[09/25]　VOD（デバイス同期する）の場合の再生範囲確認を追加
            callbackerOnDemandSyncRectangleVideoPlayRange_.Callback = this.OnClickedPlayRange;        //[09/26]　VOD（デバイス同期する）の場合の再生範囲確認を追加
            callbackerLiveVideoPlayRange_.Callback = this.OnClickedPlayRange;
            callbackerLiveRectangleVideoPlayRange_.Callback = this.OnClickedPlayRange;      //[09/26]Liveで再生範囲が長方形を追加  
            callbackerShareCameraPlayRange_.Callback = this.OnClickedPlayRange;
            callbackerReturnPopup_.Callback = this.OnClickedReturnPopup;

            //ToggleのActionの設定
            foreach (Toggle toggle in gimmickTypeToggleList_) {
                // A group change raises onValueChanged both on the toggle turned off (false) and
                // on the one turned on (true), so the handler gets both calls. These listeners are
                // added before MakePrevSettingInfo so that loading the saved type through isOn
                // also lays out its panel.
                toggle.onValueChanged.AddListener(this.OnValueChangeGimmickType);
            }

            //[09/26]　新たに追加した機能（再生範囲指定方法：VOD（deviceSYNCしない、deviceSYNCする、Live）,長方形範囲でオフラインに対する記述追加)
            foreach (Toggle toggle in onDemandNoSyncMoviePlayAreaTypeToggleList_) {
                // Area-type listeners are likewise live during loading, so MakePrevSettingInfo's
                // isOn on these lists shows the right circle or rectangle panel.
                toggle.onValueChanged.AddListener(this.OnValueChangeOnDemandNoSyncMoviePlayAreaType);
            }
            foreach (Toggle toggle in onDemandSyncMoviePlayAreaTypeToggleList_) {
                toggle.onValueChanged.AddListener(this.OnValueChangeOnDemandSyncMoviePlayAreaType);
            }
            foreach (Toggle toggle in liveMoviePlayAreaTypeToggleList_) {
                toggle.onValueChanged.AddListener(this.OnValueChangeLiveMoviePlayAreaType);
            }

            // Options come straight from the serialized list, and the listener is added before
            // loading, so MakePrevSettingInfo's change of the dropdown value also reaches
            // OnValueChangeShareCameraBitrate.
            shareCameraBitrateDropdown_.ClearOptions();
            shareCameraBitrateDropdown_.AddOptions(shareCameraBitrateList_);
            shareCameraBitrateDropdown_.onValueChanged.AddListener(this.OnValueChangeShareCameraBitrate);

            //shareCameraDefaultBitrate_から取得したデフォルト値をDropdownに設定
            shareCameraBitrateDropdown_.value = shareCameraBitrateList_.IndexOf(shareCameraDefaultBitrate_);
            // The default string is parsed without removing the 13_1 text. If it is not a plain
            // integer, TryParse leaves bitrate at 0, and if it is not in the list, IndexOf above
            // yields -1.
            int.TryParse(shareCameraDefaultBitrate_,out int bitrate);
            // This value is written before MakePrevSettingInfo, which ends by replacing
            // curSettingInfo_ with a copy of the loaded setting.
            curSettingInfo_.shareCameraInfo.playBitrate = bitrate;

            // Runs while the type, area and bitrate listeners are live but before the field and
            // option-toggle listeners below exist. Filling those fields and toggles during loading
            // therefore does not run their handlers, and their errors stay off.
            MakePrevSettingInfo();

            //InputFieldのActionの設定
            pdfSaveToggle_.onValueChanged.AddListener(this.OnValueChangePdfSave);
            // A single handler serves both all-users toggles. It decides by the current gimmick
            // type which part of curSettingInfo_ receives the value.
            pdfAvailableToAllUsersToggle_.onValueChanged.AddListener(this.OnValueChangeAvailableToAllUsers);
            movieLoopToggle_.onValueChanged.AddListener(this.OnValueChangeMovieLoop);
            shareCameraAvailableToAllUsersToggle_.onValueChanged.AddListener(this.OnValueChangeAvailableToAllUsers);
            shareCameraAdvancedSettingToggle_.onValueChanged.AddListener(this.OnValueChangeShareCameraAdvancedSetting);

            // The URL listeners ignore the value and only clear error objects, because
            // SetCurrentSettingInfo reads the URL text from the field on Apply.
            onDemandNoSyncMovieUrlInputField_.onValueChanged.AddListener(this.OnValueChangeMovieUrl);
            onDemandSyncMovieUrlInputField_.onValueChanged.AddListener(this.OnValueChangeMovieUrl);
            // Range listeners write into the single movieInfo shared by all three movie variants,
            // whichever variant's field changed.
            onDemandNoSyncMoviePlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangePlayVideoRange);
            onDemandNoSyncMovieRectangleWidthPlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangeRectangleWidthPlayVideoRange);    //[09/26]　新たに追加、VOD long方形の横再生範囲
            onDemandNoSyncMovieRectangleDepthPlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangeRectangleDepthPlayVideoRange);    //[09/26]　新たに追加、VOD long方形の縦再生範囲
            onDemandSyncMoviePlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangePlayVideoRange);
            onDemandSyncMovieRectangleWidthPlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangeRectangleWidthPlayVideoRange);    //[09/26]　新たに追加、VOD long方形の横再生範囲
            onDemandSyncMovieRectangleDepthPlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangeRectangleDepthPlayVideoRange);    //[09/26]　新たに追加、VOD long方形の縦再生範囲
            liveMovieUrlInputField_.onValueChanged.AddListener(this.OnValueChangeMovieUrl);
            liveMoviePlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangePlayVideoRange);
            liveMovieRectangleWidthPlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangeRectangleWidthPlayVideoRange);    //[09/26] 新たに追加、Live long方形の横再生範囲
            liveMovieRectangleDepthPlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangeRectangleDepthPlayVideoRange);    //[09/26] 新たに追加、Live long方形の縦再生範囲
            shareCameraPlayRangeInputField_.onValueChanged.AddListener(this.OnValueChangePlayShareCameraRange);
            webUrlInputField_.onValueChanged.AddListener(this.OnValueChangeWebviewUrl);
            browserUrlInputField_.onValueChanged.AddListener(this.OnValueChangeBrowserUrl);
            imageFullScreenToggle_.onValueChanged.AddListener(this.OnValueChangeImageFullScreen);
            movieAutoPlayToggle_.onValueChanged.AddListener(this.OnValueChangeMovieAutoPlay);

            // ファイルサイズ上限タイトル
            string defStrSizeLimit = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup10_1");
            // The limit is inserted into the 10_1 format. OpenFileBrowser compares the same number
            // against the picked PDF's size in megabytes.
            pdfFileSelectText_.text = string.Format(defStrSizeLimit, pdfFileSizeLimit);

            //Player移動を停止
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("GimmickSettingPopup");
        }

        /// <summary>
        /// Only the OK button of this confirmation starts ResetSettings, which asks the server to
        /// reset the watched gimmick and then closes this popup. The Reset button is interactable
        /// only when a saved setting exists; MakePrevSettingInfo and the Apply completion set that
        /// state.
        /// </summary>
        public void OnClickedReset() {

            // Stacked, as Apply's confirmation (a plain open made this popup inactive before its OK started ResetSettings).
            PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", true).Initialize(
                title: Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_1"), 
                body: Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup11_1"), 
                btn1: new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => { StartCoroutine(ResetSettings()); }),
                btn2: new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")),
                maxWord: 2000);
        }

        /// <summary>
        /// Closes at once when IsSameSettingInfo finds no difference from the baseline, and
        /// otherwise after a confirmation whose Cancel leaves the popup and its edits untouched. On
        /// either path movement is unlocked before the popup closes.
        /// </summary>
        public void OnClickedClose() {
            if (!IsSameSettingInfo()) {
                PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button").Initialize(
                title: Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_1"), 
                body: Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup6_1"),
                btn1: new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => {
                    //プレイヤー移動を再開
                    SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("GimmickSettingPopup");

                    // OnDestroy does not call UnloadResources, so the textures made by an earlier
                    // Apply are destroyed here, before Close.
                    UnloadResources();
                    Close();
                }),
                btn2: new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")),
                maxWord: 2000);

            } else { 
                //プレイヤー移動を再開
                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("GimmickSettingPopup");

                UnloadResources();
                Close();
            }
        }

        /// <summary>
        /// SetCurrentSettingInfo must run first, because the validators read URLs, ranges and paths
        /// from curSettingInfo_ rather than from the fields. All four checks run into locals before
        /// the if, so every failing check lights its own error object in one pass. When several
        /// range checks hit the same field, the text set last stays: IsNotEntered's 8_1 over
        /// IsNotInputRange's 8_3 over IsPlayRangeDecimalOver's 8_2.
        /// </summary>
        public void OnClickedApply() {
            SetCurrentSettingInfo();
            bool isPlayRangeDecimalOver = this.IsPlayRangeDecimalOver();
            bool isNotInputRange = this.IsNotInputRange();
            bool isNotEntered = this.IsNotEntered();
            bool isSettableUrl = this.IsSettableUrl();
            if (isPlayRangeDecimalOver || isNotInputRange || isNotEntered || !isSettableUrl) {
                // The notice body is 1_2 when something required is missing, and 7_1 when only
                // range format or URL checks failed.
                string message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(isNotEntered ? "text_ui_custom_gimmicksettingpopup1_2" : "text_ui_custom_gimmicksettingpopup7_1");
                // Stacked, as the confirmation below: a plain open closed this popup, to which the notice's OK did not return.
                PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", true).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup1_1"), message);
            } else {
                // Stacked: a plain open closed this popup (made it inactive), so the OK could not start ApplySettings on it.
                PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", true).Initialize(
                title: Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_1"), 
                body: Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_2"),
                btn1: new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => {
                    // curSettingInfo_ as built by SetCurrentSettingInfo above is what
                    // ApplySettings sends. Edits made while the confirmation is open do not pass
                    // through SetCurrentSettingInfo again, except the ones that listeners store
                    // directly.
                    StartCoroutine(ApplySettings());
                }),
                btn2: new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")),
                maxWord: 2000);
            }
        }

        /// <summary>
        /// Only .pdf files are offered. The size limit is checked in OpenFileBrowser's callback,
        /// not here.
        /// </summary>
        public void OnClickedSelectPdfFile() {
            ExtensionFilter[] extensions = new[]
            {
                new ExtensionFilter("PDF Files", "pdf"),
            };
            this.OpenFileBrowser(extensions, FileType.Pdf);
        }

        /// <summary>
        /// PNG and JPEG are offered because MakeFileBytes decodes them with Texture2D.LoadImage and
        /// re-encodes them as PNG.
        /// </summary>
        public void OnClickedSelectThumbnailFile() {
            ExtensionFilter[] extensions = new[]
            {
                new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
            };
            this.OpenFileBrowser(extensions, FileType.Thumbnail);
        }

        public void OnClickedSelectImageFile() {
            ExtensionFilter[] extensions = new[]
            {
                new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
            };
            // The picked image also becomes the thumbnail in OpenFileBrowser's callback.
            this.OpenFileBrowser(extensions, FileType.Image);
        }

        //[09/26]　新たに追加した機能（再生範囲指定方法：VOD、Live,長方形範囲）を追加
        public void OnClickedPlayRange() {
            // Previews the play range on the watched gimmick in the world. It validates the values
            // for the current type, takes a circle radius or a rectangle width and depth, hides
            // the popup behind a return button and attaches a PlayVideoRange to the gimmick. For
            // types other than on-demand, live and share camera nothing is checked, and the
            // defaults of range 0 and Circle are used.
            bool isError = false;
            float range = 0f;
            Vector2 rectangleRange;
            rectangleRange = new Vector2(0f,0f);
            PlayMovieAreaType playAreaType = PlayMovieAreaType.Circle;

            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                case GimmickType.MovieOnDemand:
                    // The three checks are tried in order and each lights an error object as a
                    // side effect, so only the first failure's message is shown. float.Parse below
                    // is reached only when the fields of the current area type are non-empty, at
                    // least 1, and have at most one decimal digit.
                    if (IsNullOrEmpty()) {
                        //円範囲、長方形範囲のビデオ再生範囲を入れる　もしくは　0以下の数字が入った場合、isErrorをtrueにしてエラー文表示
                        isError = true;
                    } else if (IsNotInputRange()) {
                        //再生範囲に1以上入っていない場合、isErrorをtrueにしてエラー文表示
                        isError = true;
                    } else if (IsPlayRangeDecimalOver()) {
                        //再生範囲に小数点以下が入っていた場合、isErrorをtrueにしてエラー文表示
                        isError = true;
                    } else {
                        // 円範囲、長方形範囲のどちらか
                        playAreaType = curSettingInfo_.movieInfo.playMovieAreaType;

                        switch (playAreaType) {

                            case PlayMovieAreaType.Circle:
                                // Example: a playRange of "12.5" gives range 12.5. A rectangle of
                                // "10" by "4" gives rectangleRange (10, 4), and the radius stays
                                // 0.
                                range = float.Parse(curSettingInfo_.movieInfo.playRange);
                                break;

                            case PlayMovieAreaType.Rectangle:
                                rectangleRange.x = float.Parse(curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange);
                                rectangleRange.y = float.Parse(curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);
                                break;
                        }
                    }
                    break;

                // Same checks as the on-demand case. Both read the shared movieInfo, which holds
                // the live fields after the live toggle was switched on or a live field changed.
                case GimmickType.MovieLive:
                    if (IsNullOrEmpty()) {
                        //円範囲、長方形範囲のビデオ再生範囲を入れる　もしくは　0以下の数字が入った場合、isErrorをtrueにしてエラー文表示
                        isError = true;
                    } else if (IsNotInputRange()) {
                        //再生範囲に1以上入っていない場合、isErrorをtrueにしてエラー文表示
                        isError = true;
                    } else if (IsPlayRangeDecimalOver()) {
                        //再生範囲に小数点以下が入っていた場合、isErrorをtrueにしてエラー文表示
                        isError = true;
                    } else {
                        // 円範囲、長方形範囲のどちらか
                        playAreaType = curSettingInfo_.movieInfo.playMovieAreaType;

                        switch (playAreaType) {

                            case PlayMovieAreaType.Circle:
                                range = float.Parse(curSettingInfo_.movieInfo.playRange);
                                break;

                            case PlayMovieAreaType.Rectangle:
                                rectangleRange.x = float.Parse(curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange);
                                rectangleRange.y = float.Parse(curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);
                                break;
                        }
                    }
                    break;

                // The share camera path checks only for empty text. Its range goes to float.Parse
                // without the at-least-1 and decimal checks used for movies, and its area type
                // stays Circle.
                case GimmickType.ShareCamera:
                    if (string.IsNullOrEmpty(curSettingInfo_.shareCameraInfo.playRange)) {
                        this.shareCameraPlayRangeErrorObj_.SetActive(true);
                        isError = true;
                    } else {
                        range = float.Parse(curSettingInfo_.shareCameraInfo.playRange);
                    }
                    break;
            }
            // Returning here keeps the popup visible with its error objects on.
            if(isError){
                //エラーを含んでいれば、確認処理を行わない
                return;
            }

            // The share-restart UI is closed for the preview and reopened by OnClickedReturnPopup
            // if sharing is still running then.
            if (SingletonMonoBehaviour<ShareContentManager>.Instance.IsSharing() && SingletonMonoBehaviour<ShareContentManager>.Instance.shareRestartInfo.isView_) {
                SingletonMonoBehaviour<ShareContentManager>.Instance.shareRestartInfo.Close();
            }
            //Footerのボタンを非表示させる
            SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.SwitchDispUIButton(EditMenuCanvas.FooterType.GimmickEdit, false);
            SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.SwitchDispUIButton(EditMenuCanvas.FooterType.NotSpeakerAreaEditOn, false);
            
            // Only the world thumbnail whose GimmickName equals the watched gimmick receives the
            // preview, and the loop stops at the first match. If none matches, the popup stays as
            // it is.
            foreach (var gimmick in IW_BridgeGimmick.instance.WorldThumbnails) {
                if (SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName == gimmick.GimmickName){
                    // CreatePlayVideoRange builds the preview under the gimmick's transform.
                    // Initialize takes one value for a circle and two for a rectangle.
                    playVideoRange_ = PlayVideoRange.CreatePlayVideoRange(gimmick.transform);

                    switch (playAreaType) {

                        case PlayMovieAreaType.Circle:
                            playVideoRange_.Initialize(range);
                            break;

                        case PlayMovieAreaType.Rectangle:
                            playVideoRange_.Initialize(rectangleRange.x, rectangleRange.y);
                            break;
                    }
                    // The popup's contents and mask are hidden rather than closed, so
                    // curSettingInfo_ and the field texts survive until the user returns through
                    // callbackerReturnPopup_.
                    parentObj_.SetActive(false);
                    PopupManager.Instance.HidePopupMask();
                    callbackerReturnPopup_.gameObject.SetActive(true);

                    //プレイヤー移動を開始
                    SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("GimmickSettingPopup");
                    // Movement is unlocked so the user can walk around the preview;
                    // OnClickedReturnPopup locks it again under the same key.
                    break;
                }
            }
        }

        /// <summary>
        /// Reverses OnClickedPlayRange step by step: it restores the share-restart UI and footer
        /// buttons, shows the popup and its mask, destroys the preview and locks movement again. It
        /// expects playVideoRange_ to be set, as the return button is switched on only after a
        /// preview is created.
        /// </summary>
        public void OnClickedReturnPopup() {
            if (SingletonMonoBehaviour<ShareContentManager>.Instance.IsSharing() && !SingletonMonoBehaviour<ShareContentManager>.Instance.shareRestartInfo.isView_) {
                SingletonMonoBehaviour<ShareContentManager>.Instance.shareRestartInfo.Open();
            }
            
            SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.SwitchDispUIButton(EditMenuCanvas.FooterType.GimmickEdit, true);
            SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.SwitchDispUIButton(EditMenuCanvas.FooterType.NotSpeakerAreaEditOn, true);
            
            callbackerReturnPopup_.gameObject.SetActive(false);
            parentObj_.SetActive(true);
            PopupManager.Instance.SetPopupMask();
            playVideoRange_.Destroy();
            playVideoRange_ = null;

            //プレイヤー移動を停止
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("GimmickSettingPopup");
        }

        /// <summary>
        /// Runs for every type toggle. On switch-on it resets curSettingInfo_, sets the type and
        /// sync flags from the toggle's GameObject name, shows exactly the one matching panel from
        /// settingUIList_, and lays out the area panel for the movie variants. Switch-off sets the
        /// type to None and hides every panel and the thumbnail picker.
        /// </summary>
        public void OnValueChangeGimmickType(bool state) {
            if (state) {
                // Resetting first means a type switch discards unsaved edits. With a saved
                // setting, curSettingInfo_ becomes a copy of it before gimmickType is overwritten
                // below, so values of the saved type stay in the copy.
                ResetCurrentSettingInfo();

                //サムネ画像使用方法UIを表示
                if (!thumbnailSettingUIObj_.activeSelf) {
                    thumbnailSettingUIObj_.SetActive(true);
                }
 
                // The handler receives only the bool, so the active toggle is asked from the
                // group. First throws if the group reports no active toggle.
                Toggle toggleNow = gimmickTypeToggleGroup_.ActiveToggles().First();
                GameObject uiObj = null;

                // These names must match the toggle GameObjects in the scene. An unmatched name
                // leaves uiObj null and the type unchanged, and the loop below then hides every
                // panel.
                switch (toggleNow.name) {
                    case "Toggle_PdfLocal":
                        uiObj = settingUIList_[0];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Pdf;
                        // The local PDF variant clears sync and all-users and hides the all-users
                        // checkbox, which is shown only for the synced variant.
                        curSettingInfo_.pdfInfo.isSync = false;
                        curSettingInfo_.pdfInfo.isAvailableToAllUsers = false;
                        pdfSettingTitleText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup17_1");
                        if (pdfAvailableToAllUsersToggle_.gameObject.activeSelf) {                                //トグルがアクティブだったら
                            pdfAvailableToAllUsersToggle_.gameObject.SetActive(false);                            //新たに追加、全員に共有チェックボックスをFalseにする 
                        }
                        break;
                    case "Toggle_PdfSync":
                        uiObj = settingUIList_[0];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Pdf;
                        // A synced PDF hides the thumbnail picker because SetCurrentSettingInfo
                        // renders the thumbnail from the PDF's first page, and IsNotEntered does
                        // not require a thumbnail in that case.
                        curSettingInfo_.pdfInfo.isSync = true;
                        if (thumbnailSettingUIObj_.activeSelf) {
                            thumbnailSettingUIObj_.SetActive(false);
                        }
                        pdfSettingTitleText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup17_2");
                        if (!pdfAvailableToAllUsersToggle_.gameObject.activeSelf) {                              //トグルが非アクティブだったら
                            pdfAvailableToAllUsersToggle_.gameObject.SetActive(true);                            //新たに追加、全員に共有チェックボックスをTrue
                        }
                        break;
                    //[Live0826修正]
                    //トグル区別修正
                    case "Toggle_MovieOnDemandLocal":
                        uiObj = settingUIList_[1];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.MovieOnDemand;
                        curSettingInfo_.movieInfo.isSync = false;
                        // pdfInfo.isSync is cleared for every non-PDF type because
                        // SetCurrentSettingInfo, IsNotEntered and MakeFileBytes test it regardless
                        // of gimmick type. A leftover true would drop the thumbnail requirement
                        // and send a picked image to the PDF renderer.
                        curSettingInfo_.pdfInfo.isSync = false;
                        //[09/26]再生範囲指定方法（VOD、デバイス同期しない）新たに追加
                        //Movieの再生範囲指定（円範囲、長方形範囲）を追加、curSettingInfoをオンデマンド同期shine,オン同期なしに追加
                        curSettingInfo_.movieInfo.playRange = onDemandNoSyncMoviePlayRangeInputField_.text;
                        curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange = onDemandNoSyncMovieRectangleWidthPlayRangeInputField_.text;                    //[09/26] 上書きとOn-Demand同期wht No
                        curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange = onDemandNoSyncMovieRectangleDepthPlayRangeInputField_.text;                    //[09/26] 上書きとOn-Demand同期wht No
                        break;
                    case "Toggle_MovieOnDemandSync":
                        uiObj = settingUIList_[2];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.MovieOnDemand;
                        curSettingInfo_.movieInfo.isSync = true;
                        curSettingInfo_.pdfInfo.isSync = false;
                        //[09/26]再生範囲指定方法（VOD、デバイス同期する）新たに追加
                        //Movieの再生範囲指定（円範囲、長方形範囲）を追加、curSettingInfoをオンデマンド同期shine,オン同期ありに追加
                        curSettingInfo_.movieInfo.playRange = onDemandSyncMoviePlayRangeInputField_.text;
                        curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange = onDemandSyncMovieRectangleWidthPlayRangeInputField_.text;                          //[09/26] 長方形重複同期あり
                        curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange = onDemandSyncMovieRectangleDepthPlayRangeInputField_.text;                          //[09/26] 長方形重複同期あり
                        // Only this branch changes the loop toggle's visibility.
                        // SetCurrentSettingInfo forces isLoop to false for the variant without
                        // sync.
                        movieLoopToggle_.gameObject.SetActive(true);
                        break;
                    case "Toggle_MovieLive":
                        // The live branch leaves movieInfo.isSync as the reset left it; live
                        // validation and error objects do not look at it.
                        uiObj = settingUIList_[3];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.MovieLive;
                        curSettingInfo_.pdfInfo.isSync = false;
                        curSettingInfo_.movieInfo.playRange = liveMoviePlayRangeInputField_.text;
                        curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange = liveMovieRectangleWidthPlayRangeInputField_.text;                                //[09/26] Live, 長方形重複
                        curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange = liveMovieRectangleDepthPlayRangeInputField_.text;                                //[09/26] Live, 長方形重複
                        break;
                    case "Toggle_Webview":
                        uiObj = settingUIList_[4];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Webview;
                        curSettingInfo_.pdfInfo.isSync = false;
                        break;
                    case "Toggle_Browser":
                        uiObj = settingUIList_[5];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Browser;
                        curSettingInfo_.pdfInfo.isSync = false;
                        break;
                    // Images hide the thumbnail picker because OpenFileBrowser stores a picked
                    // image as the thumbnail too.
                    case "Toggle_Image":
                        if (thumbnailSettingUIObj_.activeSelf) {
                            thumbnailSettingUIObj_.SetActive(false);
                        }
                        uiObj = settingUIList_[6];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.Image;
                        curSettingInfo_.pdfInfo.isSync = false;
                        break;
                    case "Toggle_ShareCamera":
                        uiObj = settingUIList_[7];
                        curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.ShareCamera;
                        curSettingInfo_.pdfInfo.isSync = false;
                        break;
                }
                // Exactly one panel stays active. This relies on settingUIList_ holding the panel
                // objects that the branches above refer to by index.
                foreach (GameObject obj in settingUIList_) {
                    if (obj == uiObj) {
                        obj.SetActive(true);
                    } else {
                        obj.SetActive(false);                    
                    }
                }

                //[09/26]　修正
                switch (toggleNow.name) {
                    // Runs after the panels are switched, so playMovieAreaType and the visible
                    // range panel follow this variant's area-type group. That matters because the
                    // reset may have brought in the area type of another saved variant.
                    case "Toggle_MovieOnDemandLocal":
                        this.ChangeMoviePlayAreaType(onDemandNoSyncMoviePlayAreaTypeToggleGroup_, onDemandNoSyncMoviePlayAreaTypeSettingUIList_);
                        break;
                    case "Toggle_MovieOnDemandSync":
                        this.ChangeMoviePlayAreaType(onDemandSyncMoviePlayAreaTypeToggleGroup_, onDemandSyncMoviePlayAreaTypeSettingUIList_);
                        break;
                    case "Toggle_MovieLive":
                        this.ChangeMoviePlayAreaType(liveMoviePlayAreaTypeToggleGroup_, liveMoviePlayAreaTypeSettingUIList_);
                        break;
                }

            } else {
                // With None left, IsNotEntered reports the missing type and a missing thumbnail on
                // Apply, and OnClickedPlayRange falls back to its defaults.
                curSettingInfo_.gimmickTypeInfo.gimmickType = GimmickType.None;
                if (thumbnailSettingUIObj_.activeSelf) {
                    thumbnailSettingUIObj_.SetActive(false);
                }
                foreach (GameObject obj in settingUIList_) {
                    if (obj.activeSelf) {
                        obj.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// The three area-type handlers differ only in the group and panel list they pass. They act
        /// on switch-on only, because the group also raises false on the toggle being turned off.
        /// </summary>
        public void OnValueChangeOnDemandNoSyncMoviePlayAreaType(bool state) {
            if (state) {
                ChangeMoviePlayAreaType(onDemandNoSyncMoviePlayAreaTypeToggleGroup_, onDemandNoSyncMoviePlayAreaTypeSettingUIList_);
            }
        }

        public void OnValueChangeOnDemandSyncMoviePlayAreaType(bool state) {
            if (state) {
                ChangeMoviePlayAreaType(onDemandSyncMoviePlayAreaTypeToggleGroup_, onDemandSyncMoviePlayAreaTypeSettingUIList_);
            }
        }

        public void OnValueChangeLiveMoviePlayAreaType(bool state) {
            if (state) {
                ChangeMoviePlayAreaType(liveMoviePlayAreaTypeToggleGroup_, liveMoviePlayAreaTypeSettingUIList_);
            }
        }

        /// <summary>
        /// Clears all three movie range error objects, whichever field they referred to. It then
        /// sets playMovieAreaType from the group's active toggle and shows panel 0 for the circle
        /// or panel 1 for the rectangle, hiding the other.
        /// </summary>
        private void ChangeMoviePlayAreaType(ToggleGroup toggleGroup, List<GameObject> settingUIList) {
            if (onDemandNoSyncMoviePlayRangeErrorObj_.activeSelf) {
                onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(false);
            }
            if (onDemandSyncMoviePlayRangeErrorObj_.activeSelf) {
                onDemandSyncMoviePlayRangeErrorObj_.SetActive(false);
            }
            if (liveMoviePlayRangeErrorObj_.activeSelf) {
                liveMoviePlayRangeErrorObj_.SetActive(false);
            }

            // Names must match the toggle GameObjects. Any other name leaves uiObj null, so both
            // panels are hidden and playMovieAreaType keeps its previous value.
            Toggle toggleNow = toggleGroup.ActiveToggles().First();
            GameObject uiObj = null;

            switch (toggleNow.name) {
                case "Toggle_CircleArea":
                    uiObj = settingUIList[0];
                    curSettingInfo_.movieInfo.playMovieAreaType = PlayMovieAreaType.Circle;
                    break;
                case "Toggle_RectangleArea":
                    uiObj = settingUIList[1];
                    curSettingInfo_.movieInfo.playMovieAreaType = PlayMovieAreaType.Rectangle;
                    break;
            }
            foreach (GameObject obj in settingUIList) {
                if (obj == uiObj) {
                    obj.SetActive(true);
                } else {
                    obj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// isSave is sent as an int in ApplySettings. MakePrevSettingInfo sets this toggle from the
        /// saved isPdfDownload flag before the listener exists.
        /// </summary>
        public void OnValueChangePdfSave(bool state) {
            curSettingInfo_.pdfInfo.isSave = state;
        }

        /// <summary>
        /// For on-demand without sync, SetCurrentSettingInfo overrides this with false on Apply.
        /// </summary>
        public void OnValueChangeMovieLoop(bool state) {
            curSettingInfo_.movieInfo.isLoop = state;
        }

        public void OnValueChangePlayVideoRange(string value) {
            // InputField's text setter also fires this listener, so ResetCurrentSettingInfo's
            // clears write empty strings here too.
            curSettingInfo_.movieInfo.playRange = value;

            //InputField使用時のOnValueChangedの場合、値が入っている時にValueが削除されても実行される
            ChangePlayVideoRange();
        }

        /// <summary>
        /// Width and depth are stored as raw text and are only parsed by the validators and by
        /// OnClickedPlayRange.
        /// </summary>
        public void OnValueChangeRectangleWidthPlayVideoRange(string value) {
            curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange = value;
            //InputField使用時のOnValueChangedの場合、値が入っている時にValueが削除されても実行される
            ChangePlayVideoRange();
        }

        public void OnValueChangeRectangleDepthPlayVideoRange(string value) {
            curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange = value;
            //InputField使用時のOnValueChangedの場合、値が入っている時にValueが削除されても実行される
            ChangePlayVideoRange();
        }

        /// <summary>
        /// Hides only the range error of the variant now chosen, which is found from the gimmick
        /// type and movieInfo.isSync. Errors on other variants stay until ResetCurrentSettingInfo
        /// or ChangeMoviePlayAreaType clears them.
        /// </summary>
        private void ChangePlayVideoRange() {
            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                case GimmickType.MovieOnDemand:
                    if (curSettingInfo_.movieInfo.isSync) {
                        if (onDemandSyncMoviePlayRangeErrorObj_.activeSelf) {
                            onDemandSyncMoviePlayRangeErrorObj_.SetActive(false);
                        }
                    } else {
                        if (onDemandNoSyncMoviePlayRangeErrorObj_.activeSelf) {
                            onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(false);
                        }
                    }
                    break;
                case GimmickType.MovieLive:
                    if (liveMoviePlayRangeErrorObj_.activeSelf) {
                        liveMoviePlayRangeErrorObj_.SetActive(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// The value is ignored because SetCurrentSettingInfo reads the URL from the variant's
        /// field on Apply. Only the current variant's URL error is hidden.
        /// </summary>
        public void OnValueChangeMovieUrl(string value) {
            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                case GimmickType.MovieOnDemand:
                    if (curSettingInfo_.movieInfo.isSync) {
                        if (onDemandSyncMovieUrlErrorObj_.activeSelf) {
                            onDemandSyncMovieUrlErrorObj_.SetActive(false);
                        }
                    } else {
                        if (onDemandNoSyncMovieUrlErrorObj_.activeSelf) {
                            onDemandNoSyncMovieUrlErrorObj_.SetActive(false);
                        }
                    }
                    break;
                case GimmickType.MovieLive:
                    if (liveMovieUrlErrorObj_.activeSelf) {
                        liveMovieUrlErrorObj_.SetActive(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// isFullScreen decides in MakeFileBytes whether an image gimmick's thumbnail keeps its
        /// native size (false) or goes through TextureResize (true).
        /// </summary>
        public void OnValueChangeImageFullScreen(bool state) {
            curSettingInfo_.imageInfo.isFullScreen = state;

            //isFullScreenFlagの切り替えによって、画像サイズが変化するので、改めて選択させないとエラーとする。
            selectThumbnailText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
            thumbnailFileSelectErrorObj_.SetActive(true);
        }

        /// <summary>
        /// This only clears the error. IsSettableUrl writes a message into it again on Apply if the
        /// URL still fails.
        /// </summary>
        public void OnValueChangeWebviewUrl(string text) {
            if (webViewURLErrorObj_.activeSelf) {
                webViewURLErrorObj_.SetActive(false);
            }
        }

        public void OnValueChangeBrowserUrl(string text) {
            if (browserURLErrorObj_.activeSelf) {
                browserURLErrorObj_.SetActive(false);
            }
        }

        /// <summary>
        /// Unlike the URL fields, the share-camera range is stored on every change, and
        /// SetCurrentSettingInfo never reads it from the field.
        /// </summary>
        public void OnValueChangePlayShareCameraRange(string value) {
            curSettingInfo_.shareCameraInfo.playRange = value;
            if (shareCameraPlayRangeErrorObj_.activeSelf) {
                shareCameraPlayRangeErrorObj_.SetActive(false);
            }
        }

        /// <summary>
        /// For any type other than PDF and share camera the value is dropped, so a toggle state
        /// only counts once one of those types is set. MakePrevSettingInfo stores both saved flags
        /// itself before this listener exists.
        /// </summary>
        public void OnValueChangeAvailableToAllUsers(bool state) {
            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                case GimmickType.Pdf:
                    curSettingInfo_.pdfInfo.isAvailableToAllUsers = state;
                    break;
                case GimmickType.ShareCamera:
                    curSettingInfo_.shareCameraInfo.isAvailableToAllUsers = state;
                    break;
            }
        }

        /// <summary>
        /// Grows or shrinks the share-camera panel (settingUIList_[7]) by the advanced panel's
        /// height so the layout makes room for it. Example: a panel height of 400 and an advanced
        /// height of 150 give 550 when shown and 400 again when hidden. Only the y size changes;
        /// the width is kept.
        /// </summary>
        public void OnValueChangeShareCameraAdvancedSetting(bool state) {

            Text text = shareCameraAdvancedSettingToggle_.GetComponentInChildren<Text>();
            RectTransform baseRectTransform = settingUIList_[7].GetComponent<RectTransform>();
            RectTransform addRectTransform = shareCameraAdvancedSettingUIObj_.GetComponent<RectTransform>();
            Vector2 baseSizeDelta = baseRectTransform.sizeDelta;
            Vector2 addSizeDelta = addRectTransform.sizeDelta;

            // On shows the advanced panel and relabels the toggle with 12_1; off hides it and uses
            // 12_2.
            if (state) {
                text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup12_1");
                shareCameraAdvancedSettingUIObj_.SetActive(true);
                baseRectTransform.sizeDelta = new Vector2(baseSizeDelta.x, baseSizeDelta.y + addSizeDelta.y);

            } else {
                text.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup12_2");
                shareCameraAdvancedSettingUIObj_.SetActive(false);
                baseRectTransform.sizeDelta = new Vector2(baseSizeDelta.x, baseSizeDelta.y - addSizeDelta.y);

            }
            // スクロールした場合元に戻らない事象の対処
            StartCoroutine(ScrollBottom());
        }

        /// <summary>
        /// value is the dropdown index. The localized 13_1 text is removed from that label and the
        /// rest is parsed, so a label made of "2000" followed by that text gives 2000. A label that
        /// does not parse leaves playBitrate at 0.
        /// </summary>
        public void OnValueChangeShareCameraBitrate(int value) {
            string text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup13_1");
            int.TryParse(shareCameraBitrateList_[value].Replace(text, ""),out int bitrate);
            curSettingInfo_.shareCameraInfo.playBitrate = bitrate;
        }

        /// <summary>
        /// Sent as an int in ApplySettings. MakePrevSettingInfo sets this toggle only for on-demand
        /// content without sync.
        /// </summary>
        public void OnValueChangeMovieAutoPlay(bool state) {
            curSettingInfo_.movieInfo.isAutoPlay = state;

        }

        //-------------------------以下内部で使用----------------------------

        private void SetCurrentSettingInfo() {
            // Copies field texts into curSettingInfo_ and reads local files into upload bytes,
            // before validation and upload. UnloadResources runs first so that repeated Apply
            // clicks do not pile up the textures MakeFileBytes creates.
            UnloadResources();
            if (!string.IsNullOrEmpty(curSettingInfo_.thumbnailInfo.filePath) && !curSettingInfo_.thumbnailInfo.filePath.Contains("https://") && !curSettingInfo_.thumbnailInfo.filePath.Contains("http://") && !curSettingInfo_.pdfInfo.isSync) {
                curSettingInfo_.thumbnailInfo.fileBytes = MakeFileBytes(curSettingInfo_.thumbnailInfo.filePath, FileType.Thumbnail);
            }

            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                case GimmickType.Pdf:
                    // For a synced PDF, OpenFileBrowser pointed the thumbnail path at the PDF
                    // itself, so the PDF path is passed and MakeFileBytes renders its first page
                    // as the thumbnail.
                    if (!string.IsNullOrEmpty(curSettingInfo_.thumbnailInfo.filePath) && !curSettingInfo_.thumbnailInfo.filePath.Contains("https://") && !curSettingInfo_.thumbnailInfo.filePath.Contains("http://") && curSettingInfo_.pdfInfo.isSync) {
                        curSettingInfo_.thumbnailInfo.fileBytes = MakeFileBytes(curSettingInfo_.pdfInfo.filePath, FileType.Thumbnail);
                    }
                    // The PDF is uploaded as its raw file bytes. A server URL loaded from the
                    // cache is not read, so its bytes stay null.
                    if (!string.IsNullOrEmpty(curSettingInfo_.pdfInfo.filePath) && !curSettingInfo_.pdfInfo.filePath.Contains("https://") && !curSettingInfo_.pdfInfo.filePath.Contains("http://")) {
                        curSettingInfo_.pdfInfo.fileBytes = MakeFileBytes(curSettingInfo_.pdfInfo.filePath, FileType.Pdf);
                    }                    
                    break;

                case GimmickType.MovieOnDemand:
                    // Only the chosen variant's fields are copied, because the three movie
                    // variants share one movieInfo.
                    if (curSettingInfo_.movieInfo.isSync) {
                        curSettingInfo_.movieInfo.playUrl = onDemandSyncMovieUrlInputField_.text;
                        curSettingInfo_.movieInfo.playRange = onDemandSyncMoviePlayRangeInputField_.text;
                        curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange = onDemandSyncMovieRectangleWidthPlayRangeInputField_.text;                      //[09/26] 長方形範囲判定でセット
                        curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange = onDemandSyncMovieRectangleDepthPlayRangeInputField_.text;                      //[09/26]　長方形範囲判定でセット
                    } else {
                        // Loop is forced off for on-demand without sync, whatever the loop toggle
                        // holds.
                        curSettingInfo_.movieInfo.isLoop = false;
                        curSettingInfo_.movieInfo.playUrl = onDemandNoSyncMovieUrlInputField_.text;
                        curSettingInfo_.movieInfo.playRange = onDemandNoSyncMoviePlayRangeInputField_.text;
                        curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange = onDemandNoSyncMovieRectangleWidthPlayRangeInputField_.text;                        //[09/26]　おんぷ同期しない場合のみ長方形範囲セット
                        curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange = onDemandNoSyncMovieRectangleDepthPlayRangeInputField_.text;                        //[09/26]　おんぷ同期しない場合のみ長方形範囲セット
                    }
                    break;

                case GimmickType.MovieLive:
                    //[09/26]　引数に長方形範囲を追加
                    curSettingInfo_.movieInfo.playUrl = liveMovieUrlInputField_.text;
                    curSettingInfo_.movieInfo.playRange = liveMoviePlayRangeInputField_.text;
                    curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange = liveMovieRectangleWidthPlayRangeInputField_.text;                        //[09/26]　新たに追加、Live、長方形範囲セット
                    curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange = liveMovieRectangleDepthPlayRangeInputField_.text;                        //[09/26]　新たに追加、Live、長方形範囲セット
                    break;

                case GimmickType.Webview:
                    curSettingInfo_.webviewInfo.openUrl = webUrlInputField_.text;
                    break;

                case GimmickType.Browser:
                    curSettingInfo_.browserInfo.openUrl = browserUrlInputField_.text;
                    break;

                case GimmickType.Image:
                    // The image bytes are the picked file re-encoded to PNG. OpenFileBrowser also
                    // made this file the thumbnail, which the first check in this method has
                    // already read.
                    if (!string.IsNullOrEmpty(curSettingInfo_.imageInfo.filePath) && !curSettingInfo_.imageInfo.filePath.Contains("https://") && !curSettingInfo_.imageInfo.filePath.Contains("http://")) {
                        curSettingInfo_.imageInfo.fileBytes = MakeFileBytes(curSettingInfo_.imageInfo.filePath, FileType.Image);
                    }
                    break;

                // Share camera has no files or fields to read here, because its range and bitrate
                // are stored by their listeners.
                case GimmickType.ShareCamera:
                    break;
                case GimmickType.None:
                    break;
            }
        }

        /// <summary>
        /// Called on every type switch-on. With a saved setting it restores a copy of it and
        /// refreshes only the image label, leaving field texts as they are. Otherwise it starts a
        /// blank setting and empties every field and label. Both paths hide all error objects.
        /// </summary>
        private void ResetCurrentSettingInfo() {
            if (prevSettingInfo_.isPrevInfo) {
                // 前のギミック設定がある場合は保存した情報に戻す
                curSettingInfo_ = prevSettingInfo_.DeepCopy();
                // Shows the saved image name when there is one, and the 5_1 prompt otherwise.
                selectImageFileText_.text = string.IsNullOrEmpty(prevSettingInfo_.imageInfo.fileName)
                    ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1")
                    : string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1"), prevSettingInfo_.imageInfo.fileName);
            } else {
                // 前のギミック設定がない場合
                curSettingInfo_ = new SettingInfo();
                // A blank SettingInfo has bitrate 0, so the dropdown's current choice is applied
                // again to keep playBitrate in step with what the dropdown shows.
                OnValueChangeShareCameraBitrate(shareCameraBitrateDropdown_.value);

                // Each assignment fires the field's listener, so the movie range clears also write
                // empty strings into the new curSettingInfo_.movieInfo and hide range errors.
                onDemandSyncMovieUrlInputField_.text = string.Empty;
                onDemandSyncMoviePlayRangeInputField_.text = string.Empty;
                onDemandSyncMovieRectangleWidthPlayRangeInputField_.text = string.Empty;                //[09/26] 新たに追記、VOD おんぷ同期ありの場合、横再生範囲
                onDemandSyncMovieRectangleDepthPlayRangeInputField_.text = string.Empty;                //[09/26] 新たに追記、VOD おんぷ同期ありの場合、縦再生範囲
                onDemandNoSyncMovieUrlInputField_.text = string.Empty;
                onDemandNoSyncMoviePlayRangeInputField_.text = string.Empty;
                onDemandNoSyncMovieRectangleWidthPlayRangeInputField_.text = string.Empty;              //[09/26] 新たに追記、VOD おんぷ同期なしの場合、横再生範囲
                onDemandNoSyncMovieRectangleDepthPlayRangeInputField_.text = string.Empty;              //[09/26] 新たに追記、VOD おんぷ同期なしの場合、縦再生範囲
                liveMovieUrlInputField_.text = string.Empty;
                liveMoviePlayRangeInputField_.text = string.Empty;
                liveMovieRectangleWidthPlayRangeInputField_.text = string.Empty;                        //[09/26] 新たに追記、Live、横再生範囲
                liveMovieRectangleDepthPlayRangeInputField_.text = string.Empty;                        //[09/26] 新たに追記、Live、縦再生範囲
                webUrlInputField_.text = string.Empty;
                browserUrlInputField_.text = string.Empty;
                shareCameraPlayRangeInputField_.text = string.Empty;

                selectThumbnailText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
                selectPdfFileText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
                selectImageFileText_.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup5_1");
            }

            // Every error object is switched off, including those of panels that are not visible.
            if (gimmickTypeSelectErrorObj_.activeSelf) {
                gimmickTypeSelectErrorObj_.SetActive(false);
            }
            if (thumbnailFileSelectErrorObj_.activeSelf) {
                thumbnailFileSelectErrorObj_.SetActive(false);
            }
            if (pdfFileSelectErrorObj_.activeSelf) {
                pdfFileSelectErrorObj_.SetActive(false);
            }
            if (onDemandNoSyncMovieUrlErrorObj_.activeSelf) {
                onDemandNoSyncMovieUrlErrorObj_.SetActive(false);
            }
            if (onDemandNoSyncMoviePlayRangeErrorObj_.activeSelf) {
                onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(false);
            }
            if (onDemandSyncMovieUrlErrorObj_.activeSelf) {
                onDemandSyncMovieUrlErrorObj_.SetActive(false);
            }
            if (onDemandSyncMoviePlayRangeErrorObj_.activeSelf) {
                onDemandSyncMoviePlayRangeErrorObj_.SetActive(false);
            }
            if (liveMovieUrlErrorObj_.activeSelf) {
                liveMovieUrlErrorObj_.SetActive(false);
            }
            if (liveMoviePlayRangeErrorObj_.activeSelf) {
                liveMoviePlayRangeErrorObj_.SetActive(false);
            }
            if (webViewURLErrorObj_.activeSelf) {
                webViewURLErrorObj_.SetActive(false);
            }
            if (browserURLErrorObj_.activeSelf) {
                browserURLErrorObj_.SetActive(false);
            }
            if (imageFileSelectErrorObj_.activeSelf) {
                imageFileSelectErrorObj_.SetActive(false);
            }
            if (shareCameraPlayRangeErrorObj_.activeSelf) {
                shareCameraPlayRangeErrorObj_.SetActive(false);
            }
        }

        //[09/26]　ギミックの情報を確認するためにGimmickManager内のリソースから情報を取得する
        //[09/26]　ビデオ再生範囲　＋　再生範囲指定方法 　（２種類）を新たに条件追加する。
        private void MakePrevSettingInfo() {
            // Rebuilds the baseline from the cached content list for the watched gimmick. For each
            // saved content it switches on the matching type toggle, fills fields and labels, and
            // records the values in newPrevSettingInfo. Several matches overwrite each other, so
            // the last match in the order PDF, on-demand, live, web view, browser, image, share
            // camera wins. With no match isPrevInfo stays false and Reset is disabled.
            SettingInfo newPrevSettingInfo = new SettingInfo();
            string gimmickName = SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName;
            GimmickContentListResponse responseCache = SingletonMonoBehaviour<ShareContentManager>.Instance.gimmickContentListResponseCache;
            foreach (var info in responseCache.__dat.gimmickPdf) {
                if (info.gimmickName == gimmickName) {
                    foreach (var pdf in info.gimmickPdfContentList) {         
                        // Turning the toggle on runs OnValueChangeGimmickType at once, which
                        // resets curSettingInfo_. While prevSettingInfo_ holds no saved setting,
                        // that reset also empties every field and label, which is why they are
                        // filled after the toggle.
                        if (!pdf.isPdfSync) {
                            this.gimmickTypeToggleList_[0].isOn = true;
                        } else {
                            this.gimmickTypeToggleList_[1].isOn = true;
                        }
                        newPrevSettingInfo.isPrevInfo = true;
                        newPrevSettingInfo.gimmickTypeInfo.gimmickType = GimmickType.Pdf;
                        newPrevSettingInfo.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(pdf.thumbnailPath);
                        newPrevSettingInfo.pdfInfo.filePath = WebRequestManager.GetResourceURL() + "gimmick_content/download/pdf/" + pdf.path;
                        newPrevSettingInfo.pdfInfo.isSync = pdf.isPdfSync;
                        newPrevSettingInfo.pdfInfo.isAvailableToAllUsers = pdf.isPdfSyncAvailableToAllUsers;
                        // These toggle listeners are not attached yet during Initialize, so the
                        // isOn changes here do not write into curSettingInfo_.
                        this.pdfSaveToggle_.isOn = pdf.isPdfDownload;
                        this.pdfAvailableToAllUsersToggle_.isOn = pdf.isPdfSyncAvailableToAllUsers;
                        string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                        this.selectThumbnailText_.text = string.Format(tmpStr, pdf.thumbnailFileName);
                        this.selectPdfFileText_.text = string.Format(tmpStr, pdf.fileName);
                    }
                }
            }

            foreach (var info in responseCache.__dat.gimmickMovieOnDemand) {
                if (info.gimmickName == gimmickName) {
                    foreach (var movie in info.gimmickMovieOnDemandContentList) {
                        if (!movie.isMovieSync) {
                            this.gimmickTypeToggleList_[2].isOn = true;
                        } else {
                            this.gimmickTypeToggleList_[3].isOn = true;
                        }
                        newPrevSettingInfo.isPrevInfo = true;
                        newPrevSettingInfo.gimmickTypeInfo.gimmickType = GimmickType.MovieOnDemand;
                        newPrevSettingInfo.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(movie.thumbnailPath);
                        newPrevSettingInfo.movieInfo.isLoop = movie.isMovieLoop;
                        newPrevSettingInfo.movieInfo.isSync = movie.isMovieSync;
                        //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加
                        newPrevSettingInfo.movieInfo.playMovieAreaType = (PlayMovieAreaType)movie.playMovieAreaType;
                        // Numbers are turned into text because the range fields and movieInfo hold
                        // strings; for example 12.5 becomes "12.5".
                        newPrevSettingInfo.movieInfo.playRange = movie.playMovieRange.ToString();
                        newPrevSettingInfo.movieInfo.rectangleWidthPlayMovieRange = movie.rectangleWidthPlayMovieRange.ToString();              //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加
                        newPrevSettingInfo.movieInfo.rectangleDepthPlayMovieRange = movie.rectangleDepthPlayMovieRange.ToString();              //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加
                        newPrevSettingInfo.movieInfo.playUrl = movie.path;

                        if (movie.isMovieSync) {
                            // Switching this toggle on runs its area-type listener, which shows
                            // the circle or rectangle panel of the synced variant.
                            onDemandSyncMoviePlayAreaTypeToggleList_[movie.playMovieAreaType].isOn = true;
                            this.onDemandSyncMoviePlayRangeInputField_.text = movie.playMovieRange.ToString();
                            onDemandSyncMovieRectangleWidthPlayRangeInputField_.text = movie.rectangleWidthPlayMovieRange.ToString();    //[09/26]　新たに追加、VOD おんぷ同期ありの場合、横再生範囲
                            onDemandSyncMovieRectangleDepthPlayRangeInputField_.text = movie.rectangleDepthPlayMovieRange.ToString();    //[09/26]　新たに追加、VOD おんぷ同期ありの場合、縦再生範囲
                            this.onDemandSyncMovieUrlInputField_.text = movie.path;
                        } else {
                            onDemandNoSyncMoviePlayAreaTypeToggleList_[movie.playMovieAreaType].isOn = true;
                            this.onDemandNoSyncMoviePlayRangeInputField_.text = movie.playMovieRange.ToString();
                            onDemandNoSyncMovieRectangleWidthPlayRangeInputField_.text = movie.rectangleWidthPlayMovieRange.ToString();     //[09/26]　おんぷ同期なしの場合、横再生範囲
                            onDemandNoSyncMovieRectangleDepthPlayRangeInputField_.text = movie.rectangleDepthPlayMovieRange.ToString();     //[09/26]　おんぷ同期なしの場合、縦再生範囲
                            this.onDemandNoSyncMovieUrlInputField_.text = movie.path;
                            // Auto-play is loaded only for the variant without sync.
                            this.movieAutoPlayToggle_.isOn = movie.isMovieAutoPlay;
                        }
                        this.movieLoopToggle_.isOn = movie.isMovieLoop;

                        string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                        this.selectThumbnailText_.text = string.Format(tmpStr, movie.thumbnailFileName);
                    }
                }
            }

            foreach (var info in responseCache.__dat.gimmickMovieLive) {    //[0907]修正
                if (info.gimmickName == gimmickName) {
                    foreach (var movieLive in info.gimmickMovieLiveContentList) {
                        // Live content always maps to toggle 4, and no loop, sync or auto-play
                        // values are loaded for it.
                        gimmickTypeToggleList_[4].isOn = true;
                        newPrevSettingInfo.isPrevInfo = true;
                        newPrevSettingInfo.gimmickTypeInfo.gimmickType = GimmickType.MovieLive;
                        newPrevSettingInfo.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(movieLive.thumbnailPath);

                        //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加
                        newPrevSettingInfo.movieInfo.playMovieAreaType = (PlayMovieAreaType)movieLive.playMovieAreaType;                              //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加
                        newPrevSettingInfo.movieInfo.playRange = movieLive.playMovieRange.ToString();                                                   //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加
                        newPrevSettingInfo.movieInfo.rectangleWidthPlayMovieRange = movieLive.rectangleWidthPlayMovieRange.ToString();                   //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加
                        newPrevSettingInfo.movieInfo.rectangleDepthPlayMovieRange = movieLive.rectangleDepthPlayMovieRange.ToString();                   //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加
                        newPrevSettingInfo.movieInfo.playUrl = movieLive.path;                                                                          //[09/26] 再生範囲指定方法（VOD、デバイス同期しない・する、Live）を追加


                        liveMoviePlayAreaTypeToggleList_[movieLive.playMovieAreaType].isOn = true;
                        this.liveMoviePlayRangeInputField_.text = movieLive.playMovieRange.ToString();
                        this.liveMovieRectangleWidthPlayRangeInputField_.text = movieLive.rectangleWidthPlayMovieRange.ToString();                      //[09/26]　新たに追加、Live、横再生範囲　座標をStringにしてセット
                        this.liveMovieRectangleDepthPlayRangeInputField_.text = movieLive.rectangleDepthPlayMovieRange.ToString();                      //[09/26]　新たに追加、Live、縦再生範囲　座標をStringにしてセット

                        string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                        this.selectThumbnailText_.text = string.Format(tmpStr, movieLive.thumbnailFileName);
                        this.liveMovieUrlInputField_.text = movieLive.path;
                    }
                }
            }

            foreach (var info in responseCache.__dat.gimmickWebview) {
                if (info.gimmickName == gimmickName) {
                    foreach (var webview in info.gimmickWebviewContentList) {
                        gimmickTypeToggleList_[5].isOn = true;
                        newPrevSettingInfo.isPrevInfo = true;
                        newPrevSettingInfo.gimmickTypeInfo.gimmickType = GimmickType.Webview;
                        newPrevSettingInfo.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(webview.thumbnailPath);
                        newPrevSettingInfo.webviewInfo.openUrl = webview.path;

                        string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                        this.selectThumbnailText_.text = string.Format(tmpStr, webview.thumbnailFileName);
                        this.webUrlInputField_.text = webview.path;
                    }
                }
            }


            foreach (var info in responseCache.__dat.gimmickBrowser) {
                if (info.gimmickName == gimmickName) {
                    foreach (var browser in info.gimmickBrowserContentList) {
                        gimmickTypeToggleList_[6].isOn = true;
                        newPrevSettingInfo.isPrevInfo = true;
                        newPrevSettingInfo.gimmickTypeInfo.gimmickType = GimmickType.Browser;
                        newPrevSettingInfo.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(browser.thumbnailPath);
                        newPrevSettingInfo.browserInfo.openUrl = browser.path;

                        string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                        this.selectThumbnailText_.text = string.Format(tmpStr, browser.thumbnailFileName);
                        this.browserUrlInputField_.text = browser.path;
                    }
                }
            }

            foreach (var info in responseCache.__dat.gimmickImage) {
                if (info.gimmickName == gimmickName) {
                    foreach (var image in info.gimmickImageContentList) {
                        gimmickTypeToggleList_[7].isOn = true;
                        newPrevSettingInfo.isPrevInfo = true;
                        newPrevSettingInfo.gimmickTypeInfo.gimmickType = GimmickType.Image;
                        newPrevSettingInfo.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(image.thumbnailPath);
                        newPrevSettingInfo.imageInfo.isFullScreen = image.isImageFullScreen;
                        newPrevSettingInfo.imageInfo.fileName = image.fileName;
                        // Unlike the PDF URL, the image URL has no type folder between the
                        // download path and the stored path.
                        newPrevSettingInfo.imageInfo.filePath = WebRequestManager.GetResourceURL() + "gimmick_content/download/" + image.path;
                        this.imageFullScreenToggle_.isOn = image.isImageFullScreen;

                        string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                        this.selectThumbnailText_.text = string.Format(tmpStr, image.thumbnailFileName);
                        this.selectImageFileText_.text = string.Format(tmpStr, image.fileName);
                    }
                }
            }

            foreach (var info in responseCache.__dat.gimmickShareCamera) {
                if (info.gimmickName == gimmickName) {
                    foreach (var shareCamera in info.gimmickShareCameraContentList) {
                        gimmickTypeToggleList_[8].isOn = true;
                        newPrevSettingInfo.isPrevInfo = true;
                        newPrevSettingInfo.gimmickTypeInfo.gimmickType = GimmickType.ShareCamera;
                        newPrevSettingInfo.thumbnailInfo.filePath = IW_BridgeGimmick.GetThumbnailURL(shareCamera.thumbnailPath);
                        newPrevSettingInfo.shareCameraInfo.playRange = shareCamera.playShareCameraRange.ToString();
                        newPrevSettingInfo.shareCameraInfo.isAvailableToAllUsers = shareCamera.isShareCameraAvailableToAllUsers;
                        newPrevSettingInfo.shareCameraInfo.playBitrate = shareCamera.shareCameraBitrate;
                        // Bitrate 0 selects the first option. Otherwise the first label that
                        // contains the number's digits as a substring is chosen; for example 1500
                        // picks a label holding "1500". If no label contains them, the dropdown
                        // keeps its current value.
                        if (shareCamera.shareCameraBitrate == 0) {
                            shareCameraBitrateDropdown_.value = 0;
                        } else {
                            foreach (string bitrate in shareCameraBitrateList_) {
                                //含まれていたら特定する
                                if (bitrate.Contains(shareCamera.shareCameraBitrate.ToString())) {
                                    int index = shareCameraBitrateList_.IndexOf(bitrate);
                                    shareCameraBitrateDropdown_.value = index;
                                    break;
                                }
                            }
                        }  
                        this.shareCameraAvailableToAllUsersToggle_.isOn = shareCamera.isShareCameraAvailableToAllUsers;
                        this.shareCameraPlayRangeInputField_.text = shareCamera.playShareCameraRange.ToString();

                        string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                        this.selectThumbnailText_.text = string.Format(tmpStr, shareCamera.thumbnailFileName);
                    }
                }
            }

            // Reset is possible only when saved content was found for the watched gimmick.
            this.callbackerReset_.GetComponent<Button>().interactable = newPrevSettingInfo.isPrevInfo;
            // curSettingInfo_ gets its own copy so edits do not change the baseline. Whatever the
            // toggle handlers wrote into curSettingInfo_ during loading is replaced at this point.
            this.prevSettingInfo_ = newPrevSettingInfo;
            this.curSettingInfo_ = newPrevSettingInfo.DeepCopy();
        }

        /// <summary>
        /// Builds upload bytes. A PDF is sent as its raw file bytes and an image as a PNG
        /// re-encode. A thumbnail is a PNG resized by TextureResize, or kept at native size for a
        /// non-full-screen image gimmick. Every texture created is added to createTexture2DList_
        /// for UnloadResources. File reads throw on missing or unreadable paths, and nothing here
        /// catches that.
        /// </summary>
        private byte[] MakeFileBytes(string filePath, FileType fileType) {
            byte[] fileBytes = null;
            byte[] loadFileBytes = null;
            switch (fileType) {
                case FileType.Thumbnail: {
                        // For a synced PDF, the first page is rendered at its own page size and
                        // encoded to PNG, and then goes through the same resize as a picked
                        // picture.
                        if (curSettingInfo_.pdfInfo.isSync) {
                            var doc = new PDFDocument(filePath);
                            Texture2D tex = null;
                            Vector2 pageSize = doc.GetPageSize(0);
                            using (PDFRenderer renderer = new PDFRenderer()) {
                                tex = renderer.RenderPageToTexture(doc.GetPage(0), (int)pageSize.x, (int)pageSize.y);
                                tex.filterMode = FilterMode.Bilinear;
                                tex.anisoLevel = 8;
                            }
                            loadFileBytes = tex.EncodeToPNG();
                            createTexture2DList_.Add(tex);
                        } else {
                            loadFileBytes = File.ReadAllBytes(filePath);
                        }
                        // LoadImage replaces the 1x1 placeholder with the decoded picture and its
                        // real size.
                        Texture2D loadTexture = new Texture2D(1, 1);
                        loadTexture.LoadImage(loadFileBytes);

                        Vector2 targetResolution = new Vector2();
                        // Example: a 3000x2000 picture for a non-full-screen image gimmick keeps
                        // 3000x2000. In every other case the size returned by TextureResize is
                        // used.
                        if (curSettingInfo_.gimmickTypeInfo.gimmickType == GimmickType.Image && !curSettingInfo_.imageInfo.isFullScreen) {
                            targetResolution = new Vector2((float)loadTexture.width, (float)loadTexture.height);
                        } else {
                            targetResolution = IW_BridgeGimmick.TextureResize(new Vector2((float)loadTexture.width, (float)loadTexture.height));
                        }

                        // The GPU blit scales the picture to the target size, and ReadPixels
                        // copies from the active render texture. The previous active render
                        // texture is saved and restored around it, and the temporary one is
                        // released afterwards.
                        RenderTexture tmpRtex = RenderTexture.GetTemporary((int)targetResolution.x, (int)targetResolution.y);
                        Graphics.Blit(loadTexture, tmpRtex);
                        RenderTexture tmpActive = RenderTexture.active;
                        RenderTexture.active = tmpRtex;
                        Texture2D convertTexture = new Texture2D((int)targetResolution.x, (int)targetResolution.y);
                        convertTexture.ReadPixels(new Rect(0, 0, (int)targetResolution.x, (int)targetResolution.y), 0, 0);
                        convertTexture.Apply();
                        RenderTexture.active = tmpActive;
                        RenderTexture.ReleaseTemporary(tmpRtex);
                        // PNG encoding works on the readable copy, not on the loaded texture, so
                        // the upload has the target size.
                        fileBytes = convertTexture.EncodeToPNG();

                        createTexture2DList_.Add(loadTexture);
                        createTexture2DList_.Add(convertTexture);

                        break;
                    }

                case FileType.Pdf: {
                        fileBytes = File.ReadAllBytes(filePath);
                        break;

                    }
                case FileType.Image: {
                        loadFileBytes = File.ReadAllBytes(filePath);
                        // Decoding and re-encoding turn a JPEG into PNG bytes at the original
                        // size.
                        Texture2D loadTexture = new Texture2D(1, 1);
                        loadTexture.LoadImage(loadFileBytes);
                        fileBytes = loadTexture.EncodeToPNG();
                        createTexture2DList_.Add(loadTexture);
                        break;
                    }
            }

            return fileBytes;
        }

        /// <summary>
        /// Opens the native picker asynchronously and stores the result in its callback, so
        /// curSettingInfo_ changes only after the user picks. Cancelling, or an empty first path,
        /// changes nothing. Multi-select is off, and only the first path is used.
        /// </summary>
        private void OpenFileBrowser(ExtensionFilter[] extensions, FileType type) {
            string url = string.Empty;
            // The start folder is the application data path on Windows, the user's Downloads
            // folder on macOS, and empty on other platforms.
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer) {
                url = Application.dataPath;
            } else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) {
                var xDefault = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                url = xDefault + "/Downloads";
                url = url.Replace(@"\", "/");
            }
            StandaloneFileBrowser.OpenFilePanelAsync(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup14_1"), url, extensions, false, (string[] paths) => {
                if (paths.Length == 0 || paths[0] == string.Empty) {
                    return;
                }
                switch (type) {
                    case FileType.Thumbnail: {
                            curSettingInfo_.thumbnailInfo.filePath = paths[0];
                            curSettingInfo_.thumbnailInfo.fileName = Path.GetFileName(paths[0]);

                            string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                            selectThumbnailText_.text = string.Format(tmpStr, curSettingInfo_.thumbnailInfo.fileName);
                            thumbnailFileSelectErrorObj_.SetActive(false);
                            break;
                        }

                    case FileType.Pdf: {
                            // For a synced PDF the PDF also becomes the thumbnail source. Its name
                            // has every "pdf" replaced with "png"; for example "a.pdf" becomes
                            // "a.png".
                            if (curSettingInfo_.pdfInfo.isSync) {
                                curSettingInfo_.thumbnailInfo.filePath = paths[0];
                                curSettingInfo_.thumbnailInfo.fileName = Path.GetFileName(paths[0]).Replace("pdf", "png");
                            }
                            curSettingInfo_.pdfInfo.filePath = paths[0];
                            curSettingInfo_.pdfInfo.fileName = Path.GetFileName(paths[0]);

                            // The size in megabytes is rounded to one decimal, midpoints away from
                            // zero, and disables Apply when it reaches the limit. Example with a
                            // limit of 10: 10,485,760 bytes gives 10.0 and is refused, while
                            // 9,961,472 bytes gives 9.5 and is accepted. The path and name are
                            // stored either way.
                            var fileSize = new System.IO.FileInfo(curSettingInfo_.pdfInfo.filePath).Length;

                            if (Math.Round((double)(fileSize / 1024f / 1024f), 1, MidpointRounding.AwayFromZero) >= pdfFileSizeLimit) {
                                callbackerApply_.GetComponent<Button>().interactable = false;
                                pdfFileSelectErrorObj_.SetActive(true);
                                pdfFileSelectErrorObj_.GetComponentInChildren<Text>().text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup14_2");
                            } else {
                                // A later acceptable pick enables Apply again and leaves the 14_3
                                // text in the inactive error object.
                                callbackerApply_.GetComponent<Button>().interactable = true;
                                pdfFileSelectErrorObj_.SetActive(false);
                                pdfFileSelectErrorObj_.GetComponentInChildren<Text>(true).text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup14_3");
                            }

                            string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                            selectPdfFileText_.text = string.Format(tmpStr, curSettingInfo_.pdfInfo.fileName);
                            break;
                        }

                    case FileType.Image: {
                            // A picked image serves as both the image and its thumbnail, which is
                            // why OnValueChangeGimmickType hides the thumbnail picker for images.
                            curSettingInfo_.thumbnailInfo.filePath = paths[0];
                            curSettingInfo_.thumbnailInfo.fileName = Path.GetFileName(paths[0]);
                            curSettingInfo_.imageInfo.filePath = paths[0];
                            curSettingInfo_.imageInfo.fileName = Path.GetFileName(paths[0]);

                            string tmpStr = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup4_1");
                            selectImageFileText_.text = string.Format(tmpStr, curSettingInfo_.imageInfo.fileName);
                            break;
                        }
                }
            });
        }

        //新たに作成したTexture2D Listを破棄する
        private void UnloadResources() {
            // Destroys every texture MakeFileBytes created and empties the list. It is called
            // before each rebuild in SetCurrentSettingInfo and when the popup closes.
            foreach (Texture2D texture in createTexture2DList_) {
                Destroy(texture);
            }
            createTexture2DList_.Clear();
        }

        //再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
        //すでに半径範囲が1以上入っているかをチェック
        private bool IsCheckNotInputRange(string range) {
            // Returns true when a non-empty range parses below 1, for example "0.5". Empty text
            // returns false and is left to IsNullOrEmpty and IsNotEntered. Text that is not a
            // number makes float.Parse throw.
            bool isError = false;
            if (string.IsNullOrEmpty(range)) { //InputFieldの場合、エラーにならないように抑止
                return false;
            }

            float playRange = float.Parse(range);
            if (playRange < 1 || playRange > float.PositiveInfinity) {
                isError = true;
            }
            return isError;
        }

        //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
        //半径範囲が小数点以下２けた以上入っているかをチェック
        private bool IsCheckDecimalOver(string range) {
            // Flags "0" and more than one digit after the first dot. Examples: "1.5" passes,
            // "1.25" fails and "0" fails. ".25" has its dot at index 0, so its decimal part counts
            // as empty and it passes here; IsCheckNotInputRange rejects it instead because 0.25 is
            // below 1. Empty text returns false.
            bool isError = false;
            if (string.IsNullOrEmpty(range)) {  //InputFieldの場合、エラーにならないように抑止
                return false;
            }
            if (range == "0") {
                return true;
            }
            string decimalPart = range.IndexOf(".") > 0 ? range.Substring(range.IndexOf(".") + 1) : "";
            if (decimalPart.Length > 1) {
                isError = true;
            }
            return isError;
        }

        /// <summary>
        /// Checks that the required inputs for the current type are present and lights the matching
        /// error object for each gap. It does not stop at the first gap, so several errors can
        /// appear together. With no type chosen it reports that, plus a missing thumbnail, and
        /// returns without the per-type checks.
        /// </summary>
        private bool IsNotEntered() {
            bool isError = false;
            if (curSettingInfo_.gimmickTypeInfo.gimmickType == GimmickType.None) {

                gimmickTypeSelectErrorObj_.SetActive(true);
                isError = true;
                if (string.IsNullOrEmpty(curSettingInfo_.thumbnailInfo.filePath)) {
                    thumbnailFileSelectErrorObj_.SetActive(true);
                    isError = true;
                }
                return isError;

            } else {

                // A thumbnail is required except for synced PDFs, whose thumbnail is made from the
                // PDF.
                if (string.IsNullOrEmpty(curSettingInfo_.thumbnailInfo.filePath) && !curSettingInfo_.pdfInfo.isSync) {
                    thumbnailFileSelectErrorObj_.SetActive(true);
                    isError = true;
                }
            }

            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                case GimmickType.Pdf:
                    if (string.IsNullOrEmpty(curSettingInfo_.pdfInfo.filePath)) {
                        pdfFileSelectErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
                case GimmickType.MovieOnDemand:
                    // The URL here is the one SetCurrentSettingInfo copied from the chosen
                    // variant's field just before.
                    if (string.IsNullOrEmpty(curSettingInfo_.movieInfo.playUrl)) {
                        if (curSettingInfo_.movieInfo.isSync) {
                            onDemandSyncMovieUrlErrorObj_.SetActive(true);
                        } else {
                            onDemandNoSyncMovieUrlErrorObj_.SetActive(true);
                        }
                        isError = true;
                    }
                    
                    //[09/26]　修正、再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加、円範囲と長方形範囲の判定を追加
                    bool isCheckRange = false;
                    // Only the fields of the chosen area type must be filled: the radius for a
                    // circle, and both width and depth for a rectangle.
                    switch (curSettingInfo_.movieInfo.playMovieAreaType) {

                        case PlayMovieAreaType.Circle:
                            isCheckRange = string.IsNullOrEmpty(curSettingInfo_.movieInfo.playRange);           //[09/26]　空のボックスがないかどうか
                            break;

                        case PlayMovieAreaType.Rectangle:
                            isCheckRange = string.IsNullOrEmpty(curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange) ||         //[09/26]　横に空のボックスがないかどうか
                                           string.IsNullOrEmpty(curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);           //[09/26]　縦に空のボックスがないかどうか
                            break;
                    }
                    if (isCheckRange) {
                        // Writes 8_1 into the shared range error of the chosen variant, replacing
                        // any text an earlier check put there.
                        string tmsErrorOff = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1");
                        if (curSettingInfo_.movieInfo.isSync) {
                            onDemandSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = tmsErrorOff;
                            onDemandSyncMoviePlayRangeErrorObj_.SetActive(true);
                        } else {
                            onDemandNoSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = tmsErrorOff;
                            onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(true);
                        }
                        isError = true;
                    }
                    break;
                case GimmickType.MovieLive:
                    if (string.IsNullOrEmpty(curSettingInfo_.movieInfo.playUrl)) {
                        liveMovieUrlErrorObj_.SetActive(true);
                        isError = true;
                    }
                    //[09/26]　修正、再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加、円範囲と長方形範囲の判定を追加
                    bool isCheckRange2 = false;
                    switch (curSettingInfo_.movieInfo.playMovieAreaType) {

                        case PlayMovieAreaType.Circle:
                            isCheckRange2 = string.IsNullOrEmpty(curSettingInfo_.movieInfo.playRange);           //[09/26]　空のボックスがないかどうか
                            break;

                        case PlayMovieAreaType.Rectangle:
                            isCheckRange2 = string.IsNullOrEmpty(curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange) ||         //[09/26]　横に空のボックスがないかどうか
                                           string.IsNullOrEmpty(curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);           //[09/26]　縦に空のボックスがないかどうか
                            break;
                    }
                    if (isCheckRange2) {
                        string tmsErrorOff = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1");
                        liveMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = tmsErrorOff;
                        liveMoviePlayRangeErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
                case GimmickType.Webview:
                    if (string.IsNullOrEmpty(curSettingInfo_.webviewInfo.openUrl)) {
                        webViewURLErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
                case GimmickType.Browser:
                    if (string.IsNullOrEmpty(curSettingInfo_.browserInfo.openUrl)) {
                        browserURLErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
                case GimmickType.Image:
                    if (string.IsNullOrEmpty(curSettingInfo_.imageInfo.filePath)) {
                        imageFileSelectErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
                case GimmickType.ShareCamera:
                    if (string.IsNullOrEmpty(curSettingInfo_.shareCameraInfo.playRange)) {
                        shareCameraPlayRangeErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
            }
            return isError;
        }

        /// <summary>
        /// Uses the same emptiness rule as IsNotEntered, but without the URL check, and reports
        /// nothing for non-movie types. OnClickedPlayRange calls it before any parsing.
        /// </summary>
        private bool IsNullOrEmpty() {
            bool isError = false;

            //[09/26]　修正
            bool isEmpty = false;

            switch (curSettingInfo_.movieInfo.playMovieAreaType) {
                case PlayMovieAreaType.Circle:
                    isEmpty = string.IsNullOrEmpty(curSettingInfo_.movieInfo.playRange);
                    break;

                case PlayMovieAreaType.Rectangle:
                    isEmpty = string.IsNullOrEmpty(curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange) || 
                              string.IsNullOrEmpty(curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);
                    break;
            }

            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                //[09/26]　修正
                case GimmickType.MovieOnDemand:
                    if (isEmpty) {
                        string tmsErrorOff = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1");
                        if (curSettingInfo_.movieInfo.isSync) {
                            onDemandSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = tmsErrorOff;
                            onDemandSyncMoviePlayRangeErrorObj_.SetActive(true);
                        } else {
                            onDemandNoSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = tmsErrorOff;
                            onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(true);
                        }
                        isError = true;
                    }
                    break;
                case GimmickType.MovieLive:
                    if (isEmpty) {
                        string tmsErrorOff = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_1");
                        liveMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = tmsErrorOff;
                        liveMoviePlayRangeErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
            }
            return isError;
        }

        /// <summary>
        /// Flags a movie range below 1 with the 8_3 text. It parses the range fields of the current
        /// area type even when the gimmick is not a movie, but it reports errors only for the
        /// on-demand and live types.
        /// </summary>
        private bool IsNotInputRange() {
            bool isError = false;

            //[09/26]　修正
            bool isCheckRange = false;

            switch (curSettingInfo_.movieInfo.playMovieAreaType) {
                case PlayMovieAreaType.Circle:
                    isCheckRange = this.IsCheckNotInputRange(curSettingInfo_.movieInfo.playRange);
                    break;

                case PlayMovieAreaType.Rectangle:
                    isCheckRange = this.IsCheckNotInputRange(curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange) ||
                                   this.IsCheckNotInputRange(curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);
                    break;
            }
            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                //[09/26]　修正
                case GimmickType.MovieOnDemand:

                    if (isCheckRange) {
                        string errorHensu001 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_3");
                        if (curSettingInfo_.movieInfo.isSync) {
                            onDemandSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = errorHensu001;
                            onDemandSyncMoviePlayRangeErrorObj_.SetActive(true);
                        } else {
                            onDemandNoSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = errorHensu001;
                            onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(true);
                        }
                        isError = true;
                    }
                    break;
                case GimmickType.MovieLive:
                    if (isCheckRange) {
                        string errorHensu001 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_3");
                        liveMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = errorHensu001;
                        liveMoviePlayRangeErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
            }

            return isError;
        }
        
        //[09/26]　修正
        private bool IsPlayRangeDecimalOver() {
            // Flags ranges of "0" or with two or more decimal digits using the 8_2 text, for the
            // movie types only. A rectangle fails if either side fails.
            bool isError = false;
            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {
                case GimmickType.MovieOnDemand:
                    bool isCheckRange = false;
                    switch (curSettingInfo_.movieInfo.playMovieAreaType) {
                        case PlayMovieAreaType.Circle:
                            isCheckRange = this.IsCheckDecimalOver(curSettingInfo_.movieInfo.playRange);
                            break;

                        case PlayMovieAreaType.Rectangle:
                            isCheckRange = this.IsCheckDecimalOver(curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange) ||
                                           this.IsCheckDecimalOver(curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);
                            break;
                    }

                    if (isCheckRange) {
                        string errorHensu002 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_2");
                        if (curSettingInfo_.movieInfo.isSync) {
                            onDemandSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = errorHensu002;
                            onDemandSyncMoviePlayRangeErrorObj_.SetActive(true);
                        } else {
                            onDemandNoSyncMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = errorHensu002;
                            onDemandNoSyncMoviePlayRangeErrorObj_.SetActive(true);
                        }
                        isError = true;
                    }
                    break;

                case GimmickType.MovieLive:
                    bool isCheckRange2 = false;

                    switch (curSettingInfo_.movieInfo.playMovieAreaType) {
                        case PlayMovieAreaType.Circle:
                            isCheckRange2 = this.IsCheckDecimalOver(curSettingInfo_.movieInfo.playRange);
                            break;

                        case PlayMovieAreaType.Rectangle:
                            isCheckRange2 = this.IsCheckDecimalOver(curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange) ||
                                            this.IsCheckDecimalOver(curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);
                            break;
                    }

                    if (isCheckRange2) {
                        string errorHensu002 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup8_2");
                        liveMoviePlayRangeErrorObj_.GetComponentInChildren<Text>().text = errorHensu002;
                        liveMoviePlayRangeErrorObj_.SetActive(true);
                        isError = true;
                    }
                    break;
            }
            return isError;
        }

        /// <summary>
        /// Decides whether Close asks for confirmation. It compares the baseline with
        /// curSettingInfo_ part by part: type, thumbnail, PDF file, movie loop, sync, circle range
        /// and URL, web view and browser URLs, the image, and the share-camera range. Other fields
        /// take no part. Byte arrays are compared by reference, not by content.
        /// </summary>
        private bool IsSameSettingInfo() {
            //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加

            if (prevSettingInfo_.gimmickTypeInfo.gimmickType != curSettingInfo_.gimmickTypeInfo.gimmickType) {
                return false;
            }

            if (prevSettingInfo_.thumbnailInfo.fileName != curSettingInfo_.thumbnailInfo.fileName ||
                prevSettingInfo_.thumbnailInfo.filePath != curSettingInfo_.thumbnailInfo.filePath ||
                     prevSettingInfo_.thumbnailInfo.fileBytes != curSettingInfo_.thumbnailInfo.fileBytes) {
                return false;
            }
            if (prevSettingInfo_.pdfInfo.fileName != curSettingInfo_.pdfInfo.fileName ||
                prevSettingInfo_.pdfInfo.filePath != curSettingInfo_.pdfInfo.filePath ||
                prevSettingInfo_.pdfInfo.fileBytes != curSettingInfo_.pdfInfo.fileBytes) {
                return false;
            }
            if (prevSettingInfo_.movieInfo.isLoop != curSettingInfo_.movieInfo.isLoop ||
                prevSettingInfo_.movieInfo.isSync != curSettingInfo_.movieInfo.isSync ||
                prevSettingInfo_.movieInfo.playRange != curSettingInfo_.movieInfo.playRange ||
                prevSettingInfo_.movieInfo.playUrl != curSettingInfo_.movieInfo.playUrl) {
                return false;
            }
            if (prevSettingInfo_.webviewInfo.openUrl != curSettingInfo_.webviewInfo.openUrl) {
                return false;
            }
            if (prevSettingInfo_.browserInfo.openUrl != curSettingInfo_.browserInfo.openUrl) {
                return false;
            }
            if (prevSettingInfo_.imageInfo.isFullScreen != curSettingInfo_.imageInfo.isFullScreen ||
                prevSettingInfo_.imageInfo.fileName != curSettingInfo_.imageInfo.fileName ||
                prevSettingInfo_.imageInfo.filePath != curSettingInfo_.imageInfo.filePath ||
                prevSettingInfo_.imageInfo.fileBytes != curSettingInfo_.imageInfo.fileBytes) {
                return false;
            }
            if (prevSettingInfo_.shareCameraInfo.playRange != curSettingInfo_.shareCameraInfo.playRange) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only web view and browser URLs are checked, and every other type passes. A URL must
        /// match the pattern and then pass the event filter if one is set. Any blacklist entry
        /// contained in the URL rejects it, and when a whitelist exists the URL must contain one of
        /// its entries.
        /// </summary>
        private bool IsSettableUrl() {
            string url = "";
            GameObject obj = null;

            switch (curSettingInfo_.gimmickTypeInfo.gimmickType) {

                case GimmickType.Webview:
                    url = curSettingInfo_.webviewInfo.openUrl;
                    obj = webViewURLErrorObj_;
                    break;
                case GimmickType.Browser:
                    url = curSettingInfo_.browserInfo.openUrl;
                    obj = browserURLErrorObj_;
                    break;
                default:
                    return true;
            }

            // The pattern requires an http or https scheme, also accepting a leading s before it,
            // followed only by URL characters, Katakana and CJK ideographs. Spaces, for example,
            // fail the match.
            if (!Regex.IsMatch(url, @"^s?https?://[-_.!~*'()a-zA-Z0-9;/?:@&=+$,%#\p{IsKatakana}\p{IsCJKUnifiedIdeographs}]+$")) {
                string message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup9_1");
                obj.GetComponentInChildren<Text>(true).text = message;
                obj.SetActive(true);
                return false;
            }

            var eventWebFilteringInfo = SingletonMonoBehaviour<IW_Bridge>.Instance.eventWebFilteringInfo;
            if (eventWebFilteringInfo == null) {
                return true;
            }

            bool blackListOK = false;
            foreach (var site in eventWebFilteringInfo.blackList) {
                if (url.Contains(site)) {
                    blackListOK = true;
                    break;
                }
            }
            // An empty whitelist lets everything through. Example with blacklist ["abc"] and
            // whitelist ["xyz"]: a URL containing both is rejected by the blacklist, one
            // containing only "xyz" passes, and one containing neither is rejected.
            bool whiteListOK = eventWebFilteringInfo.whiteList.Length == 0;
            foreach (var site in eventWebFilteringInfo.whiteList) {
                if (url.Contains(site)) {
                    whiteListOK = true;
                    break;
                }
            }
            // The second clause lets the URL through whenever both lists are empty.
            bool result = blackListOK == false && whiteListOK == true || eventWebFilteringInfo.blackList.Length == 0 && eventWebFilteringInfo.whiteList.Length == 0;
            if (!result) {
                string message = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup9_2");
                obj.GetComponentInChildren<Text>(true).text = message;
                obj.SetActive(true);
            }
            return result;
        }

        /// <summary>
        /// サムネイル変更アクション
        /// </summary>
        /// <param name="json"></param>
        public static void OnChangeThumbnailAction(string json) {
            //最新のギミックの情報をキャッシュにセットしておく
            var userInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo;
            // Applies a gimmick change received as JSON. It first starts a request that refreshes
            // the cached content list in a later callback, then applies the action to the bridge
            // right away, so the cache can still be old while the scene already shows the change.
            // File names in the refreshed list are URL-unescaped before caching so
            // MakePrevSettingInfo shows them in readable form.
            ulong roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
            var reqData = GimmickContentListContainer.GetRequestData(userInfo.DeviceInfo.password, userInfo.DeviceInfo.location, Convert.ToInt32(roomId));
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentListContainer.URL, WebRequestManager.ReceiveType.Json, reqData, () => {
                var resData = GimmickContentListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                // On a result other than OK the old cache stays in place.
                if (resData.__bas.result == "OK") {
                    foreach (var info in resData.__dat.gimmickPdf) {
                        foreach (var pdf in info.gimmickPdfContentList) {
                            pdf.fileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(pdf.fileName);
                            pdf.thumbnailFileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(pdf.thumbnailFileName);
                        }
                    }

                    foreach (var info in resData.__dat.gimmickMovieOnDemand) {
                        foreach (var movie in info.gimmickMovieOnDemandContentList) {
                            movie.thumbnailFileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(movie.thumbnailFileName);
                        }
                    }

                    foreach (var info in resData.__dat.gimmickMovieLive) {
                        foreach (var movieLive in info.gimmickMovieLiveContentList) {
                            movieLive.thumbnailFileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(movieLive.thumbnailFileName);
                        }
                    }

                    foreach (var info in resData.__dat.gimmickWebview) {
                        foreach (var webview in info.gimmickWebviewContentList) {
                            webview.thumbnailFileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(webview.thumbnailFileName);
                        }
                    }

                    foreach (var info in resData.__dat.gimmickBrowser) {
                        foreach (var browser in info.gimmickBrowserContentList) {
                            browser.thumbnailFileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(browser.thumbnailFileName);
                        }
                    }

                    foreach (var info in resData.__dat.gimmickImage) {
                        foreach (var image in info.gimmickImageContentList) {
                            image.fileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(image.fileName);
                            image.thumbnailFileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(image.thumbnailFileName);
                        }
                    }

                    foreach (var info in resData.__dat.gimmickShareCamera) {
                        foreach (var shareCamera in info.gimmickShareCameraContentList) {
                            shareCamera.thumbnailFileName = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(shareCamera.thumbnailFileName);
                        }
                    }

                    //取得できていたらキャッシュを置き換え
                    SingletonMonoBehaviour<ShareContentManager>.Instance.gimmickContentListResponseCache = resData;
                }
            });

            // JsonUtility fills ActionInfo by field name, and keys absent from the JSON keep their
            // default values.
            var actionInfo = JsonUtility.FromJson<ActionInfo>(json);

            //サムネイルを初期状態にした場合
            if (actionInfo.isReset) {
                // A reset action returns here, so no thumbnail is downloaded again for it.
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.ResetThumbnailAction(actionInfo.gimmickName, true);
                return;
            }
            switch ((GimmickType)actionInfo.gimmickType) {
                case GimmickType.Pdf:
                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailPdfAction(actionInfo.gimmickName, actionInfo.path, actionInfo.isPdfDownload, actionInfo.isPdfSync, actionInfo.isPdfSyncAvailableToAllUsers, true);
                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetOverridePDFInfo(actionInfo.contentNumber, actionInfo.gimmickName, actionInfo.path, actionInfo.fileName, actionInfo.thumbnailNumber);
                    break;

                case GimmickType.MovieOnDemand:
                    switch (actionInfo.playMovieAreaType) {
                        case PlayMovieAreaType.Circle:
                            // A circle passes the single playMovieRange, and a rectangle passes
                            // width and depth in its place.
                            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailMovieAction(GimmickType.MovieOnDemand, actionInfo.gimmickName, actionInfo.playMovieRange, actionInfo.isMovieSync, actionInfo.isMovieLoop, actionInfo.isMovieAutoPlay, true);
                            break;

                        case PlayMovieAreaType.Rectangle:
                            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailMovieAction(GimmickType.MovieOnDemand, actionInfo.gimmickName, (actionInfo.rectangleWidthPlayMovieRange), (actionInfo.rectangleDepthPlayMovieRange), actionInfo.isMovieSync, actionInfo.isMovieLoop, actionInfo.isMovieAutoPlay, true);
                            break;
                    }
                    break;

                case GimmickType.MovieLive:
                    switch (actionInfo.playMovieAreaType) {
                        case PlayMovieAreaType.Circle:
                            // In the positions where the on-demand call passes the action's sync,
                            // loop and auto-play flags, live passes true, false and true.
                            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailMovieAction(GimmickType.MovieLive, actionInfo.gimmickName, actionInfo.playMovieRange, true, false, true, true);
                            break;

                        case PlayMovieAreaType.Rectangle:
                            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailMovieAction(GimmickType.MovieLive, actionInfo.gimmickName, actionInfo.rectangleWidthPlayMovieRange, (actionInfo.rectangleDepthPlayMovieRange), true, false, true, true);
                            break;
                    }
                    break;

                case GimmickType.Webview:
                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailWebviewAction(actionInfo.gimmickName, actionInfo.path, true);
                    break;

                case GimmickType.Browser:
                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailBrowserAction(actionInfo.gimmickName, actionInfo.path, true);
                    break;

                case GimmickType.Image:
                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailImageAction(actionInfo.gimmickName, actionInfo.path, actionInfo.isImageFullScreen, true);
                    break;

                case GimmickType.ShareCamera:
                    SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetThumbnailShareCameraAction(actionInfo.gimmickName, actionInfo.playShareCameraRange,actionInfo.shareCameraBitrate, actionInfo.isShareCameraAvailableToAllUsers, true);
                    break;
            }
            // When the action carries a thumbnail path, it is turned into a URL and downloaded
            // again for the named gimmick.
            if (!string.IsNullOrEmpty(actionInfo.thumbnailPath)) {
                IW_BridgeGimmick.instance.RedownloadThumbnail(IW_BridgeGimmick.GetThumbnailURL(actionInfo.thumbnailPath), actionInfo.gimmickName);
            }
        }

        /// <summary>
        /// Waits one frame after the panel height change before moving the scroll view to its
        /// bottom (normalized position 0).
        /// </summary>
        private IEnumerator ScrollBottom() {
            yield return null;
            this.scrollRect_.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// Posts curSettingInfo_ as built by SetCurrentSettingInfo. bar.Close is called only for an
        /// OK result. The last callback given to the progress popup opens the completion notice,
        /// and that notice's OK makes the applied setting the new baseline and enables Reset.
        /// </summary>
        private IEnumerator ApplySettings() {
            // Stacked: a plain open closed this popup, which could end this coroutine (its request not yet sent).
            var bar = PopupManager.Instance.OpenPopup<PopupSquareProgress>("Prefab/Menu/_Main/Popup_SquareProgress", true);
            bar.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup15_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup15_2"), false, null, () => {
                PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", true).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup2_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup3_1"), () => {
                    // Only after this OK do Close compare against, and type switches restore, the
                    // applied values.
                    curSettingInfo_.isPrevInfo = true;
                    prevSettingInfo_ = curSettingInfo_.DeepCopy();
                    this.callbackerReset_.GetComponent<Button>().interactable = prevSettingInfo_.isPrevInfo;
                });
            });

            var userInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo;
            ulong roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
            //[09/26] 再生範囲指定方法（VOD、デバイス同期しない、デバイス同期する、Live）を追加
            var reqData = GimmickContentUpdateContainer.GetRequestData(
                userInfo.DeviceInfo.password,
                userInfo.DeviceInfo.location,
                Convert.ToInt32(roomId),
                (int)curSettingInfo_.gimmickTypeInfo.gimmickType,
                SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName,
                curSettingInfo_.thumbnailInfo.fileName,
                curSettingInfo_.thumbnailInfo.fileBytes,
                curSettingInfo_.pdfInfo.fileName,
                curSettingInfo_.pdfInfo.fileBytes,
                Convert.ToInt32(curSettingInfo_.pdfInfo.isSave),
                Convert.ToInt32(curSettingInfo_.pdfInfo.isSync),
                Convert.ToInt32(curSettingInfo_.pdfInfo.isAvailableToAllUsers),
                curSettingInfo_.movieInfo.playUrl,
                Convert.ToInt32(curSettingInfo_.movieInfo.isLoop),
                Convert.ToInt32(curSettingInfo_.movieInfo.isSync),
                curSettingInfo_.movieInfo.playRange,
                curSettingInfo_.webviewInfo.openUrl,
                curSettingInfo_.browserInfo.openUrl,
                Convert.ToInt32(curSettingInfo_.imageInfo.isFullScreen),
                curSettingInfo_.imageInfo.fileName,
                curSettingInfo_.imageInfo.fileBytes,
                curSettingInfo_.shareCameraInfo.playRange,
                Convert.ToInt32(curSettingInfo_.shareCameraInfo.isAvailableToAllUsers),
                curSettingInfo_.shareCameraInfo.playBitrate,
                Convert.ToInt32(curSettingInfo_.movieInfo.isAutoPlay),
                (int)curSettingInfo_.movieInfo.playMovieAreaType,
                curSettingInfo_.movieInfo.rectangleWidthPlayMovieRange,
                curSettingInfo_.movieInfo.rectangleDepthPlayMovieRange);

            // The request starts one frame after the progress popup opened.
            yield return null;
            // Errors go to GimmickContentUpdateContainer.ErrorHandling. A response with a result
            // other than OK leaves the progress popup open.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentUpdateContainer.URL, WebRequestManager.ReceiveType.Json, reqData, () => {
                var resData = GimmickContentUpdateContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                if (resData.__bas.result == "OK") {
                    bar.Close();
                }
            }, GimmickContentUpdateContainer.ErrorHandling);
        }

        /// <summary>
        /// Asks the server to reset the watched gimmick. bar.Close is called only for an OK result,
        /// and the last callback given to the progress popup unlocks movement and closes this
        /// popup.
        /// </summary>
        private IEnumerator ResetSettings() {
            // Stacked, as in ApplySettings.
            var bar = PopupManager.Instance.OpenPopup<PopupSquareProgress>("Prefab/Menu/_Main/Popup_SquareProgress", true);
            bar.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup16_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_gimmicksettingpopup16_2"), false, null, () => {
                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("GimmickSettingPopup");
                Close();
            });
            //ギミック情報を設定
            ulong roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
            // The request carries only the room id and the watched gimmick's name.
            var reqData = GimmickContentResetContainer.GetRequestData(Convert.ToInt32(roomId), SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName);

            yield return null;
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentResetContainer.URL, WebRequestManager.ReceiveType.Json, reqData, () => {
                var resData = GimmickContentResetContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                if (resData.__bas.result == "OK") {
                    bar.Close();
                }
            });
        }

        /// <summary>
        /// Removes the movement lock even when the popup is destroyed without going through Close,
        /// pairing with the Add calls in Initialize and OnClickedReturnPopup.
        /// </summary>
        private void OnDestroy() {

            //プレイヤー移動を再開
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("GimmickSettingPopup");
        }
    }
} //namespace Delta.Ui.GameMenu.ShareContent

/*
 * Runs the in-game options popup. Initialize localizes texts, picks up the device-specific move
 * controllers and initializes child UI colliders. It then sorts the children of OptionContent into
 * tab groups keyed by four-character name prefixes, hiding those excluded for the current device,
 * project, build or cloud-gaming mode. InitializeViewSetting fills sliders, labels and toggle
 * images from AppConfig and mixer volumes and opens the starting tab, after which tab handlers
 * show one group and hide the rest. Handlers write each change to AppConfig and live managers, and
 * server-side settings raise the static IsOverwrite flag so that SaveViewSetting uploads them
 * through SaveOption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Delta.Avatar;
using Delta.Core;
using Delta.Core.ExternalProcess;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.VtClient.Gimmick;
using Delta.Webview;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class MenuOption : PopupBase
    {
        /// <summary>
        /// Chooses which tab InitializeViewSetting opens. Initialize also casts its value to an
        /// index into optionTabs, so that array must follow this enum's order.
        /// </summary>
        public enum InitializeTab
        {
            SYSTEM,
            CAMERA,
            SOUND,
            PUSH,
            PRODUCT,
            TUTORIAL
        }

        /// <summary>
        /// Numbering starts at 1 so the value can be compared with the fifth character of tutorial
        /// child names in OnClickTab_SubTutorial, e.g. Tutorial2 matches names beginning "tut_2".
        /// The number is also passed to the tutorial popup.
        /// </summary>
        public enum TutorialSubTab
        {
            Tutorial = 1,
            Tutorial2
        }

        /// <summary>
        /// Read by SetOptionMenu: Category shows CategoryMenu, and any other value, None included,
        /// shows OptionMenu instead.
        /// </summary>
        [Serializable]
        public enum Type
        {
            None,
            Category,
            Option
        }

        /// <summary>
        /// Pairs a panel with the category state under which CategoryObjectActive turns it on;
        /// every other panel in viewObjectList is turned off.
        /// </summary>
        [Serializable]
        private struct ViewObject
        {
            public UiColliderCategory.State state;
            public GameObject obj;
        }

        public const float SOUND_SLIDER_VALUE_MAX = 100f;

        /// <summary>
        /// Set by OnClickTab_SubTutorial and read by OnClickTutorialPopUp, so the popup always
        /// opens for the sub-tab scanned last.
        /// </summary>
        private TutorialSubTab SubTab = TutorialSubTab.Tutorial;

        private InitializeTab initTab;

        [SerializeField]
        private UiColliderOption[] optionTabs;

        /// <summary>
        /// Number of tutorial pages found by the last OnClickTab_SubTutorial scan; it is reset to
        /// zero at the start of every scan and passed to the popup as the page count.
        /// </summary>
        private int pageMax;

        [SerializeField]
        private Type OptionType = Type.Category;

        [SerializeField]
        private GameObject CategoryMenu;

        [SerializeField]
        private GameObject OptionMenu;

        [SerializeField]
        private ViewObject[] viewObjectList;

        [SerializeField]
        private Slider moveSpeed;

        [SerializeField]
        private Text moveSpeedText;

        [SerializeField]
        private Dropdown micDeviceChangeUI;

        [SerializeField]
        private Slider cameraAngleSpeed;

        [SerializeField]
        private Text cameraAngleSpeedText;

        [SerializeField]
        private Slider avatarDisplayNum;

        [SerializeField]
        private Text avatarDisplayNumText;

        [SerializeField]
        private GameObject[] viewImages;

        [SerializeField]
        private GameObject[] camreverseXImages;

        [SerializeField]
        private GameObject[] camreverseYImages;

        [SerializeField]
        private GameObject[] menuMoveImages;

        /// <summary>
        /// Two-image toggle: index 0 is shown when the setting is on and index 1 when it is off, so
        /// this array and thumbnailAutoImages each need at least two entries.
        /// </summary>
        [SerializeField]
        private GameObject[] tipEffectImages;

        [SerializeField]
        private GameObject[] thumbnailAutoImages;

        [SerializeField]
        private GameObject checkMarkPlayerNameplate;

        [SerializeField]
        private GameObject checkMarkNameplate;

        [SerializeField]
        private GameObject checkMarkNameplateLimit;

        [SerializeField]
        private GameObject checkMarkChat;

        private MoveControllerNonVR nonVRMoveController;

        private MoveControllerSmartphone moveControllerSmartphone;

        [SerializeField]
        private UiColliderBase[] categoryUis;

        [SerializeField]
        private UiColliderBase[] settingUis;

        [SerializeField]
        private UiColliderBase[] otherInfoUis;

        [SerializeField]
        private UiColliderBase[] debugUis;

        [SerializeField]
        private Transform OptionContent;

        /// <summary>
        /// Matched by reference against direct children of OptionContent during Initialize and the
        /// tutorial rescan; an entry that is not a direct child never matches and has no effect.
        /// </summary>
        [SerializeField]
        private GameObject[] vrIgnoreOptionObjects;

        [SerializeField]
        private GameObject[] cloudGamingIgnoreOptionObjects;

        [SerializeField]
        private GameObject[] pcIgnoreOptionObjects;

        [SerializeField]
        private GameObject[] smartphoneIgnoreOptionObjects;

        [SerializeField]
        private GameObject[] projectDeltaIgnoreOptionObjects;

        [SerializeField]
        private GameObject debuggerObject;

        [SerializeField]
        private GameObject lowLatencyObject;

        [SerializeField]
        private GameObject tutorialButton;

        /// <summary>
        /// Four-character name prefixes assigning a child of OptionContent to a tab; the classifier
        /// compares exactly the first four characters of the name, so each prefix must stay four
        /// characters long.
        /// </summary>
        private static readonly string SYSTEM_ = "sys_";

        private static readonly string CAMERA_ = "cam_";

        private static readonly string SOUND_ = "snd_";

        private static readonly string PUSH_ = "psh_";

        private static readonly string PRODUCT_ = "prd_";

        private static readonly string TUTORIAL_ = "tut_";

        /// <summary>
        /// Groups keyed by prefix. Only prefixes that matched at least one child get a key, so
        /// showing a tab whose prefix has no key hides every group.
        /// </summary>
        private Dictionary<string, List<GameObject>> optionObjectGroups = new Dictionary<string, List<GameObject>>();

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_OPTION))]
        private Text[] localizeTexts;

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_OPTION_TUTRIAL))]
        private Text[] localizeTutrialTexts;

        [SerializeField]
        private Text PrivacyPolicyText;

        [SerializeField]
        private UiColliderButton prd_TermsOfService;

        [SerializeField]
        private UiColliderButton prd_PrivacyPolicy;

        [SerializeField]
        private UiColliderButton prd_Tokutei;

        /// <summary>
        /// Filled in Awake, including inactive children, so sliders on hidden tabs are still
        /// refreshed by InitializeViewSetting.
        /// </summary>
        private List<UiSoundSlider> soundSliders;

        [SerializeField]
        private GameObject checkMarkEchoCanceller;

        [SerializeField]
        private GameObject checkMarkNoiseSuppression;

        [SerializeField]
        private GameObject checkMarkGainControl;

        [SerializeField]
        private GameObject checkMarkLowLatency;

        /// <summary>
        /// Static so the pending-upload state outlives any one popup; set by the server-side
        /// toggles when their setter returns true, cleared by SaveViewSetting after it calls
        /// SaveOption and by InitializeViewSetting.
        /// </summary>
        public static bool IsOverwrite { get; private set; } = false;

        /// <summary>
        /// XR device name loaded by ChangeEyeMode.
        /// </summary>
        private static readonly string CARDBOARD = "Cardboard";

        private const string subTitle = "オプション";

        /// <summary>
        /// Read by Initialize to highlight a tab button and by InitializeViewSetting to pick the
        /// opened tab, so it must be set before either runs.
        /// </summary>
        public InitializeTab InitTab
        {
            get
            {
                return initTab;
            }
            set
            {
                initTab = value;
            }
        }

        private void Awake()
        {
            // The true argument includes inactive children; InitializeViewSetting iterates this
            // list, so Awake must run before it.
            soundSliders = gameObject.GetComponentsInChildren<UiSoundSlider>(true).ToList();
        }

        public void Initialize()
        {
            // 多言語ファイル処理.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_OPTION)));
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTutrialTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_OPTION_TUTRIAL)));
            // The privacy policy label is filled by key, apart from the enum-indexed arrays above.
            PrivacyPolicyText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_menuoption_1_2");

            // Only PC and smartphone keep a move controller reference; on VR both fields stay
            // null. The as-casts give null if the active controller is not of that subtype, and
            // ChangeEyeMode uses moveControllerSmartphone without a check.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc || SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                nonVRMoveController = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;

                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
                {
                    moveControllerSmartphone = nonVRMoveController as MoveControllerSmartphone;
                }
            }

            // コンソール（VR端末）では「UiColliderScrollView」を利用する
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.VR)
            {
                // The component is added only when missing, so a repeated Initialize does not
                // stack scroll views.
                if (!OptionContent.gameObject.GetComponent<UiColliderScrollView>())
                {
                    OptionContent.gameObject.AddComponent<UiColliderScrollView>().ScrollState = UiColliderScrollView.State.ScrollViewVertical;
                }
            }
            // Empty slots in the collider arrays are skipped through Unity's implicit bool check;
            // the debug colliders are initialized in every build.
            foreach (var item in categoryUis)
            {
                if (item)
                {
                    item.Initialize();
                }
            }

            int count = settingUis.Length;
            for (int i = 0; i < count; ++i)
            {
                if (settingUis[i])
                {
                    settingUis[i].Initialize();
                }
            }

            count = otherInfoUis.Length;
            for (int i = 0; i < count; ++i)
            {
                if (otherInfoUis[i])
                {
                    otherInfoUis[i].Initialize();
                }
            }


            count = debugUis.Length;
            for (int i = 0; i < count; ++i)
            {
                if (debugUis[i])
                {
                    debugUis[i].Initialize();
                }
            }
            // When the current language code equals the English code, the three product button
            // components are disabled; their objects stay visible.
            if (Singleton<ApplicationLanguage>.Instance.Language == Singleton<ApplicationLanguage>.Instance.Code.GetCode(SystemLanguage.English))
            {
                prd_TermsOfService.enabled = false;
                prd_PrivacyPolicy.enabled = false;
                prd_Tokutei.enabled = false;
            }

            // Switches to the option view before grouping so the option content is the visible
            // half.
            SetOptionMenu(Type.Option);

            //関連するゲームオブジェクトをカテゴリ別に分けて管理する
            if (OptionContent != null)
            {
                List<GameObject> system = new List<GameObject>();
                List<GameObject> camera = new List<GameObject>();
                List<GameObject> sound = new List<GameObject>();
                // Children with the PUSH_ prefix are collected here for the push notification tab.
                List<GameObject> push = new List<GameObject>();
                List<GameObject> product = new List<GameObject>();
                List<GameObject> tutorial = new List<GameObject>();
                // Walks direct children only. Filters run in order and the first one that matches
                // hides the child and skips grouping: device list, project list, the debugger
                // button outside debug builds, cloud-gaming list, then the intercom entry by name.
                foreach (Transform child in OptionContent)
                {
                    GameObject childObj = child?.gameObject;
                    if (childObj == null)
                    {
                        continue;
                    }

                    // VRデバイスから使用しないオブジェクトはSetActive(false)
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.VR)
                    {
                        if (vrIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }
                    else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
                    {
                        if (pcIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }
                    else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
                    {
                        if (smartphoneIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }

                    // The project filter applies on every device, after the device filter.
                    if (AppConfig.projectId == AppConfig.ProjectId.projectdelta)
                    {
                        if (projectDeltaIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }

                    // Debugビルドでなければ、Debuggerボタンを非表示にする
                    if (!AppConfig.SRDebugEnabled && debuggerObject != null && debuggerObject == childObj)
                    {
                        childObj.SetActive(false);
                        continue;
                    }

                    // クラウドゲーミングから使用しないオブジェクトはSetActive(false)
                    if (AppConfig.IsCloudGaming)
                    {
                        if (cloudGamingIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }


                    // The intercom entry is hidden by its exact name on every device and in every
                    // build.
                    if (childObj.name == "snd_Intercom")
                    {
                        childObj.SetActive(false);
                        continue;
                    }

                    // グループの分類
                    string oname = childObj.name.Length >= 4 ? childObj.name.Substring(0, 4) : "_";
                    // Names shorter than four characters become "_", which matches no prefix.
                    // Example: "cam_ReverseX" gives "cam_" and joins the camera group, while
                    // "Title" gives "Titl" and is hidden.
                    if (oname.Equals(SYSTEM_))
                    {
                        system.Add(childObj);
                    }
                    else if (oname.Equals(CAMERA_))
                    {
                        camera.Add(childObj);
                    }
                    else if (oname.Equals(SOUND_))
                    {
                        sound.Add(childObj);
                    }
                    else if (oname.Equals(PUSH_))
                    {
                        push.Add(childObj);
                    }
                    else if (oname.Equals(PRODUCT_))
                    {
                        product.Add(childObj);
                    }
					else if (oname.Equals(TUTORIAL_))
					{
						tutorial.Add(childObj);
					}
                    else
                    {
                        // Children with no known prefix are hidden and kept out of every group, so
                        // no tab switch ever reactivates them.
                        childObj.SetActive(false);
                    }
                }
                // Keys are written only for non-empty groups; a later Initialize overwrites them
                // but never removes a key that has since become empty.
                if (system.Count > 0)
                {
                    optionObjectGroups[SYSTEM_] = system;
                }
                if (camera.Count > 0)
                {
                    optionObjectGroups[CAMERA_] = camera;
                }
                if (sound.Count > 0)
                {
                    optionObjectGroups[SOUND_] = sound;
                }
                if (push.Count > 0)
                {
                    optionObjectGroups[PUSH_] = push;
                }
                if (product.Count > 0)
                {
                    optionObjectGroups[PRODUCT_] = product;
                }
				if (tutorial.Count > 0)
				{
					optionObjectGroups[TUTORIAL_] = tutorial;
				}
			}

            // VRの場合
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.VR)
            {
                // それぞれのoptionObjectGroupsの子をチェックし、RectTransformとSliderをVRのモジュールとトレードする処理
                foreach (var option in optionObjectGroups)
                {
                    if (option.Value == null)
                    {
                        continue;
                    }
                    foreach (var obj in option.Value)
                    {
                        // Objects without a UiColliderBackGround get one, and every ancestor
                        // between each of their RectTransforms and OptionContent with a z scale of
                        // 0 gets z set to 1, keeping x and y. The walk stops at OptionContent or
                        // at the root.
                        if (!obj.GetComponent<UiColliderBackGround>())
                        {
                            obj.AddComponent<UiColliderBackGround>();

                            foreach (var rectTransforms in obj.transform.GetComponentsInChildren<RectTransform>())
                            {
                                Transform tmp = rectTransforms.transform.parent;
                                while (tmp != null && tmp != OptionContent)
                                {
                                    if (tmp.localScale.z == 0)
                                    {
                                        tmp.localScale = new Vector3(tmp.localScale.x, tmp.localScale.y, 1);
                                    }

                                    tmp = tmp.parent;
                                }
                            }
                        }
                        // Every Slider under the object gets a UiColliderSlider once; this runs
                        // even when the background component was already present.
                        foreach (Slider slider in obj.GetComponentsInChildren<Slider>())
                        {
                            if (!slider.transform.gameObject.GetComponent<UiColliderSlider>())
                            {
                                slider.transform.gameObject.AddComponent<UiColliderSlider>();
                            }
                        }
                    }
                }
            }
            // Only AppConfig is changed here; the echo and noise check marks below read their
            // state from cyvevik.MMVVEngineManager.
            if (AppConfig.IsCloudGaming)
            {
                AppConfig.Instance.SetNoiseSuppression(false);
                AppConfig.Instance.SetEchoCanceller(false);
            }

            checkMarkPlayerNameplate.SetActive(AppConfig.Instance.showPlayerNamePlate);
            checkMarkNameplate.SetActive(AppConfig.Instance.showOtherNamePlate);
            checkMarkNameplateLimit.SetActive(AppConfig.Instance.showLimitNamePlate);
            checkMarkChat.SetActive(AppConfig.Instance.showChatCallout);
            checkMarkEchoCanceller.SetActive(cyvevik.MMVVEngineManager.Instance.echoCancellerEnabled);
            checkMarkNoiseSuppression.SetActive(cyvevik.MMVVEngineManager.Instance.enableNoiseSuppression);

            // Highlights the button for InitTab by casting the enum to an index, so optionTabs
            // needs one entry per InitializeTab value.
            optionTabs[(int)InitTab].EnableButtonImage();

            if (OptionContent != null)
            {
                // Finds the microphone dropdown by a fixed path under OptionContent; if any step
                // is missing the chain yields null and the scroll change is skipped.
                UnityEngine.UI.Dropdown dm = OptionContent
                    ?.Find("snd_SoundVolume_MicDevice/reading/Dropdown")
                    ?.GetComponent<UnityEngine.UI.Dropdown>();
                
                UnityEngine.UI.Dropdown dropdown = dm;
                if (dropdown != null)
                {
                    UnityEngine.UI.ScrollRect TEMP_PARAM = dropdown
                        ?.template
                        ?.GetComponent<UnityEngine.UI.ScrollRect>();

                    UnityEngine.UI.ScrollRect scrollRect = TEMP_PARAM;
                    if (scrollRect != null)
                    {
                        // Sets the scroll sensitivity of the dropdown's list template to 100.
                        scrollRect.scrollSensitivity = 100f;
                    }
                }
            }
        }

        public void Open()
        {
        }

        /// <summary>
        /// Calls the inherited Close overload with no callback, then deactivates every category
        /// panel so the next open starts with none shown.
        /// </summary>
        public void Close()
        {
            Close(null);

            CategoryObjectAllDisable();
        }

        /// <summary>
        /// Reopens the option menu through MainMenu only from the save callback, so when
        /// IsOverwrite is set the reopen waits for the server save's success handler.
        /// </summary>
        public void BackMenu()
        {
            SaveViewSetting(delegate
            {
                MainMenu.Instance?.GameMenu?.OpenMenu(UiColliderMenu.MenuObjectType.Option);
            });
        }

        public void ViewSetting()
        {
            SaveViewSetting(InitializeViewSetting);
        }

        /// <summary>
        /// Local environment data is saved every time. With IsOverwrite set, _callback runs only
        /// from the success handler of SaveOption, after notification settings are saved; the flag
        /// is cleared as soon as SaveOption returns.
        /// </summary>
        public static void SaveViewSetting(Action _callback)
        {
            SaveDataManager.Save_Environment();

            if (IsOverwrite)
            {
                SaveOption(delegate (OptionSaveDat _dat)
                {
                    AppConfig.Instance.SaveNotificationSetting();
                    _callback?.Invoke();
                });
                IsOverwrite = false;
            }
            else
            {
                _callback?.Invoke();
            }
        }

        /// <summary>
        /// Refreshes every control from stored values, then shows the Setting category and the
        /// starting tab.
        /// </summary>
        private void InitializeViewSetting()
        {
            Open();
            soundSliders.ForEach(delegate (UiSoundSlider s)
            {
                // Voice reads its percent from AppConfig. Other known types read the mixer level
                // in decibels and map -80..20 back to 0..1, the inverse of ChangeSoundSliderValue:
                // a mixer level of -30 gives (-30 + 80) / 100 = 0.5, shown as 50. Unknown types
                // are left untouched.
                Delta.Sound.AudioType aType = UiSoundSlider.GetAudioType(s.SliderType);
                if (aType == Delta.Sound.AudioType.VOICE)
                {
                    float rate = AppConfig.Instance.soundVolumeVoice / 100f;
                    float num2 = 100f * rate;
                    s.SoundSlider.value = rate;
                    s.SoundText.text = ((int)num2).ToString();
                }
                else if (aType != Delta.Sound.AudioType.Unknown)
                {
                    float num3 = (IWSound.GetMixerVolume(aType) - -80f) / 100f;
                    float num4 = 100f * num3;
                    s.SoundSlider.value = num3;
                    s.SoundText.text = ((int)num4).ToString();
                }
            });

            UpdateMicDevicePullDown();

            soundSliders.FindAll((UiSoundSlider s) => s.SliderType == UiSoundSlider.SoundSliderType.MIC_SENSITIVE).ForEach(delegate (UiSoundSlider s)
            {
                // Mic sensitivity is stored as a percent, so 75 becomes slider value 0.75 and
                // label "75".
                float value = AppConfig.Instance.soundVolumeMicSensitive / 100f;
                float num2 = 100f * value;
                s.SoundSlider.value = value;
                s.SoundText.text = ((int)num2).ToString();
            });

            moveSpeedText.text = $"{moveSpeed.value}";

            // Copies the MoveManager mouse speed into the slider, truncates it to hundredths and
            // builds the label digit by digit so it always shows two decimals. Example: 1.5 gives
            // 150 / 100 = 1.5, integer 1, tenths 5, hundredths 50 - 50 = 0, label "1.50".
            float num = (cameraAngleSpeed.value = SingletonMonoBehaviour<MoveManager>.Instance.mouseSpeed);
            num = ((float)(int)(cameraAngleSpeed.value * 100f)) / 100f;
            int num5 = (int)num;
            int num6 = (int)((num - (float)num5) * 10f);
            int num7 = (int)((num - (float)num5) * 100f) - num6 * 10;
            cameraAngleSpeedText.text = num5 + "." + num6 + num7;

            // The slider holds the saved count as a fraction of validAvatarMax, while the label
            // shows the manager's current count; a maximum of zero makes the division non-finite.
            avatarDisplayNum.value = (float)AppConfig.Instance.avatarDisplayNum / (float)SingletonMonoBehaviour<OtherAvatarManager>.Instance.validAvatarMax;
            avatarDisplayNumText.text = $"{SingletonMonoBehaviour<OtherAvatarManager>.Instance.validAvatarNum} / {SingletonMonoBehaviour<OtherAvatarManager>.Instance.validAvatarMax}";

            // Reapplies stored values through the click handlers so images and live managers
            // match. The camera-view handler returns at once here because the stored value always
            // equals its argument.
            OnClickCahangeFPSTPS(AppConfig.Instance.camViewType);
            OnClickLRInputOperation(AppConfig.Instance.lrInputOperation);
            OnClickTipEffect(AppConfig.Instance.tipEffect);
            OnClickAutoThumbnail(AppConfig.Instance.IsThumbnailAuto);
            OnClickReverseCameraX(AppConfig.Instance.camXReverse);
            OnClickReverseCameraY(AppConfig.Instance.camYReverse);

            // Shows the Setting panels before the priority and mouse-move handlers re-store their
            // values.
            CategoryObjectActive(UiColliderCategory.State.Setting);
            OnClickAvatarDisplayPriority(Delta.Core.Utility.AppConfig.Instance.avatarDisplayPriority);
            OnClickVoiceChatPriority(Delta.Core.Utility.AppConfig.Instance.voiceChatPriority);
            OnClickMouseMoveShowHide(Delta.Core.Utility.AppConfig.Instance.mouseMoveShowHide);

            // 開時のタブ
            switch (InitTab)
            {
                case InitializeTab.SYSTEM:
                    OnClickTab_System();
                    break;
                case InitializeTab.TUTORIAL:
                    OnClickTab_SubTutorial(TutorialSubTab.Tutorial); break;
                default:
                    Debug.LogError("開時のタブが設定されていません");
                    break;
            }
            // Clears the flag without uploading, so earlier pending server-side changes are not
            // sent by the next SaveViewSetting.
            IsOverwrite = false;
        }

        public void ViewAccount()
        {
        }

        public void ViewOtherInfo()
        {
            Open();
            CategoryObjectActive(UiColliderCategory.State.OtherInfo);
        }

        public void ViewDebug()
        {
            Open();
            CategoryObjectActive(UiColliderCategory.State.Debug);
        }

        /// <summary>
        /// Skips null panels, unlike CategoryObjectActive, which dereferences every entry.
        /// </summary>
        private void CategoryObjectAllDisable()
        {
            foreach (var obj in viewObjectList)
            {
                if (obj.obj != null && obj.obj.activeSelf)
                {
                    obj.obj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Activates panels whose state equals category and deactivates the rest, calling SetActive
        /// only when the state actually differs.
        /// </summary>
        private void CategoryObjectActive(UiColliderCategory.State category)
        {
            int count = viewObjectList.Length;
            for (int i = 0; i < count; ++i)
            {
                var obj = viewObjectList[i];
                bool setActive = obj.state == category;
                if (obj.obj.activeSelf != setActive)
                {
                    obj.obj.SetActive(setActive);
                }
            }
        }

        /// <summary>
        /// Slider values run 0..1 and are stored as truncated percents, e.g. 0.456 becomes 45.
        /// MASTER and VOICE also set the voice output to voice × master, e.g. 80 and 50 give 0.4.
        /// Every type but VOICE maps 0..1 linearly onto -80..20 dB on its mixer, so 0.8 gives 0 dB;
        /// MOVIE is not stored in AppConfig here.
        /// </summary>
        public void ChangeSoundSliderValue(UiSoundSlider slider)
        {
            if (slider == null || slider.SoundSlider == null)
            {
                return;
            }
            switch (slider.SliderType)
            {
                case UiSoundSlider.SoundSliderType.MASTER:
                    AppConfig.Instance.SetSoundVolumeMaster((int)(slider.SoundSlider.value * 100f));
                    VideoSelector.MasterVolume = slider.SoundSlider.value;
                    break;
                case UiSoundSlider.SoundSliderType.APP:
                    AppConfig.Instance.SetSoundVolumeApp((int)(slider.SoundSlider.value * 100f));
                    break;
                case UiSoundSlider.SoundSliderType.WORLD:
                    AppConfig.Instance.SetSoundVolumeWorld((int)(slider.SoundSlider.value * 100f));
                    break;
                case UiSoundSlider.SoundSliderType.SE:
                    AppConfig.Instance.SetSoundVolumeSE((int)(slider.SoundSlider.value * 100f));
                    break;
                case UiSoundSlider.SoundSliderType.VOICE:
                    AppConfig.Instance.SetSoundVolumeVoice((int)(slider.SoundSlider.value * 100f));
                    break;
                case UiSoundSlider.SoundSliderType.MOVIE:
                    VideoSelector.MovieVolume = slider.SoundSlider.value;
                    break;
            }
            if (slider.SliderType == UiSoundSlider.SoundSliderType.MASTER || slider.SliderType == UiSoundSlider.SoundSliderType.VOICE)
            {
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetOutputVolume(AppConfig.Instance.soundVolumeVoice / 100f * (AppConfig.Instance.soundVolumeMaster / 100f));
            }
            if (slider.SliderType != UiSoundSlider.SoundSliderType.VOICE)
            {
                float mixerVolume = Mathf.Lerp(-80f, 20f, slider.SoundSlider.value);
                IWSound.SetMixerVolume(UiSoundSlider.GetAudioType(slider.SliderType), mixerVolume);
            }

            // The label shows the same truncated percent that was stored.
            float num = (float)slider.SoundSlider.value * 100f;
            if ((bool)slider.SoundText)
            {
                slider.SoundText.text = ((int)num).ToString();
            }
        }

        /// <summary>
        /// Picks the option whose index equals the dropdown value, saves its text as the mic
        /// setting, refreshes the device list and switches to it, then rebuilds the list. A value
        /// outside the options matches nothing, and only the rebuild runs.
        /// </summary>
        public void ChangeMicDeviceChange()
        {
            if (micDeviceChangeUI == null || micDeviceChangeUI.options == null || micDeviceChangeUI.options.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < micDeviceChangeUI.options.Count; i++)
            {
                if (micDeviceChangeUI.value == i)
                {
                    AppConfig.Instance.SetSoundMicDeviceSetting(micDeviceChangeUI.options[i].text);
                    SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.UpdateMicDevice();
                    SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.SetMicDeviceChange(micDeviceChangeUI.options[i].text);
                    break;
                }
            }
            UpdateMicDevicePullDown();
        }

        /// <summary>
        /// Rebuilds the options with the playing device swapped into index 0, then selects the
        /// entry whose text equals the saved setting. Example: [A, B, C] with C playing becomes [C,
        /// B, A]. If no option matches the saved name, the selection is not set here.
        /// </summary>
        public void UpdateMicDevicePullDown()
        {
            if (micDeviceChangeUI != null && micDeviceChangeUI.options != null)
            {
                micDeviceChangeUI.ClearOptions();
                List<string> microphone = SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.getMicDevices;
                string nowPlayingMicDevice = SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.getNowPlayingMicDevice;

                for (int i = 0; i < microphone.Count; i++)
                {
                    if (microphone[i] == nowPlayingMicDevice)
                    {
                        string tmpStr = microphone[0];
                        microphone[0] = nowPlayingMicDevice;
                        microphone[i] = tmpStr;
                    }
                }

                micDeviceChangeUI.AddOptions(microphone);

                for (int i = 0; i < micDeviceChangeUI.options.Count; i++)
                {
                    if (micDeviceChangeUI.options[i].text == AppConfig.Instance.soundMicDeviceSetting)
                    {
                        micDeviceChangeUI.value = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The stored value is a truncated percent, while the mic level receives the raw 0..1
        /// slider value.
        /// </summary>
        public void ChangeMicSliderValue(UiSoundSlider slider)
        {
            if (slider == null || slider.SoundSlider == null)
            {
                return;
            }

            float num = slider.SoundSlider.value * 100f;
            AppConfig.Instance.SetSoundVolumeMicSensitive((int)num);
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetMicLevel(slider.SoundSlider.value);

            float num3 = (float)slider.SoundSlider.value * 100f;
            if ((bool)slider.SoundText)
            {
                slider.SoundText.text = ((int)num3).ToString();
            }
        }

        /// <summary>
        /// Move speed goes straight to MoveManager and is not written to AppConfig here; the label
        /// shows the raw slider value.
        /// </summary>
        public void ChangeMoveSpeedValue()
        {
            moveSpeedText.text = $"{moveSpeed.value}";
            SingletonMonoBehaviour<MoveManager>.Instance.MoveSpeedRate = moveSpeed.value;
        }

        /// <summary>
        /// Saves the speed as a truncated hundredths integer and labels it with the same digit
        /// split as InitializeViewSetting. Example: 2.5 is saved as 250 and shown as "2.50".
        /// </summary>
        public void ChangeCemeraAngleSpeed()
        {
            AppConfig.Instance.SetCameraAngleSpeed((int)(cameraAngleSpeed.value * 100f));
            float num = ((float)(int)(cameraAngleSpeed.value * 100f)) / 100f;
            int num2 = (int)num;
            int num3 = (int)((num - (float)num2) * 10f);
            int num4 = (int)((num - (float)num2) * 100f) - num3 * 10;
            cameraAngleSpeedText.text = num2 + "." + num3 + num4;
            SingletonMonoBehaviour<MoveManager>.Instance.mouseSpeed = cameraAngleSpeed.value;
        }

        /// <summary>
        /// Toggles the view type: 0 becomes 1 and any other value becomes 0.
        /// </summary>
        public void OnClickCahangeFPSTPS()
        {
            int _ = 0;
            int num = 1;
            OnClickCahangeFPSTPS((AppConfig.Instance.camViewType == _) ? num : _);
        }

        /// <summary>
        /// Returns early when the value is unchanged or no CameraModeManager exists. An int outside
        /// CameraViewType is still saved but not applied to the camera. Switching to Tps re-shows
        /// the player's own nameplate when that option is on.
        /// </summary>
        public void OnClickCahangeFPSTPS(int _cameraViewType)
        {
            if (AppConfig.Instance.camViewType == _cameraViewType)
            {
                return;
            }

            if (!SingletonMonoBehaviour<CameraModeManager>.HasInstance)
            {
                return;
            }

            if (Enum.IsDefined(typeof(CameraViewType), _cameraViewType))
            {
                SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeCameraViewType((CameraViewType)_cameraViewType);
            }
            AppConfig.Instance.SetCameraViewType(_cameraViewType);

            if (_cameraViewType == (int)CameraViewType.Tps)
            {
                // ネームプレートが表示のオプションならOnにする（無理くり）
                if (AppConfig.Instance.showPlayerNamePlate == true && SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
                {
                    SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(true);
                }
            }
        }

        /// <summary>
        /// The parameterless overloads flip the stored flag; the bool overloads set the
        /// MoveController ReverseCam axis to -1 when reversed and 1 otherwise, then save it.
        /// </summary>
        public void OnClickReverseCameraX()
        {
            OnClickReverseCameraX(!AppConfig.Instance.camXReverse);
        }

        public void OnClickReverseCameraX(bool _enable)
        {
            SingletonMonoBehaviour<MoveController>.Instance.ReverseCam.x = _enable ? (-1f) : 1f;
            AppConfig.Instance.SetReverseCameraX(_enable);
        }

        public void OnClickReverseCameraY()
        {
            OnClickReverseCameraY(!AppConfig.Instance.camYReverse);
        }

        public void OnClickReverseCameraY(bool _enable)
        {
            SingletonMonoBehaviour<MoveController>.Instance.ReverseCam.y = (_enable ? (-1f) : 1f);
            AppConfig.Instance.SetReverseCameraY(_enable);
        }

        public void OnClickMoveMenu()
        {
        }

        /// <summary>
        /// Updates the check mark, the saved flag and the own avatar's nameplate; the avatar step
        /// is skipped while no self avatar exists.
        /// </summary>
        public void OnClickPlayerNamePlateDisplay(bool _enable)
        {
            checkMarkPlayerNameplate.SetActive(_enable);
            AppConfig.Instance.SetPlayerNameplateDisplay(_enable);
            //自分のアバターのネームプレートにbool値受け渡し
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.SetNamePlateActive(_enable);
        }

        /// <summary>
        /// DebugOptionChange is raised only around SetNamePlateActiveAll, so the true and false
        /// assignments must stay on either side of that call.
        /// </summary>
        public void OnClickNamePlateDisplay(bool _enable)
        {
            SingletonMonoBehaviour<OtherAvatarManager>.Instance.DebugOptionChange = true;
            checkMarkNameplate.SetActive(_enable);
            AppConfig.Instance.SetNameplateDisplay(_enable);
            SingletonMonoBehaviour<OtherAvatarManager>.Instance.SetNamePlateActiveAll(_enable);
            SingletonMonoBehaviour<OtherAvatarManager>.Instance.DebugOptionChange = false;
        }

        /// <summary>
        /// Only the check mark and the saved flag change here; nothing is applied to avatars.
        /// </summary>
        public void OnClickNamePlateDisplayLimit(bool _enable)
        {
            checkMarkNameplateLimit.SetActive(_enable);
            AppConfig.Instance.SetNameplateDisplayLimit(_enable);
        }

        /// <summary>
        /// Turning the callouts off also hides bubbles already shown on other avatars and on the
        /// own avatar.
        /// </summary>
        public void OnClickChatCalloutDisplay(bool _enable)
        {
            checkMarkChat.SetActive(_enable);
            AppConfig.Instance.SetChatCalloutDisplay(_enable);

            if (!_enable)
            {
                // 非表示に変更する場合は、それまで表示していた吹き出しを非表示にする
                SingletonMonoBehaviour<OtherAvatarManager>.Instance.SetChatHiddenAll();
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.HideChatText();
            }
        }

        /// <summary>
        /// Keeps the check mark, AppConfig and the engine flag in step, since Initialize reads the
        /// check mark state back from the engine.
        /// </summary>
        public void OnClickEchoCanceller(bool _enable)
        {
            checkMarkEchoCanceller.SetActive(_enable);
            AppConfig.Instance.SetEchoCanceller(_enable);

            cyvevik.MMVVEngineManager.Instance.echoCancellerEnabled = _enable;
        }

        public void OnClickNoiseSuppression(bool _enable)
        {
            checkMarkNoiseSuppression.SetActive(_enable);
            AppConfig.Instance.SetNoiseSuppression(_enable);

            cyvevik.MMVVEngineManager.Instance.enableNoiseSuppression = _enable;
        }

        public void OnClickGainControl(bool _enable)
        {
        }

        public void OnClickLowLatency(bool _enable)
        {
        }

        public void OnClickTipEffect()
        {
            OnClickTipEffect(!AppConfig.Instance.tipEffect);
        }

        /// <summary>
        /// Index 0 is the on image and index 1 the off image.
        /// </summary>
        public void OnClickTipEffect(bool _enable)
        {
            tipEffectImages[1].SetActive(!_enable);
            tipEffectImages[0].SetActive(_enable);
            AppConfig.Instance.SetTipEffect(_enable);
        }

        public void OnClickAutoThumbnail()
        {
            OnClickAutoThumbnail(!AppConfig.Instance.IsThumbnailAuto);
        }

        public void OnClickAutoThumbnail(bool _enable)
        {
            thumbnailAutoImages[1].SetActive(!_enable);
            thumbnailAutoImages[0].SetActive(_enable);
            AppConfig.Instance.SetThumbnailAuto(_enable);
        }

        /// <summary>
        /// Only a true return from the setter raises IsOverwrite; nothing here clears it, so the
        /// upload waits for the next SaveViewSetting.
        /// </summary>
        public void OnClickOnlineStatusDisp(bool _enable)
        {
            if (AppConfig.Instance.SetOnlineStatusDisplay(_enable))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickFriendRequest(bool _enable)
        {
            if (AppConfig.Instance.SetFriendRequest(_enable))
            {
                IsOverwrite = true;
            }
        }

        /// <summary>
        /// Turns the 0..1 slider into a count by truncation, e.g. a maximum of 30 at 0.5 gives 15,
        /// and applies it to both AppConfig and OtherAvatarManager.
        /// </summary>
        public void ChangeAvatarDisplayNum()
        {
            float num = SingletonMonoBehaviour<OtherAvatarManager>.Instance.validAvatarMax * avatarDisplayNum.value;
            AppConfig.Instance.SetAvatarDisplayNum((int)num);
            SingletonMonoBehaviour<OtherAvatarManager>.Instance.validAvatarNum = (int)num;
            avatarDisplayNumText.text = $"{(int)num} / {SingletonMonoBehaviour<OtherAvatarManager>.Instance.validAvatarMax}";
        }

        public void OnClickAvatarDisplayPriority(AppConfig.AvatarDisplayPriority value)
        {
            AppConfig.Instance.SetAvatarDisplayPriority(value);
        }

        public void OnClickVoiceChatPriority(AppConfig.VoiceChatPriority value)
        {
            AppConfig.Instance.SetVoiceChatPriority(value);
        }

        public void OnClickMouseMoveShowHide(AppConfig.MouseMoveShowHide value)
        {
            AppConfig.Instance.SetMouseMoveShowHide(value);
            // Searches the loaded scene for MainMenu on every call so that the move button can
            // follow the new setting.
            MainMenu mainMenu = (MainMenu)FindObjectOfType(typeof(MainMenu));
            if (mainMenu != null && mainMenu.MoveButton != null)
            {
                mainMenu.MoveButton.SetMoveButtonActive();
            }
        }

        public void OnClickLRInputOperation(AppConfig.LRInputOperation value)
        {
            AppConfig.Instance.SetLRInputOperation(value);
        }

        public void OnClickVRLocomotionType(AppConfig.VRLocomotionType value)
        {
            AppConfig.Instance.SetVRLocomotionType(value);
        }

        public void OnClickVRParallelMovementType(AppConfig.VRParallelMovementType value)
        {
            AppConfig.Instance.SetVRParallelMovementType(value);
        }

        public void OnClickVRTurnType(AppConfig.VRTurnType value)
        {
            AppConfig.Instance.SetVRTurnType(value);
        }

        public void OnClickFrameRate(AppConfig.FrameRate value)
        {
            // Choosing a fixed frame rate always turns automatic frame rate off.
            AppConfig.Instance.SetFrameRate(value);
            AppConfig.Instance.SetAutoFrameRateEnabled(false);
        }

        public void OnClickAutoFrameRateEnabled(bool value)
        {
            AppConfig.Instance.SetAutoFrameRateEnabled(value);
        }

        public void OnClickIntercomSound(bool _enable)
        {
            if (AppConfig.Instance.SetIntercomSound(_enable))
            {
                IsOverwrite = true;
            }
        }

        /// <summary>
        /// The notification toggles follow the same rule as the status toggles, and SaveOption
        /// uploads all six notification flags together.
        /// </summary>
        public void OnClickNoticeInfomation(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeInfomation(_enable))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeEventOpening(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeEventOpening(_enable))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeRecvDirectMessage(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeRecvDirectMessage(_enable))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeRecvFriendRequest(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeRecvFriendRequest(_enable))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeCircleInvitation(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeCircleInvitation(_enable))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeCircleMembershipAppl(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeCircleMembershipAppl(_enable))
            {
                IsOverwrite = true;
            }
        }

        /// <summary>
        /// Each tab button shows one group by prefix and hides all others.
        /// </summary>
        public void OnClickTab_System()
        {
            SetOptionUIObjectActive(SYSTEM_);
        }

        public void OnClickTab_Camera()
        {
            SetOptionUIObjectActive(CAMERA_);
        }

        public void OnClickTab_Sound()
        {
            SetOptionUIObjectActive(SOUND_);
        }

        public void OnClickTab_PushNotification()
        {
            SetOptionUIObjectActive(PUSH_);
        }

        public void OnClickTab_Product()
        {
            SetOptionUIObjectActive(PRODUCT_);
        }

        public void OnClickTab_SubTutorial(TutorialSubTab tab)
        {
            // Opens the tutorial group, then rescans OptionContent and keeps only
            // tutorial-prefixed children whose fifth character equals the sub-tab number; every
            // other child is deactivated, those of other tabs included, and pageMax counts the
            // kept ones. Example: Tutorial2 keeps "tut_2…" and hides "tut_1…".
            pageMax = 0;
            SubTab = tab;
            SetOptionUIObjectActive(TUTORIAL_);
            //関連するゲームオブジェクトをカテゴリ別に分けて管理する
            if (OptionContent != null)
            {
                List<GameObject> tutorial = new List<GameObject>();
                foreach (Transform child in OptionContent)
                {
                    GameObject childObj = child?.gameObject;
                    if (childObj == null)
                    {
                        continue;
                    }

                    // VRデバイスから使用しないオブジェクトはSetActive(false)
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.VR)
                    {
                        if (vrIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }
                    else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
                    {
                        if (pcIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }
                    else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
                    {
                        if (smartphoneIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }

                    if (AppConfig.projectId == AppConfig.ProjectId.projectdelta)
                    {
                        if (projectDeltaIgnoreOptionObjects.Contains(childObj))
                        {
                            childObj.SetActive(false);
                            continue;
                        }
                    }



                    // グループの分類
                    string oname = childObj.name.Length >= 4 ? childObj.name.Substring(0, 4) : "_";
                    // This scan skips the debug, cloud-gaming and intercom filters of Initialize;
                    // such children are hidden anyway because they are not tutorial pages.
                    bool group_check = false;

                    if (oname.Equals(TUTORIAL_))
                    {
                        int subCode = (int)SubTab;
                        // A child named exactly with the tutorial prefix and nothing after it
                        // makes Substring(4, 1) throw, since the name has no fifth character.
                        if (childObj.name.Substring(4, 1) == subCode.ToString())
                        {
                            group_check = true;
                        }
                    }

                    if (group_check)
                    {
                        tutorial.Add(childObj);
                        childObj.SetActive(true);
                        pageMax += 1;
                    }
                    else
                    {
                        childObj.SetActive(false);
                    }
                }

                // The group is replaced only when something matched, so an empty sub-tab leaves
                // the previous list in optionObjectGroups.
                if (tutorial.Count > 0)
                {
                    optionObjectGroups[TUTORIAL_] = tutorial;
                }
            }
        }


        public void OnClickTutorialPopUp(int page)
        {
            // The cast assumes the prefab's popup component is PopupTutrial; the page count comes
            // from the last sub-tab scan.
            PopupTutrial popup = (PopupTutrial)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/TutrialPopup");
            popup.Initialize((int)SubTab, pageMax, page, false);
        }

         /// <summary>
         /// After activating the chosen group, the mouse-move option is forced off while
         /// CloudJoystick is on, and lowLatencyObject is hidden on every tab change.
         /// </summary>
         private void SetOptionUIObjectActive(string _sign)
        {
            // 第一引数から特定のキーを持つリストを有効化
            // キーが不一致なら無効化
            foreach (KeyValuePair<string, List<GameObject>> keyValuePair in optionObjectGroups)
            {
                string key = keyValuePair.Key;
                List<GameObject> value = keyValuePair.Value;
                if (value != null)
                {
                    bool setActive = key == _sign;
                    foreach (GameObject obj in value)
                    {
                        obj.SetActive(setActive);

                        // MouseMoveUISHowHideはクラウドジョイスティックがオンの場合は無効にしておく
                        if (obj.name == "sys_MouseMoveUI_ShowHide"
                            && AppConfig.CloudJoystick == true)
                        {
                            obj.SetActive(false);
                        }
                    }
                }
            }

            lowLatencyObject.SetActive(false);
        }

        public void OnClickRespawn()
        {
            // Warps to the fixed point (0, 30, 0).
            SingletonMonoBehaviour<MoveManager>.Instance.SetWarpMove(new Vector3(0f, 30f, 0f));
        }

        public void OnClickComeBackLogin()
        {
            // Changes to the start scene before cleaning thumbnail management.
            SingletonMonoBehaviour<SceneManager>.Instance.ChangeStartScene();
            ThumbnailManager.Instance.ThumbnailManageClean();
        }

        public void OnClickChangeTwoEyes()
        {
            // Smartphone only: post processing is disabled at once, while the coroutine finishes
            // its setup on the following frame.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != DeviceTypeManager.Device.Smartphone)
            {
                return;
            }

            StartCoroutine(ChangeEyeMode());
            IW_BridgeGimmick.PostProcessEnable(false);
        }

        public void OnClikcExit()
        {
            Application.Quit();
        }

        private IEnumerator ChangeEyeMode()
        {
            // The device requested by LoadDeviceByName takes effect on the next frame, so XR is
            // enabled only after yielding once. Needs moveControllerSmartphone from Initialize.
            UnityEngine.XR.XRSettings.LoadDeviceByName(CARDBOARD);

            moveControllerSmartphone.SetActiveCameraControllWithCinemachine(false);
            yield return null;

            UnityEngine.XR.XRSettings.enabled = true;
            moveControllerSmartphone.SetActiveObject(false);
            moveControllerSmartphone.EnableControl = false;
        }

        public void SetOptionMenu(Type type)
        {
            bool active = type == Type.Category;
            CategoryMenu.SetActive(active);
            OptionMenu.SetActive(!active);
        }

        public static void SaveOption(Action<OptionSaveDat> successDelg, Action<int, ErrorContainer> errorDelg = null)
        {
            // Copies the public status, friend request and six notification flags from AppConfig
            // into the default request parameters and sends them; with no AppConfig instance it
            // returns without calling either delegate.
            AppConfig instance = AppConfig.Instance;
            if (instance == null)
            {
                return;
            }
            OptionSaveRequestParam requestParam = OptionSaveContainer.GetDefaultRequestParam();
            requestParam.onlinePublicStatus = instance.showOnlineStatus;
            requestParam.friendPublicStatus = instance.friendRequest;
            requestParam.receiveToAll = instance.notification.infomation;
            requestParam.receiveOpenTicketRoom = instance.notification.eventOpening;
            requestParam.receiveDirectMessage = instance.notification.recvDirectMessage;
            requestParam.receiveFriendRequest = instance.notification.recvFriendRequest;
            requestParam.receiveInviteCircle = instance.notification.circleInvitation;
            requestParam.receiveCircleRequest = instance.notification.circleMembershipAppl;
            SaveOption(requestParam, successDelg, errorDelg);
        }

        public static void SaveOption(OptionSaveRequestParam requestParam, Action<OptionSaveDat> successDelg, Action<int, ErrorContainer> errorDelg = null)
        {
            BaseRequestData requestData = OptionSaveContainer.GetRequestData(requestParam);
            // The success handler parses WebRequestManager's current JsonText only when a success
            // delegate is given; errors are passed to errorDelg.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("option/save", WebRequestManager.ReceiveType.Json, requestData, delegate
            {
                if (successDelg != null)
                {
                    OptionSaveResponse response = OptionSaveContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    successDelg(response.__dat);
                }
            }, errorDelg);
        }

        public static void LoadOption(Action<OptionLoadDat> successDelg, Action<int, ErrorContainer> errorDelg = null)
        {
            BaseRequestData requestData = OptionLoadContainer.GetRequestData();
            // Mirrors SaveOption: the loaded response is parsed from JsonText only when a success
            // delegate is given.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("option/load", WebRequestManager.ReceiveType.Json, requestData, delegate
            {
                if (successDelg != null)
                {
                    OptionLoadResponse response = OptionLoadContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    successDelg(response.__dat);
                }
            }, errorDelg);
        }

        public static bool IsEnable(int value)
        {
            // Server flags are integers, and only 1 counts as true; 0, 2 and negative values are
            // all false.
            return value == 1;
        }

        public static bool IsPublic(int value)
        {
            return value == 1;
        }

        public void OnClickProduct_Ticket()
        {
            // Each product button opens a full-screen webview for its ProductURL entry; the
            // license button always uses License_windows.
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.Ticket, null, null, null, false);
        }

        public void OnClickProduct_TermsOfService()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.TermsOfService, null, null, null, false);
        }

        public void OnClickProduct_PrivacyPolicy()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.PrivacyPolicy, null, null, null, false);
        }

        public void OnClickProduct_Tokutei()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.Tokutei, null, null, null, false);
        }

        public void OnClickProduct_License()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.License_windows, null, null, null, false);
        }

        public void OnClickProduct_Debugger()
        {
            // Opens the debug panel only when SRDebug has an instance.
            if (SRDebug.Instance != null)
            {
                SRDebug.Instance.ShowDebugPanel(true);
            }
        }

        public void OnClickProduct_Delele()
        {
            PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountDeletePopup");
        }

        public void OnClickProduct_AboutApp()
        {
            ExternalProcessInfomation resouce = Resources.Load<ExternalProcessInfomation>("ScriptableObject/ExternalProcessInfomation");
            // Without the ExternalProcessInfomation resource the text holds only the product name
            // and version; with it, build mode, URL type, build date and hash are added.
            string body = (resouce == null) ? (Application.productName + " Version : " + Application.version) : $"{Application.productName} {resouce.buildMode} {WebRequestManager.URLtype}\nVersion : {Application.version} {resouce.buildDate}\n{resouce.gitHash}";

            // Cloud gaming gets a single OK popup; otherwise a second button copies the same text
            // to the clipboard.
            if (AppConfig.IsCloudGaming)
            {
                // クラウドゲーミングの場合はアプリについての詳細は不要
                ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize("アプリについて", body, null, null, true);
            }
            else
            {
                ((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button")).Initialize("アプリについて", body, new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), null, true), new Common2ButtonPopup.Param("コピー", delegate
                {
                    // Copies the body captured from the enclosing method.
                    GUIUtility.systemCopyBuffer = body;
                }, true), 1000);
            }
        }
    }
}

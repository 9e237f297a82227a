/*
 * Displays one user's name, uuid, online state and role icon on serialized UI fields, as a plain
 * serializable class held by another component. Property setters write straight to the Text
 * fields, so the display changes as values are set. Setup assigns the values and then calls
 * Update, which picks the host, cast or no icon from RoomInfoManager's room and staff data, and
 * SetIcon activates the matching icon object. Since the class is not a MonoBehaviour, Unity never
 * calls Update by itself; callers call it or Setup after the room data changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ユーザの基本情報を表示するクラス
    /// </summary>
    [Serializable]
    public class UserBaseInfoDisplayController
    {
        /// <summary>
        /// アイコンID
        /// </summary>
        public enum IconId
        {
            /// <summary>
            /// None is -1, so it matches no icon and SetIcon hides all three; Official is chosen
            /// only by a direct SetIcon call, never by Update.
            /// </summary>
            None = -1,
            Official,
            Host,
            Cast
        }

        /// <summary>
        /// 名前テキスト
        /// </summary>
        [SerializeField]
        private Text nameText;

        /// <summary>
        /// UUIDテキスト
        /// </summary>
        [SerializeField]
        private Text uuidText;

        /// <summary>
        /// 公式アイコン
        /// </summary>
        [SerializeField]
        private GameObject officialIcon;

        /// <summary>
        /// スタッフ(ホスト)アイコン
        /// </summary>
        [SerializeField]
        private GameObject staffHostIcon;


        public GameObject StaffHostIcon
        {
            get
            {
                return staffHostIcon;
            }
        }

        /// <summary>
        /// スタッフ(ゲスト)アイコン
        /// </summary>
        [SerializeField]
        private GameObject staffCastIcon;

        public GameObject StaffCastIcon
        {
            get
            {
                return staffCastIcon;
            }
        }

        /// <summary>
        /// 名前の接尾文字列
        /// </summary>
        private string suffixName_ = "";
        /// <summary>
        /// Changing suffixName alone does not update nameText; the suffix shows only when name is
        /// set afterwards.
        /// </summary>
        public string suffixName
        {
            get
            {
                return suffixName_;
            }

            set
            {
                suffixName_ = value;
            }
        }

        /// <summary>
        /// 名前
        /// </summary>
        private string name_ = "";
        public string name
        {
            get
            {
                return name_;
            }

            set
            {
                // Writes the name followed by the current suffix, so name "abc" with suffix "+"
                // shows "abc+", while name_ keeps the bare name; a missing nameText only skips the
                // display.
                if (nameText != null)
                {
                    nameText.text = string.Format("{0}{1}", value, suffixName);
                }
                name_ = value;
            }
        }

        /// <summary>
        /// UUID
        /// </summary>
        private string uuid_ = "";
        /// <summary>
        /// uuid_ is what Update compares against the room host and staff entries.
        /// </summary>
        public string uuid
        {
            get
            {
                return uuid_;
            }

            set
            {
                if (uuidText != null)
                {
                    uuidText.text = value;
                }
                uuid_ = value;
            }
        }

        /// <summary>
        /// オンラインフラグ
        /// </summary>
        private bool isOnline_;
        public bool isOnline
        {
            get
            {
                return isOnline_;
            }

            set
            {
                // Online users show in white and offline ones in gray; with no nameText only the
                // flag is stored.
                isOnline_ = value;
                // オフラインの場合、色を変更する
                if (nameText != null)
                {
                    if (isOnline_)
                    {
                        nameText.color = Color.white;
                    }
                    else
                    {
                        nameText.color = Color.gray;
                    }
                }
            }
        }

        /// <summary>
        /// 変数を一括設定
        /// </summary>
        /// <param name="name"></param>
        /// <param name="uuid"></param>
        /// <param name="suffixName"></param>
        public void Setup(string name, string uuid, string suffixName = "")
        {
            // suffixName is set before name because the name setter reads it, and uuid before
            // Update because Update reads uuid_.
            this.suffixName = suffixName;
            this.name = name; 
            this.uuid = uuid;
            
            // 変数更新後に各オブジェクトの表示を更新
            Update();
        }

        /// <summary>
        /// 各オブジェクトの表示更新
        /// </summary>
        public void Update()
        {
            // アイコンが設定されてれば
            if (IsIconEnabled())
            {
                //ルーム情報が更新されてれば
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo != null)
                {
                    // NORMALフローの場合
                    if(AppConfig.flowType == AppConfig.FlowType.Normal)
                    {
                        // ホストであれば
                        if (SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.character.characterUuid == uuid_)
                        {
                            // Normal flow: the room's character uuid marks the host, and any other
                            // uuid found among the staff infos gets the cast icon.
                            SetIcon(IconId.Host); // ホストアイコンを有効化
                        }
                        // スタッフであれば
                        else if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsExistStaffInfos(uuid_))
                        {
                            SetIcon(IconId.Cast); // スタッフアイコンを有効化
                        }
                        else
                        {
                            SetIcon(IconId.None); 
                        }
                    }
                    // チケットフローの場合
                    else if(AppConfig.flowType == AppConfig.FlowType.Ticket)
                    {
                        // Ticket flow: the icon follows the staff entry's roleId, and a user
                        // without a staff entry or with another role gets none.
                        Network.Container.StaffInfo staffInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(uuid_);
                        if (staffInfo != null)
                        {
                            // ROLE=Hostであれば
                            if (staffInfo.roleId == Network.Container.StaffInfo.RoleId.Host)
                            {
                                SetIcon(IconId.Host);
                            }
                            // ROLE=Castであれば
                            else if (staffInfo.roleId == Network.Container.StaffInfo.RoleId.Cast)
                            {
                                SetIcon(IconId.Cast);
                            }
                            // その他のROLEだった場合アイコンなし
                            else
                            {
                                SetIcon(IconId.None);
                            }
                            
                        }
                        // ROLEが無い場合
                        else
                        {
                            SetIcon(IconId.None);
                        }
                    }
                }
                else
                {
                    // Without room info all icons are hidden; a flowType other than Normal or
                    // Ticket falls through both branches above and changes nothing.
                    SetIcon(IconId.None);
                }
            }
        }

        /// <summary>
        /// アイコンを指定する
        /// </summary>
        /// <param name="iconId"></param>
        public void SetIcon(IconId iconId)
        {
            // Activates only the icon matching iconId and deactivates the others, skipping
            // unassigned ones; Cast, for example, turns the cast icon on and the official and host
            // icons off.
            if (officialIcon != null)
            {
                officialIcon.SetActive(iconId == IconId.Official);
            }

            if (staffHostIcon != null)
            {
                staffHostIcon.SetActive(iconId == IconId.Host);
            }

            if (staffCastIcon != null)
            {
                staffCastIcon.SetActive(iconId == IconId.Cast);
            }
        }

        /// <summary>
        /// このコントローラーにアイコンが設定されているか
        /// </summary>
        /// <returns></returns>
        public bool IsIconEnabled()
        {
            // True when at least one icon is assigned; Update does nothing at all for a controller
            // with no icons.
            if (officialIcon != null || staffHostIcon != null || staffCastIcon != null)
            {
                return true;
            }
            return false;
        }

    }
}

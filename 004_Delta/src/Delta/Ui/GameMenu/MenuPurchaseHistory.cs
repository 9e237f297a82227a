/*
 * Keeps a session list of purchase history entries and shows it in a scroll view inside a popup
 * menu. AddItem records each item locally with the current world's age-limit flag and watched
 * gimmick name, leaving its image id empty. GetAllItemsInfo then sends one booth request per entry
 * still lacking an image id, waits for each reply in turn, and rebuilds the view. Selection is
 * held as a sort number; the view highlights by it and selectImage maps it back to an image id.
 * Initialize must run first: it publishes the static instance, binds the list to the view and
 * hides the menu.
 */
using Delta.Avatar.Emote;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu.ShareContent;
using IwSdk.Component.Gimmick.World;
using IwSdk.Common.Constant;
using NORMEREL.ReuseScroll;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Delta.Avatar;
using Delta.VtClient.Gimmick;
namespace Delta.Ui.GameMenu
{
    public class MenuPurchaseHistory : Common.MenuBase
    {
        public static MenuPurchaseHistory instance;

        [SerializeField] private PurchaseHistoryScrollView mView;
        [SerializeField] private Animator popupAnimator;

        /// <summary>
        /// Entries are kept in insertion order, so each SortNo equals its index until ClearItems
        /// empties the list and numbering restarts at 0.
        /// </summary>
        List<PurchaseHistoryScrollData> list = new List<PurchaseHistoryScrollData>();

        public string selectImage
        {
            get
            {
                // Linear search on SortNo; with no selection (-1) or no match the result is an
                // empty string.
                foreach (var a in list)
                {
                    if (a.mMaster.SortNo == selectItem)
                    {
                        return a.mMaster.item_image_id;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// ユーザが選択中のアイテム
        /// </summary>
        public int selectItem { get; set; } = -1;
        public int selectItemKeep {  get; set; } = -1;
        public bool isAdultSelectItem { get; set; }
        public bool isAdultSelectItemKeep { get; set; }

        /// <summary>
        /// Resets both the live selection and its kept copy; NoneItemSet resets only the live one
        /// but also clears the highlight in the view.
        /// </summary>
        public void ClearSelectItem()
        {
            selectItem = -1;
            isAdultSelectItem = false;

            selectItemKeep = -1;
            isAdultSelectItemKeep = false;
        }

        public void ClearItems()
        {
            list.Clear();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize(string option = null)
        {
            // Set before building the view so other code can reach this menu through the static
            // field.
            instance = this;

            PurchaseHistoryList();
        }

        public override void Open()
        {
            base.Open();

            // Reapplies the stored selection each time the menu opens, since the view may have
            // been rebuilt while closed.
            mView.ItemActiveSelect(selectItem);
        }
        public override void Close()
        {
            // Unity cannot start a coroutine on an inactive object, so an already hidden menu is
            // left as it is.
            if (gameObject.activeSelf)
            {
                StartCoroutine(CloseAsync());
            }
        }
        /// <summary>
        /// メニューを閉じる:アニメーション付き
        /// </summary>
        private IEnumerator CloseAsync()
        {
            if (popupAnimator != null)
            {
                popupAnimator.Play("MenuWindow_PopUp_Close");

                AnimatorStateInfo anim;
                // Polls once per frame until the close clip's normalized time reaches 1, so the
                // base close runs only after the animation has played through.
                do
                {
                    yield return null;
                    anim = popupAnimator.GetCurrentAnimatorStateInfo(0);
                } while (anim.normalizedTime < 1f);
            }
            
            base.Close();

            yield return null;
        }

        private void OnIconClick(PurchaseHistoryScrollData data)
        {
            var emoteManager = UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager;
            // Clicks are ignored while the avatar is in any emote or loop state, so the hand
            // parameter below is not changed mid-animation.
            if (emoteManager.animationManager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType.Emote) ||
                emoteManager.animationManager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType.LoopEmote) ||
                emoteManager.animationManager.IsCurrentState(Delta.Avatar.AnimationManager.AnimationType.EmoteWait) ||
                emoteManager.animationManager.IsCurrentState(Avatar.AnimationManager.AnimationType.loop_get1) ||
                emoteManager.animationManager.IsCurrentState(Avatar.AnimationManager.AnimationType.loop_get2) ||
                emoteManager.animationManager.IsCurrentState(Avatar.AnimationManager.AnimationType.loop_read))
            {
                return;
            }

            // The synced hand flag is true only while some item is selected.
            UserInfoManager.Instance.SetAnimationParameterSync(MoveManager.Instance.HandParam, selectItem != -1);

            _ = Delta.VtClient.Gimmick.IW_BridgeGimmick.instance;
        }

        /// <summary>
        /// アイテムリスト
        /// </summary>
        private void PurchaseHistoryList()
        {
            //リストの再構築
            mView.Initialize(list, -1, Delta.Ui.PurchaseHistoryScrollView.SpecifiedPositionType.FIT);

            mView.OnIconClickFunc = OnIconClick;

            // The menu starts hidden after setup; Open shows it later.
            Close();
        }

        /// <summary>
        /// 購入履歴追加
        /// </summary>
        /// <param name="itemId"></param>
        public void AddItem(int itemId)
        {
            // Duplicate item ids are dropped, so each id appears at most once.
            foreach (var a in list)
            {
                if (a.mMaster.ID == itemId)
                {
                    Debug.Log("既に持ってます");
                    return;
                }
            }

            PurchaseHistoryData data = new PurchaseHistoryData();
            data.ID = itemId;
            // Example: adding items 501 then 502 to an empty list gives them SortNo 0 and 1.
            data.SortNo = list.Count;

            var world = IW_World.GetWorld();
            data.Adult = world.GetAttributeFlag(IW_WorldAttributeFlag.AgeLimit);
            // Empty marks the entry as not yet registered; GetAllItemsInfo fills it in.
            data.item_image_id = string.Empty;
            data.gimmick = ShareContentManager.Instance.curWatchGimmickName;
            list.Add(new PurchaseHistoryScrollData(data));
        }

        public IEnumerator GetAllItemsInfo()
        {
            for (int i = 0; i < list.Count; i++)
            {
                var a = list[i].mMaster;
                // Entries that already have an image id are skipped, so calling this again only
                // retries ones that got no image id.
                if (a.item_image_id == string.Empty)
                {
                    BaseRequestData requestData = new BaseRequestData();
                    requestData.AddField("event_id", UserInfoManager.Instance.eventTicketInfo.eventId.ToString());
                    requestData.AddField("room_id", UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId.ToString());
                    requestData.AddField("item_id", a.ID.ToString());
                    requestData.AddField("sort_no", a.SortNo.ToString());
                    requestData.AddField("is_adult", a.Adult ? 1 : 0);
                    requestData.AddField("gimmick_name", a.gimmick);

                    // Cleared by both the success and error callbacks, so the wait below ends
                    // either way.
                    var execute = true;

                    Debug.Log("data(" + i.ToString() + ").id=" + a.ID.ToString() + "gimmick=" + a.gimmick);
                    WebRequestManager.Instance.StartRequest("/booth/item/add", WebRequestManager.ReceiveType.Json, requestData,
                        () =>
                        {
                            var responseDatas = BoothItemAddContainer.GetResponse(WebRequestManager.Instance.JsonText);
                            if (responseDatas?.__dat != null)
                            {
                                // The wait loop keeps the for loop from advancing, so i still
                                // points at this entry when the reply arrives.
                                list[i].mMaster.item_image_id = responseDatas.__dat.item_image_id;
                            }
                            execute = false;

                            Debug.Log("item_image_id(" + i.ToString() + ")=" + responseDatas?.__dat?.item_image_id);
                        },
                    (int code, ErrorContainer error) =>
                    {
                        Debug.LogError(error.errMsg);
                        execute = false;
                    });

                    // One request at a time: the next entry is sent only after this one has
                    // answered.
                    while (execute)
                    {
                        yield return null;
                    }
                }

            }
            //リストの再構築
            mView.Initialize(list, -1, Delta.Ui.PurchaseHistoryScrollView.SpecifiedPositionType.FIT);
        }

        /// <summary>
        /// Unlike ClearSelectItem, the kept selection survives here.
        /// </summary>
        public void NoneItemSet()
        {
            selectItem = -1;
            isAdultSelectItem = false;

            mView.ItemActiveReset();
        }

        public void ItemActiveSelect(int id)
        {
            mView.ItemActiveSelect(id);
        }
    }
}

/*
 * Manages the fixed set of emote shortcut slots: it fills them from the user's three saved
 * shortcut ids, plays an emote when a slot fires, and sends the slot contents to the server when
 * they differ from the saved ids. The saved ids on the user info are updated only in the request
 * callback, so they stay the reference for the next comparison.
 */
using Delta.Ui.GameMenu;
using Delta.Avatar;
using Delta.Avatar.Emote;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;

namespace Delta.Ui 
{ 
    public class EmoteShortcutController : MonoBehaviour
    {
        [SerializeField] private EmoteShortcut[] mShortcuts;
        public int ShortcutNum => mShortcuts == null? 0 : mShortcuts.Length;

        public void Initialize()
        {
            var shortcut = SingletonMonoBehaviour<UserInfoManager>.getInstance.myEmoteInfo;
            var ids = new int[] { shortcut.shortcut1Id, shortcut.shortcut2Id, shortcut.shortcut3Id };
            // Stays empty unless the project is VRChat, so in that case every slot gets null from
            // Array.Find.
            EmoteData[] ary = new EmoteData[0];
            if (AppConfig.projectId == AppConfig.ProjectId.VRChat)
            {
                ary = EmoteMasterData.Load(EmoteMasterData.DataType.Emote);
            }

            // ids has three entries, so this loop expects at most three serialized slots.
            for (int i = 0; i < mShortcuts.Length; i++)
            {
                var emote = System.Array.Find(ary, (emote) => {
                    return emote.ID == ids[i];
                });
                mShortcuts[i].Initialize(emote, DoEmote);
            }
        }

        /// <summary>
        /// Indexes outside the slot range are ignored.
        /// </summary>
        public void Set(int index, EmoteData emote)
        {
            if (mShortcuts.Length > index && 0 <= index)
            {
                mShortcuts[index].Set(emote);
            }
        }
        
        public void SetAll(EmoteData[] emotes)
        {
            for (int i = 0; i < mShortcuts.Length; i++)
            {
                // Slots past the end of emotes are cleared with null.
                var emote = emotes.Length > i ? emotes[i] : null;
                mShortcuts[i].Set(emote);
            }
        }

        /// <summary>
        /// Plays the emote by its ID on the local user's avatar; the 2f is passed through as given.
        /// </summary>
        public void DoEmote(EmoteData data)
        {
            var avatar = SingletonMonoBehaviour<UserInfoManager>.Instance;
            avatar.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(data.ID, 2f);
        }

        public void DoUpdateAPI()
        {
            var tables = new int[3];
            for (int i = 0; i < mShortcuts.Length; i++)
            {
                // An empty slot is sent as 0.
                tables[i] = mShortcuts[i].Data != null? mShortcuts[i].Data.ID : 0;;
            }

            //基礎データに未記録の内容がある場合APIを叩く
            var shortcut = SingletonMonoBehaviour<UserInfoManager>.getInstance.myEmoteInfo;
            var basedata = new int[] { shortcut.shortcut1Id, shortcut.shortcut2Id, shortcut.shortcut3Id };
            var active = false;
            // A request is only made when at least one slot differs from the saved ids.
            for(int i = 0; i < basedata.Length; i++){
                active |= (tables[i] != basedata[i]);
            }
			if(active){
                var request = EmoteShortcutUpdateContainer.GetRequestData(tables[0],tables[1],tables[2]);

                // ショートカットの更新
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/emote/shortcut/update", WebRequestManager.ReceiveType.Json, request, () =>
                {
                    //成功したらバックアップを更新
                    shortcut.shortcut1Id = tables[0];
                    shortcut.shortcut2Id = tables[1];
                    shortcut.shortcut3Id = tables[2];
                });
            }
        }
    }
}

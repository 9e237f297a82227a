using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The list screens of 004 (worlds, text chat, direct messages, inventory, tickets, purchases, emotes, share
    /// content, network test) driven through their own controllers against the web API and world server stand-ins.
    /// </summary>
    [Collection("engine")]
    public class UiListTests : IDisposable
    {
        readonly WebApiServer.Account me;

        public UiListTests()
        {
            EngineLoop.Reset();
            WebApiServer.Start(0);
            HttpClient.DefaultProxy = new WebProxy(new Uri(WebApiServer.BaseUrl));
            Delta.Network.WebRequest.WebRequestManager.SSLEnabled = false;
            me = new WebApiServer.Account { characterId = 100 + WebApiServer.Accounts.Count, characterUuid = "usr_" + Guid.NewGuid(), accountToken = Guid.NewGuid().ToString("N"), name = "me" };
            WebApiServer.Accounts.Add(me);
            UserInfoManager.Instance.enabled = true;
            EngineLoop.Tick();
            var login = UserInfoManager.Instance.UserInfo.LoginInfo;
            (login.characterId, login.characterUuid, login.accountToken) = (me.characterId, me.characterUuid, me.accountToken);
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/PopUp/PopupManager"));
            ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            Make<MainMenu>("MainMenu");
        }

        public void Dispose()
        {
            WebApiServer.Rooms.RemoveAll(r => r.roomId > 1);
            RoomManager.Reset();
            EngineLoop.Reset();
            WebApiServer.Stop();
        }

        /// <summary>Sets a serialized field as the scene or prefab would.</summary>
        static T Set<T>(T target, string field, object value) where T : Component
        {
            FieldInfo f = null;
            for (var t = target.GetType(); f == null; t = t.BaseType) f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            f.SetValue(target, value);
            return target;
        }

        static T Make<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>().SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>A uGUI button press on a UiColliderButton: pointer down, then the Button's click.</summary>
        static void Click(Component button)
        {
            button.GetComponent<UiColliderButton>().OnPointerDown(null);
            button.GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>A vertical grid of the given view (the scroll view and its cell template as the prefab holds them).</summary>
        static V Grid<V, C>(Transform parent, Action<C> cell) where V : Component where C : Component
        {
            var scroll = Make<ScrollRect>("Grid", parent);
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(600, 600);
            scroll.horizontal = false;
            scroll.content = Make<RectTransform>("Content", scroll.transform);
            var template = Make<RectTransform>("Cell", parent);
            template.gameObject.SetActive(false);
            var c = template.gameObject.AddComponent<C>();
            Set(c, "mRectTransform", template);
            cell(c);
            scroll.gameObject.SetActive(false);
            var view = scroll.gameObject.AddComponent<V>();
            Set(view, "mBasePrefab", template.gameObject);
            Set(view, "mScrollRect", scroll);
            Set(view, "mPadding", new RectOffset());
            Set(view, "mCellSize", new Vector2(100, 100));
            scroll.gameObject.SetActive(true);
            return view;
        }

        static string[] Shown<C>(Component view) where C : Component
        {
            return view.GetComponent<ScrollRect>().content.Cast<Transform>().Select(t => t.name).ToArray();
        }

        [Fact]
        public void WorldsListRoomsLeavingBlockedOwnersOutAndAPickedRoomStartsAJoin()
        {
            WebApiServer.Rooms.Add(new WebApiServer.Room { roomId = 2, roomUuid = "room_0002", roomName = "Cafe", ownerUuid = "usr_blocked" });
            WebApiServer.Rooms.Add(new WebApiServer.Room { roomId = 3, roomUuid = "room_0003", roomName = "Stage", ownerUuid = me.characterUuid });
            UserInfoManager.Instance.UserInfo.BlockUserDic["usr_blocked"] = new CharacterData { characterUuid = "usr_blocked" };

            var worlds = Make<MenuWorlds>("Worlds");
            RoomGridScrollView grid = Grid<RoomGridScrollView, NodeRoom>(worlds.transform, n =>
            {
                Set(n, "roomName", Make<Text>("Name", n.transform));
                Set(n, "joinNum", Make<Text>("Num", n.transform));
                Set(n, "passwordIcon", new GameObject("Password"));
                Set(n, "ticketIcon", new GameObject("Ticket"));
            });
            grid.transform.parent.Find("Cell").gameObject.AddComponent<Image>();
            Set(worlds, "gridScroll", grid);
            Set(worlds, "nodeParent", grid.gameObject);
            Set(worlds, "uis", new[] { Make<UiColliderCallbacker>("Search", worlds.transform), Make<UiColliderCallbacker>("Create", worlds.transform) });
            Set(worlds, "tags", new[] { Make<Toggle>("Event", worlds.transform), Make<Toggle>("World", worlds.transform) }.Select(t => t.gameObject.AddComponent<UiColliderToggleCallbacker>()).ToArray());
            EngineLoop.Tick();

            worlds.Initialize();
            Assert.True(EngineLoop.RunUntil(() => Shown<NodeRoom>(grid).Length == 2, 5));
            Assert.Equal(new[] { "Lobby", "Stage" }, Shown<NodeRoom>(grid));

            grid.GetComponent<ScrollRect>().content.Find("Stage").GetComponent<NodeRoom>().OnSelectCell();
            var detail = (WorldDetail)PopupManager.Instance.GetPopup();
            Assert.Equal(me.characterUuid, detail.transform.Find("CreaterUUID").GetComponent<Text>().text);
            Click(detail.transform.Find("Go"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5));
            ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
            Assert.True(EngineLoop.RunUntil(() => RoomManager.NowRequestJoin(), 5));
            Assert.Equal("room_0003", RoomManager.NextRoomInfo.roomUuid);
        }
    }
}

using System;
using System.Linq;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Delta.Tests.UiListTests;

namespace Delta.Tests
{
    /// <summary>Rooms from the main scene: a room created and entered, password rooms, event rooms, ticket areas and codes.</summary>
    [Collection("engine")]
    public class RoomTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();
        readonly int rooms = WebApiServer.Rooms.Count;

        public RoomTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
            lock (log) log.Clear();
        }

        public void Dispose()
        {
            WebApiServer.Rooms.RemoveRange(rooms, WebApiServer.Rooms.Count - rooms);
            WebApiServer.Tickets.Clear();
            RoomManager.Reset();
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        static RoomTests() { Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) lock (log) log.Add(t + ": " + m + (t == LogType.Exception ? st : "")); }; }
        static string Diag() { lock (log) return "calls: " + string.Join(",", WebApiServer.Received.Select(r => r.Api)) + "\n" + string.Join("\n", log.Distinct().TakeLast(30)); }
        static T Popup<T>() where T : PopupBase => PopupManager.Instance.GetPopup() as T;
        static bool Viewed<T>() where T : PopupBase => Popup<T>() is T p && p.phase == PopupBase.Phase.View;
        static Delta.Avatar.LoginInfomation Login => Delta.Avatar.UserInfoManager.Instance.UserInfo.LoginInfo;
        static bool InRoom(string uuid) => RoomInfoManager.Instance.roomInfo?.roomUuid == uuid && !RoomManager.NowRequestJoin() && !LoadManager.HasInstance && IWClient.Instance.inRoom;

        /// <summary>The main scene logged in and in its default room, the first world's tutorial closed; the worlds page opened by its menu button.</summary>
        static MenuWorlds WorldsPage()
        {
            NetWebTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => InRoom("room_0001"), 30), Diag());
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupTutrial>(), 5), Diag());
            Click(PopupManager.Instance.GetPopup().transform.Find("Close"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() == null, 5), Diag());
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Room);
            return UnityEngine.Object.FindObjectOfType<MenuWorlds>();
        }

        [Fact]
        public void CreateOnTheWorldsPageOpensARoomInThePresetWorldAndEntersIt()
        {
            var page = WorldsPage();
            lock (log) log.Clear();
            Click(page.transform.Find("Create"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreatePopup>() && Popup<RoomCreatePopup>().selectWorldInfo?.binaryCode == WebApiServer.PlainWorldCode, 5), Diag());
            var popup = Popup<RoomCreatePopup>().transform;
            popup.Find("RoomName").GetComponent<InputField>().text = "Party";
            popup.Find("JoinMaxNum").GetComponent<InputField>().text = "99";
            popup.Find("JoinMaxNum").GetComponent<InputField>().onEndEdit.Invoke("99");
            Click(popup.Find("CreatePublic"));

            // The new room, kept with its creator and settings, is entered: the top bar names it.
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Rooms.Count > rooms && InRoom(WebApiServer.Rooms.Last().roomUuid), 30), Diag());
            var room = WebApiServer.Rooms.Last();
            Assert.Equal(("Party", Login.characterUuid, 20, 30), (room.roomName, room.ownerUuid, room.roomJoinMaxNum, room.publicGrade));
            Assert.Equal("Party", MainMenu.Instance.Top.transform.Find("RoomName").GetComponent<Text>().text);
            Assert.Contains((ulong)Login.characterId, WorldServer.Joined(room.roomId));
            // The worlds page lists it.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Room);
            page = UnityEngine.Object.FindObjectOfType<MenuWorlds>();
            Assert.True(EngineLoop.RunUntil(() => page.GetComponentsInChildren<NodeRoom>().Any(n => n.transform.Find("Name").GetComponent<Text>().text == "Party"), 5), Diag());
            lock (log) Assert.False(log.Any(l => l.StartsWith("Exception")), Diag());
        }
    }
}

using System;
using System.Linq;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Delta.Tests.UiListTests;

namespace Delta.Tests
{
    /// <summary>The room screens of 004 (area list, room create) driven through their own controllers against the web API stand-in.</summary>
    [Collection("engine")]
    public class UiRoomTests : IDisposable
    {
        // The setup of the list screens: web API stand-in, logged-in user, popup manager, main menu and word lists.
        readonly UiListTests list = new UiListTests();

        public void Dispose()
        {
            WebApiServer.Worlds.RemoveAll(w => w.binaryId == 55);
            WebApiServer.Presets[1] = WebApiServer.Presets[2] = WebApiServer.PlainWorldCode;
            list.Dispose();
        }

        [Fact]
        public void AreaListViewListsTheRoomsOfRoomListOnceOpened()
        {
            WebApiServer.Rooms.Add(new WebApiServer.Room { roomId = 2, roomUuid = "room_0002", roomName = "Cafe", ownerUuid = "usr_x" });
            // As the app opens a popup: the popup manager loads it and plays its open animation, then its entry lists the rooms.
            var view = (PopupAreaListView)PopupManager.Instance.OpenPopup(UIPrefabPath.AreaListViewPopup);
            view.Initialize();
            var grid = view.GetComponentInChildren<RoomGridScrollView>();
            Assert.Empty(Shown<NodeRoom>(grid));
            Assert.True(EngineLoop.RunUntil(() => Shown<NodeRoom>(grid).Length == 2, 5));
            Assert.Equal(new[] { "Lobby", "Cafe" }, Shown<NodeRoom>(grid));
            Click(view.transform.Find("Cancel"));
            Assert.True(EngineLoop.RunUntil(() => !view, 5));
        }
    
        [Fact]
        public void RoomCreateRefusesAnEmptyNameAndCreatesTheNamedRoomInThePresetWorld()
        {
            // The presets the app's shipped data asset names; the default is its second (id 2).
            WebApiServer.Worlds.Add(new WebApiServer.World { binaryId = 55, binaryCode = "bin_world55", binaryName = "Hall" });
            WebApiServer.Presets[1] = "bin_other";
            WebApiServer.Presets[2] = "bin_world55";

            // The word lists in hand, as long before a user opens the popup.
            Assert.True(EngineLoop.RunUntil(() => Delta.Core.Utility.WordChecker.Verify("Party"), 5));
            // The main menu's game menu, closed as the main scene's start leaves it.
            MainMenu.Instance.GameMenu.gameObject.SetActive(false);
            // As the worlds menu's create button opens it.
            var popup = (RoomCreatePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/RoomCreatePopup", false, false);
            popup.Initialize();
            Assert.True(EngineLoop.RunUntil(() => popup.selectWorldInfo.binaryId == "55" && popup.phase == PopupBase.Phase.View, 5));
            var name = popup.transform.Find("RoomName").GetComponent<InputField>();
            var create = popup.transform.Find("CreatePrivate").GetComponent<Button>();
            Assert.Equal("My room", name.text);
            Assert.True(create.interactable);

            name.text = "";
            Assert.False(create.interactable);
            name.text = "Party";
            Assert.True(create.interactable);
            popup.EasyCreatePrivateRoom();
            Assert.True(EngineLoop.RunUntil(() => !popup, 5));
            var room = Assert.Single(WebApiServer.Rooms, r => r.roomName == "Party");
            Assert.Equal(("bin_world55", list.Me.characterUuid, false), (room.binaryCode, room.ownerUuid, room.needPassword));
        }
    }
}

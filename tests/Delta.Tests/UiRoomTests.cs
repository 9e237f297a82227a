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
            list.Dispose();
        }

        [Fact]
        public void AreaListViewListsTheRoomsOfRoomListOnceOpened()
        {
            WebApiServer.Rooms.Add(new WebApiServer.Room { roomId = 2, roomUuid = "room_0002", roomName = "Cafe", ownerUuid = "usr_x" });
            var view = Make<PopupAreaListView>("AreaList");
            RoomGridScrollView grid = Grid<RoomGridScrollView, NodeRoom>(view.transform, n =>
            {
                Set(n, "roomName", Make<Text>("Name", n.transform));
                Set(n, "joinNum", Make<Text>("Num", n.transform));
                Set(n, "passwordIcon", new GameObject("Password"));
                Set(n, "ticketIcon", new GameObject("Ticket"));
            });
            grid.transform.parent.Find("Cell").gameObject.AddComponent<Image>();
            Set(view, "gridScroll", grid);
            EngineLoop.Tick();

            view.Initialize();
            Assert.Empty(Shown<NodeRoom>(grid));
            // As the popup manager shows a popup: its open animation, then its entry.
            view.OpenAnimation();
            view.StartCoroutine(view.Enter());
            Assert.True(EngineLoop.RunUntil(() => Shown<NodeRoom>(grid).Length == 2, 5));
            Assert.Equal(new[] { "Lobby", "Cafe" }, Shown<NodeRoom>(grid));
        }
    }
}

using System;
using System.Linq;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Ui;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using IwSdk.Component.Gimmick.World;
using Servers;
using UnityEngine;
using Xunit;

namespace Delta.Tests
{
    /// <summary>The purchase history page of 004 driven through its own controller against the web API stand-in.</summary>
    [Collection("engine")]
    public class UiPurchaseTests : IDisposable
    {
        // The setup of the list screens: web API stand-in, logged-in user, popup manager, main menu and word lists.
        readonly UiListTests list = new UiListTests();

        public void Dispose()
        {
            WebApiServer.BoothItems.Clear();
            WebApiServer.BoothHistory.Clear();
            UserInfoManager.Instance.eventTicketInfo = null;
            list.Dispose();
        }

        [Fact]
        public void PurchaseHistoryListsTheItemsTakenAtABoothWithTheImagesBoothItemAddGives()
        {
            WebApiServer.BoothItems.Add(new WebApiServer.BoothItem { itemId = 5, imageUrl = "http://127.0.0.1/5.png", imageId = "img_5" });
            WebApiServer.BoothItems.Add(new WebApiServer.BoothItem { itemId = 9, imageUrl = "http://127.0.0.1/9.png", imageId = "img_9" });
            // In room 1 of event 3, watching a booth's page, with the main menu from its prefab.
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo { eventId = 3 };
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(new RoomInfo { roomId = 1, roomUuid = "room_0001", roomName = "Lobby" }, null);
            new GameObject("World").AddComponent<IW_World>();
            ShareContentManager.Instance.curWatchGimmickName = "Booth";

            // As the bridge does once the world scene is up; the page starts hidden.
            var page = MainMenu.Instance.purchaseHistory;
            page.Initialize();
            Assert.True(EngineLoop.RunUntil(() => !page.gameObject.activeSelf, 5));
            // Items taken at the booth (no caller in the app names this step; the same item twice is kept once),
            // then the page opened and the items sent to the server.
            page.AddItem(9);
            page.AddItem(5);
            page.AddItem(9);
            page.Open();
            page.StartCoroutine(page.GetAllItemsInfo());
            string[] Shown() => page.GetComponentsInChildren<PurchaseHistoryScrollCell>().Select(c => c.data.mMaster.item_image_id).ToArray();
            Assert.True(EngineLoop.RunUntil(() => Shown().SequenceEqual(new[] { "img_9", "img_5" }), 5));
            Assert.Equal(new[] { (9, 0, 3, 1, "Booth"), (5, 1, 3, 1, "Booth") }, WebApiServer.BoothHistory.Select(e => (e.itemId, e.sortNo, e.eventId, e.roomId, e.gimmickName)));
        }
    }
}

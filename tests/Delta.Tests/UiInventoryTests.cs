using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Inventory;
using Delta.Network.Master;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The inventory page of the my-info menu: the items inventory/list/all gives, joined with the item and category
    /// masters, listed and shown in detail.
    /// </summary>
    [Collection("engine")]
    public class UiInventoryTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();
        /// <summary>What a page group logs when asked to open a page it does not hold.</summary>
        readonly System.Collections.Generic.List<string> pageErrors = new System.Collections.Generic.List<string>();
        void OnLog(string message, string stack, LogType type) { if (message.Contains("ERROR OpenCroutine")) pageErrors.Add(message); }

        public UiInventoryTests()
        {
            Application.logMessageReceived += OnLog;
            EngineLoop.Reset();
            Setup.StartTheWebApi();
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            WebApiServer.Inventory.Clear();
            InventoryManager.Instance?.Clear();
            InventoryMasterManager.Instance.CacheClear();
            PageGroup.ClearLog();
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        /// <summary>
        /// A first start of the main scene after the app's start (WebApiTests.LogIn), which logs in, takes the held items
        /// of inventory/list/all into InventoryManager, sets up its menus (the scene's my-info menu with them) and joins its
        /// default room; then the masters in and joined as the main scene does once they are, and the my-info menu opened by
        /// the HUD's my-info button and turned to its item tab.
        /// </summary>
        InventoryScrollCell[] OpenInventory()
        {
            WebApiTests.LogIn();
            string me = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            WebApiServer.Inventory.AddRange(new[]
            {
                new WebApiServer.HeldItem { owner = me, instanceId = 1, mstId = 7 },
                new WebApiServer.HeldItem { owner = me, instanceId = 2, mstId = 9, useStatus = 1 },
                new WebApiServer.HeldItem { owner = me, instanceId = 3, mstId = 7 },
                new WebApiServer.HeldItem { owner = me, instanceId = 4, mstId = 99 },
                new WebApiServer.HeldItem { owner = me, instanceId = 6, mstId = 9 },
                new WebApiServer.HeldItem { owner = "usr_other", instanceId = 5, mstId = 11 },
            });
            Assert.True(EngineLoop.RunUntil(() => InventoryManager.Instance?.InventoryDicData.Count > 0 && UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid == "room_0001", 20));
            Assert.Equal(me, WebApiServer.Received.Single(r => r.Api == "inventory/list/all")["character_uuid"]);

            var masters = MasterDataManager.Instance;
            masters.Init(ApplicationLanguage.Instance.Language);
            string tmp = Application.temporaryCachePath + "/tmp_master/";
            masters.GetMasterData<ItemMaster>().LoadDB(Setup.MasterDb("create table mst_item (item_id integer primary key, item_category integer, item_name text, profile text, icon_name text)",
                "insert into mst_item values (?, ?, ?, ?, ?)", new object[] { 7, 21, "lamp", "A desk lamp", "" }, new object[] { 9, 22, "chair", "A wooden chair", "" },
                new object[] { 11, 21, "vase", "A vase", "" }), 1, 0, tmp);
            masters.GetMasterData<CategoryMaster>().LoadDB(Setup.MasterDb("create table mst_category (mst_category_id integer primary key, category_large_id integer, category_small_id integer, public_grade integer, name text)",
                "insert into mst_category values (?, ?, ?, ?, ?)", new object[] { 21, 5, 1, 2, "Goods：Lamps" }, new object[] { 22, 5, 2, 2, "Goods：Chairs" }), 1, 0, tmp);
            ApplicationLanguage.Instance.SetMasterText(Localizer.Type.Master, masters.GetMasterData<LocalizeMasterTextMaster>());
            InventoryMasterManager.Instance.Initialize();

            // The HUD's my-info button opens the my-info page on its profile tab, showing the account's profile/detail; its
            // item tab button turns it to the items.
            var menu = MenuInstance.Instance;
            UiAccountTests.Click(menu.transform.Find("HUD/MyInfo"));
            Assert.True(EngineLoop.RunUntil(() => menu.MyInfo.gameObject.activeInHierarchy, 5));
            string Shown(string child) => menu.MyInfo.GetComponentInChildren<ProfileContentPage>()?.transform.Find(child).GetComponent<Text>().text;
            Assert.True(EngineLoop.RunUntil(() => Shown("UserID") == me, 5), string.Join("\n", EngineLoop.Errors));
            Assert.Equal(WebApiServer.Accounts.Single(a => a.characterUuid == me).name, Shown("UserName"));
            UiAccountTests.Click(menu.MyInfo.transform.Find("Tabs/MyItemTab"));
            InventoryScrollCell[] Cells() => menu.GetComponentsInChildren<InventoryScrollCell>().OrderBy(c => c.index).ToArray();
            Assert.True(EngineLoop.RunUntil(() => Cells().Length == 3, 5));
            Assert.Empty(pageErrors);
            return Cells();
        }

        [Fact]
        public void InventoryListsTheHeldItemsOfTheApiByTheirMasterNamesUsedOnesFirst()
        {
            var cells = OpenInventory();
            Assert.Equal(new[] { "chair×1", "lamp×2", "chair×1" }, cells.Select(c => c.transform.Find("Info").GetComponent<Text>().text));
        }

        [Fact]
        public void ASelectedUsedItemShowsItsMasterDetailAndCancelGoesBackToTheList()
        {
            var cells = OpenInventory();
            var right = cells[0].GetComponentInParent<InventoryScrollPage>().BelongGroup;
            UiListTests.Click(cells[0]);
            var detail = right.GetPage<InventoryDetailPage>("Detail");
            string Shown(string child) => detail.transform.Find(child).GetComponent<Text>().text;
            Assert.True(EngineLoop.RunUntil(() => Shown("Name") == "chair", 5));
            Assert.Equal(("1", "A wooden chair", "Goods", "Chairs"), (Shown("Possession"), Shown("Profile"), Shown("LargeCategory"), Shown("SmallCategory")));

            UiListTests.Click(detail.transform.Find("Cancel"));
            Assert.True(EngineLoop.RunUntil(() => right.GetCurrent() is InventoryScrollPage && !detail.gameObject.activeSelf, 5));
        }

        [Fact]
        public void ALaterStartOfTheMainSceneCountsTheHeldItemsOnce()
        {
            WebApiTests.LogIn();
            string me = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            WebApiServer.Inventory.AddRange(new[] { new WebApiServer.HeldItem { owner = me, instanceId = 1, mstId = 7 }, new WebApiServer.HeldItem { owner = me, instanceId = 3, mstId = 7 } });
            Assert.True(EngineLoop.RunUntil(() => RoomTests.InRoom("room_0001"), 20), WebApiTests.Diag());
            Assert.Equal(2, InventoryManager.Instance.GetItemCount(7));

            // A later start of the main scene (after going back to the title) takes its inventory step again.
            bool done = false;
            MainScene.Instance.StartCoroutine(Then(InventoryManager.Instance.GetInventoryData(), () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done, 20), WebApiTests.Diag());
            Assert.Equal(2, InventoryManager.Instance.GetItemCount(7));
        }

        static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        [Fact]
        public void AnInventoryListErrorContinuedPastLetsTheMainSceneGoOnToItsMenu()
        {
            // inventory/list/all refused with -19700 (an item that is gone): its error popup's Continue, then the start goes on.
            WebApiServer.Errors["inventory/list/all"] = new WebApiError(-19700, "gone");
            WebApiTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ErrorPopup>() != null, 20), WebApiTests.Diag());
            UiAccountTests.Click(UnityEngine.Object.FindObjectOfType<ErrorPopup>().transform.Find("bg1/Button1"));
            Assert.True(EngineLoop.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.IsInitialized, 20), WebApiTests.Diag());
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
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
    public class UiInvTests : IDisposable
    {
        readonly WebApiServer.Account me;

        public UiInvTests()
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
        }

        public void Dispose()
        {
            WebApiServer.Inventory.Clear();
            InventoryManager.Instance?.Clear();
            InventoryMasterManager.Instance.CacheClear();
            PageGroup.ClearLog();
            EngineLoop.Reset();
            WebApiServer.Stop();
        }

        /// <summary>A master .db as the server serves it: one table and its rows, values as parameters.</summary>
        static byte[] Db(string create, string insert, params object[][] rows)
        {
            string path = Path.Combine(Path.GetTempPath(), "mst-" + Guid.NewGuid().ToString("N") + ".db");
            using (var db = new SQLite.SQLiteConnection(path))
            {
                db.Execute(create);
                foreach (var row in rows) db.Execute(insert, row);
            }
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            return bytes;
        }

        /// <summary>
        /// The masters and the held items as the main scene leaves them (inventory/list/all into InventoryManager, the
        /// inventory master joined), then the my-info menu opened on its item tab by MenuInstance.
        /// </summary>
        MonoBehaviour[] OpenInventory()
        {
            WebApiServer.Inventory.AddRange(new[]
            {
                new WebApiServer.HeldItem { owner = me.characterUuid, instanceId = 1, mstId = 7 },
                new WebApiServer.HeldItem { owner = me.characterUuid, instanceId = 2, mstId = 9, useStatus = 1 },
                new WebApiServer.HeldItem { owner = me.characterUuid, instanceId = 3, mstId = 7 },
                new WebApiServer.HeldItem { owner = me.characterUuid, instanceId = 4, mstId = 99 },
                new WebApiServer.HeldItem { owner = me.characterUuid, instanceId = 6, mstId = 9 },
                new WebApiServer.HeldItem { owner = "usr_other", instanceId = 5, mstId = 11 },
            });
            var masters = MasterDataManager.Instance;
            masters.Init(ApplicationLanguage.Instance.Language);
            string tmp = Application.temporaryCachePath + "/tmp_master/";
            masters.GetMasterData<ItemMaster>().LoadDB(Db("create table mst_item (item_id integer primary key, item_category integer, item_name text, profile text, icon_name text)",
                "insert into mst_item values (?, ?, ?, ?, ?)", new object[] { 7, 21, "lamp", "A desk lamp", "" }, new object[] { 9, 22, "chair", "A wooden chair", "" },
                new object[] { 11, 21, "vase", "A vase", "" }), 1, 0, tmp);
            masters.GetMasterData<CategoryMaster>().LoadDB(Db("create table mst_category (mst_category_id integer primary key, category_large_id integer, category_small_id integer, public_grade integer, name text)",
                "insert into mst_category values (?, ?, ?, ?, ?)", new object[] { 21, 5, 1, 2, "Goods：Lamps" }, new object[] { 22, 5, 2, 2, "Goods：Chairs" }), 1, 0, tmp);
            ApplicationLanguage.Instance.SetMasterText(Localizer.Type.Master, masters.GetMasterData<LocalizeMasterTextMaster>());
            InventoryMasterManager.Instance.Initialize();
            InventoryManager.Initialize();
            bool held = false;
            Delta.Network.WebRequest.WebRequestManager.Instance.StartCoroutine(Then(InventoryManager.Instance.GetInventoryData(), () => held = true));
            Assert.True(EngineLoop.RunUntil(() => held, 5));

            // The menu of the scene: MenuInstance and its control group, which makes the my-info page.
            var menu = new GameObject("MenuInstance");
            menu.SetActive(false);
            var control = UiListTests.Set(UiListTests.Make<MenuControlGroup>("Control", menu.transform), "pageSetting", new PageGroup.Page[0]);
            UiListTests.Set(menu.AddComponent<MenuInstance>(), "menuController", control);
            menu.SetActive(true);
            control.Initialize();
            MenuInstance.Instance.OpenMyInfo(MyInfoGroup.MyInfoType.MyItem);
            InventoryScrollCell[] Cells() => menu.GetComponentsInChildren<InventoryScrollCell>().OrderBy(c => c.index).ToArray();
            Assert.True(EngineLoop.RunUntil(() => Cells().Length == 3, 5));
            return Cells();
        }

        static IEnumerator Then(IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        [Fact]
        public void InventoryListsTheHeldItemsOfTheApiByTheirMasterNamesUsedOnesFirst()
        {
            var cells = OpenInventory();
            Assert.Equal(new[] { "chair×1", "lamp×2", "chair×1" }, cells.Select(c => c.transform.Find("Info").GetComponent<Text>().text));
            Assert.Equal(me.characterUuid, WebApiServer.Received.Single(r => r.Api == "inventory/list/all")["character_uuid"]);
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
    }
}

using System;
using System.Linq;
using Delta.Avatar;
using Delta.EditMode;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Ui.World;
using IwSdk.Component.Area;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The shared content of a room's world gimmicks, through the main scene's own screens: the room's owner in a world
    /// its creator filled with gimmicks (a sealed world bundle the web API stand-in serves, named by the room).
    /// </summary>
    [Collection("engine")]
    public class ContentTests : IDisposable
    {
        readonly Setup.NewRun run = new Setup.NewRun();
        WebApiServer.Room room;

        public ContentTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
        }

        public void Dispose()
        {
            WebApiServer.Rooms.Remove(room);
            WebApiServer.GimmickVoiceChatAreas.Clear();
            RoomManager.Reset();
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        static string Diag() => "calls: " + string.Join(",", WebApiServer.Received.Select(r => r.Api)) + "\n" + string.Join("\n", EngineLoop.Errors.Take(20));

        /// <summary>
        /// Logs in through the title, then enters, through the worlds page, a room of the player's own (room/info names its
        /// creator) whose world holds the given root objects beside its World root (as its scene's roots are written).
        /// </summary>
        void EnterOwnRoom(string roots)
        {
            string code = "bin_" + Guid.NewGuid().ToString("N");
            WebApiServer.Binaries[code] = WebApiServer.SealedBundle(code, 0, "Gimmicks.unity",
                "[{\"name\": \"World\", \"components\": [{\"type\": \"IW_World\"}, {\"type\": \"IW_WorldParameter\"}]}, " + roots + "]");
            NetWebTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupTutrial t && t.phase == PopupBase.Phase.View, 30), Diag());
            UiListTests.Click(PopupManager.Instance.GetPopup().transform.Find("Close"));
            var me = WebApiServer.Accounts.Last();
            room = new WebApiServer.Room { roomId = 40, roomUuid = "room_" + Guid.NewGuid(), roomName = "Hall", binaryCode = code, ownerUuid = me.characterUuid, ownerName = me.name };
            WebApiServer.Rooms.Add(room);
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Room);
            var menu = UnityEngine.Object.FindObjectOfType<MenuWorlds>();
            Assert.True(EngineLoop.RunUntil(() => menu.GetComponentsInChildren<NodeRoom>().Any(c => c.transform.Find("Name").GetComponent<Text>().text == "Hall")), Diag());
            UiListTests.Click(menu.GetComponentsInChildren<NodeRoom>().Single(c => c.transform.Find("Name").GetComponent<Text>().text == "Hall").transform);
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is WorldDetail d && d.phase == PopupBase.Phase.View, 5), Diag());
            UiListTests.Click(PopupManager.Instance.GetPopup().transform.Find("Go"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
            ((Common2ButtonPopup)PopupManager.Instance.GetPopup()).Event1();
            Assert.True(EngineLoop.RunUntil(() => RoomInfoManager.Instance.roomInfo?.roomUuid == room.roomUuid && !RoomManager.NowRequestJoin() && !LoadManager.HasInstance && IWClient.Instance.inRoom, 30), Diag());
        }

        [Fact]
        public void TheOwnerSeesTheGimmickEditButtonAndMarkAndSwitchesAVoiceAreaOff()
        {
            EnterOwnRoom("{\"name\": \"Quiet\", \"components\": [{\"type\": \"UnityEngine.BoxCollider\"}, {\"type\": \"IwSdk.Component.Area.IW_NotSpeakerArea\"}]}");
            var bottom = MainMenu.Instance.Bottom.transform;
            Assert.True(EngineLoop.RunUntil(() => bottom.Find("GimmickEdit").gameObject.activeInHierarchy, 10), Diag());

            // The edit button shows the mark and the edit menu; its voice area list names the world's area, checked (on).
            UiaTests.Click(bottom.Find("GimmickEdit"));
            var mark = MainMenu.Instance.transform.Find("VoiceChatInfoManager/GimmickEditMark");
            Assert.True(mark.gameObject.activeSelf && mark.Find("Icon").gameObject.activeSelf);
            var edit = EditModeManager.Instance.getEditUI.transform;
            Assert.True(edit.gameObject.activeInHierarchy);
            UiaTests.Click(edit.Find("NotSpeakerAreaEditOn"));
            var element = edit.Find("NotSpeakerAreaEdit/Content").GetComponentInChildren<NotSpeakerAreaElement>();
            Assert.Equal("Quiet", element.transform.Find("Area/Name").GetComponent<Text>().text);
            Assert.True(element.getCheckMarkObjActive);

            // Unchecked and sent: the server keeps it off and tells the room, whose area goes off.
            UiaTests.Click(element.transform.Find("CheckBox"));
            UiaTests.Click(edit.Find("SendApplication"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup c && c.phase == PopupBase.Phase.View, 5), Diag());
            UiaTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            var area = UnityEngine.Object.FindObjectsOfType<IW_NotSpeakerArea>(true).Single();
            Assert.True(EngineLoop.RunUntil(() => !area.gameObject.activeSelf, 10), Diag());
            var kept = Assert.Single(WebApiServer.GimmickVoiceChatAreas);
            Assert.Equal(("Quiet", 0, 40), (kept.gimmickName, kept.isEnable, kept.roomId));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupCommonOk, 5), Diag());
        }
    }
}

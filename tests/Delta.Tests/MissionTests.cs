using System;
using System.Linq;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>An event room's missions: a world whose creator placed a mission gimmick, entered through a held ticket's area.</summary>
    [Collection("engine")]
    public class MissionTests : IDisposable
    {
        /// <summary>
        /// Disposed last in Dispose, after the servers are stopped.
        /// </summary>
        readonly Setup.NewRun run = new Setup.NewRun();

        public MissionTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
        }

        public void Dispose()
        {
            // Only the test's own room is removed, while tickets and missions are cleared whole.
            WebApiServer.Rooms.RemoveAll(r => r.roomUuid == "room_0009");
            WebApiServer.Tickets.Clear();
            WebApiServer.Missions.Clear();
            WebApiServer.Binaries.Remove("bin_tour");
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid == "usr_mika");
            Delta.Ui.World.RoomManager.Reset();
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        /// <summary>
        /// Yields null whenever the current popup is not a T, since the cast uses as.
        /// </summary>
        static T Popup<T>() where T : PopupBase => PopupManager.Instance.GetPopup() as T;
        /// <summary>
        /// True only once the current popup is a T in its View phase, not merely present, so waits
        /// end on a window that has been shown.
        /// </summary>
        static bool Viewed<T>() where T : PopupBase => Popup<T>() is T p && p.phase == PopupBase.Phase.View;

        [Fact]
        public void AStampAddsPointsWhichThePointWindowShowsAndItsRuleButtonOpensTheRules()
        {
            // The tour's gimmick: a stamp a second in (3 points to "stamps"), its point window at four seconds.
            WebApiServer.Binaries["bin_tour"] = WebApiServer.SealedBundle("bin_tour", 0, "Tour.unity", @"[{""name"": ""World"", ""components"": [{""type"": ""IW_World""}, {""type"": ""IW_WorldParameter""}]},
                {""name"": ""Tour"", ""components"": [{""type"": ""IW_GimmickBase"", ""fields"": {""gimmickTrigger_"": [""./T1"", ""./T2""]}}], ""children"": [
                 {""name"": ""Mission"", ""components"": [{""type"": ""IW_SaveData"", ""fields"": {""key_"": ""stamps"", ""type_"": 1, ""subKeyData_"": [{""subKey_"": ""s1"", ""caption_"": ""Stamp"", ""maxPoint_"": 10}]}},
                  {""type"": ""IW_SaveRanking"", ""fields"": {""rankingKey_"": ""tour"", ""menuTitle_"": ""Stamp tour"", ""saveData_"": [""./Mission""], ""ruleImage_"": ""Texture/Loading_Thumbnail""}}]},
                 {""name"": ""T1"", ""components"": [{""type"": ""IW_GimmickTrigger_OnTimer"", ""fields"": {""trigger_"": 3, ""action_"": [""./T1/A""], ""interval"": 1}}], ""children"": [{""name"": ""A"", ""components"": [
                  {""type"": ""IW_GimmickAction_SaveDataUpdate"", ""fields"": {""saveData_"": ""./Mission"", ""subKey_"": ""s1"", ""command_"": 1, ""point_"": 3}}]}]},
                 {""name"": ""T2"", ""components"": [{""type"": ""IW_GimmickTrigger_OnTimer"", ""fields"": {""trigger_"": 3, ""action_"": [""./T2/A""], ""interval"": 4}}], ""children"": [{""name"": ""A"", ""components"": [
                  {""type"": ""IW_GimmickAction_SaveDataRanking"", ""fields"": {""rankType_"": 0, ""saveRanking_"": ""./Mission""}}]}]}]}]");
            // The eventId 5 ties the room to the ticket, and both reappear in the stored mission
            // record.
            var hall = new WebApiServer.Room { roomId = 9, roomUuid = "room_0009", roomName = "Tour", binaryCode = "bin_tour", eventId = 5 };
            WebApiServer.Rooms.Add(hall);
            var ticket = new WebApiServer.Ticket { eventId = 5, name = "Tour" };
            ticket.areas.Add(new WebApiServer.Area { roomUuid = hall.roomUuid, name = "Stamps", avatars = { WebApiServer.PlainAvatarCode } });
            // The area's roomUuid is the hall's, so entering it loads bin_tour and starts its
            // timers.
            RoomTests.EnterArea(RoomTests.TicketPage(ticket), hall.roomUuid);

            // The stamp: the stand-in sums the player's points; the window shows them on the mission's line and in all.
            Assert.True(EngineLoop.RunUntil(() => Viewed<GimmickPointWindow>(), 10), RoomTests.Diag());
            // The T1 action adds 3 to subKey s1 of key "stamps", which is why exactly this record
            // is expected.
            var m = Assert.Single(WebApiServer.Missions);
            Assert.Equal(("usr_mika", 5, 9, "stamps", "s1", 3), (m.characterUuid, m.eventId, m.roomId, m.key, m.subKey, m.point));
            var window = Popup<GimmickPointWindow>();
            var line = window.content.GetComponentInChildren<GimmickPointIcon>();
            // With one subKey, 3 points of maxPoint 10 give "3 / 10" both as the total and on the
            // mission's line.
            const string shown = "<color=#3286DC>3</color><color=#104172> / 10</color>";
            Assert.Equal(("Stamp tour", shown, "Stamp", shown), (window.titleText.text, window.pointText.text, line.infoText.text, line.pointText.text));
            // The rule window opens on top, so Viewed now looks for it instead of the point
            // window.
            UiAccountTests.Click(window.ruleButton.transform);
            Assert.True(EngineLoop.RunUntil(() => Viewed<GimmickRuleWindow>(), 5), RoomTests.Diag());
            Assert.Equal("Stamp tour", Popup<GimmickRuleWindow>().titleText.text);
        }
    }
}

/*
 * Drives the game's UI frame by frame through EngineLoop to test room flows end to end against
 * in-process fake web API and world servers. It covers quick and detailed room creation,
 * password-locked and age-limited rooms, the event tab's listing and search, and the ticket flow
 * with its areas, gates, codes and photo camera. Each test reaches its start screen through
 * WorldsPage or TicketPage, then clicks named child objects and waits with EngineLoop.RunUntil,
 * failing with Diag's snapshot. The servers' lists are static and shared, so Dispose removes what
 * a test added, using the room count captured when the instance is built. A static log gathers
 * every non-plain Unity log message so tests can check for exceptions.
 */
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
        /// <summary>
        /// Disposed as the very last step of Dispose, after both servers have stopped.
        /// </summary>
        readonly Setup.NewRun run = new Setup.NewRun();
        /// <summary>
        /// Field initializers run before the constructor body, so this counts the server's rooms
        /// before StartTheWebApi runs. Rooms a test adds later sit past this index: tests compare
        /// against it to spot a new room, and Dispose removes everything from here on.
        /// </summary>
        readonly int rooms = WebApiServer.Rooms.Count;

        public RoomTests()
        {
            // Each test starts from a reset loop with the web API up and an empty log.
            EngineLoop.Reset();
            Setup.StartTheWebApi();
            // Taken under the same lock the log handler uses, as are all other reads and writes of
            // log.
            lock (log) log.Clear();
        }

        public void Dispose()
        {
            // Removes only the tail the test added. For example, with 1 preset room and 2 added
            // rooms this is RemoveRange(1, 2). It needs Count to be at least rooms, so no test may
            // remove a preset room.
            WebApiServer.Rooms.RemoveRange(rooms, WebApiServer.Rooms.Count - rooms);
            WebApiServer.Tickets.Clear();
            WebApiServer.TicketCodes.Clear();
            WebApiServer.EventPeriods.Clear();
            // Binaries the age, gate and detailed-create tests registered under these codes.
            WebApiServer.Binaries.Remove("bin_adult");
            WebApiServer.Binaries.Remove("bin_gate");
            WebApiServer.Binaries.Remove("bin_000055");
            // Accounts that TicketPage and the picker test add; the account used by the other
            // tests is left in place.
            WebApiServer.Accounts.RemoveAll(a => a.characterUuid == "usr_mika" || a.characterUuid == "usr_aki");
            WebApiServer.Friends.Clear();
            RoomManager.Reset();
            EngineLoop.Reset();
            // Set after Reset, because the camera test changes the step to 0.25.
            EngineLoop.TimeStep = 0f;
            // Both servers stop before run is disposed.
            WebApiServer.Stop();
            WorldServer.Stop();
            run.Dispose();
        }

        /// <summary>
        /// Static, so it is shared by every instance. The class's xunit collection runs its tests
        /// one after another, so one test's messages are not mixed with another's unless the log is
        /// left uncleared.
        /// </summary>
        static readonly System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Subscribes once per process in the static constructor. Plain Log messages are dropped;
        /// warnings and errors keep their type prefix, and only exceptions get their stack trace
        /// appended.
        /// </summary>
        static RoomTests() { Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) lock (log) log.Add(t + ": " + m + (t == LogType.Exception ? st : "")); }; }
        /// <summary>
        /// Failure text: the top popup's name, the API name of every request the fake server
        /// received so far, and the last 30 distinct log lines.
        /// </summary>
        internal static string Diag() { lock (log) return "popup: " + PopupManager.Instance?.GetPopup()?.name + " calls: " + string.Join(",", WebApiServer.Received.Select(r => r.Api)) + "\n" + string.Join("\n", log.Distinct().TakeLast(30)); }
        /// <summary>
        /// The current top popup as T, or null if there is none or it is of another type.
        /// </summary>
        static T Popup<T>() where T : PopupBase => PopupManager.Instance.GetPopup() as T;
        /// <summary>
        /// Waiting for the View phase rather than mere presence means clicks only land once the
        /// popup has finished opening.
        /// </summary>
        static bool Viewed<T>() where T : PopupBase => Popup<T>() is T p && p.phase == PopupBase.Phase.View;
        static Delta.Avatar.LoginInfomation Login => Delta.Avatar.UserInfoManager.Instance.UserInfo.LoginInfo;
        /// <summary>
        /// All four must hold together: the room info names this room, no join request is pending,
        /// no loading screen exists, and the realtime client reports being in a room. A uuid that
        /// is already set while the loading screen is still up does not count.
        /// </summary>
        internal static bool InRoom(string uuid) => RoomInfoManager.Instance.roomInfo?.roomUuid == uuid && !RoomManager.NowRequestJoin() && !LoadManager.HasInstance && IWClient.Instance.inRoom;

        /// <summary>The main scene logged in and in its default room, the first world's tutorial closed; the worlds page opened by its menu button.</summary>
        static MenuWorlds WorldsPage()
        {
            // Logs in and waits up to 30 seconds for the default room "room_0001" to be entered.
            WebApiTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => InRoom("room_0001"), 30), Diag());
            // On first entry the tutorial popup appears; it is closed and the test waits for no
            // popup, so later waits on Viewed see only the popups the test opens.
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupTutrial>(), 5), Diag());
            Click(PopupManager.Instance.GetPopup().transform.Find("Close"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() == null, 5), Diag());
            // Opens the game menu's Room page; the page object is then looked up in the scene.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Room);
            return UnityEngine.Object.FindObjectOfType<MenuWorlds>();
        }

        /// <summary>The page's second room (the one a test added) tapped, its detail's Go pressed and confirmed.</summary>
        static void GoToTheSecondRoom(MenuWorlds page)
        {
            // Exactly two nodes are expected: the default room and the room the test added. Node
            // index 1 is therefore the added room.
            Assert.True(EngineLoop.RunUntil(() => page.GetComponentsInChildren<NodeRoom>().Length == 2, 5), Diag());
            Click(page.GetComponentsInChildren<NodeRoom>().Single(n => n.index == 1).transform);
            Assert.True(EngineLoop.RunUntil(() => Viewed<WorldDetail>(), 5), Diag());
            Click(Popup<WorldDetail>().transform.Find("Go"));
            // Pressing Go asks for confirmation, and Button1 of that two-button popup accepts it.
            Assert.True(EngineLoop.RunUntil(() => Viewed<Common2ButtonPopup>(), 5), Diag());
            Click(Popup<Common2ButtonPopup>().transform.Find("Button1"));
        }

        [Fact]
        public void CreateOnTheWorldsPageOpensARoomInThePresetWorldAndEntersIt()
        {
            var page = WorldsPage();
            // Cleared after login so the exception check at the end covers only the create flow.
            lock (log) log.Clear();
            Click(page.transform.Find("Create"));
            // The create popup opens with the server's plain world already selected.
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreatePopup>() && Popup<RoomCreatePopup>().selectWorldInfo?.binaryCode == WebApiServer.PlainWorldCode, 5), Diag());
            var popup = Popup<RoomCreatePopup>().transform;
            // The first of the usual settings picked: its capacity limit (10) bounds the room's.
            Click(popup.Find("OpenFixedPhraseList"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<SelectFixedPhrasePopup>(), 5), Diag());
            // Picks the node whose scroll cell has index 0, because cells may be reused and their
            // order among children is not their list order.
            Click(Popup<SelectFixedPhrasePopup>().GetComponentsInChildren<NodeFixedPhrase>().First(n => n.GetComponentInParent<SelectFixedPhraseGridScrollCell>().index == 0).transform);
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreatePopup>(), 5), Diag());
            popup.Find("RoomName").GetComponent<InputField>().text = "Party";
            // Setting text alone does not fire onEndEdit; invoking it applies the typed 99, which
            // the picked setting then caps.
            popup.Find("JoinMaxNum").GetComponent<InputField>().text = "99";
            popup.Find("JoinMaxNum").GetComponent<InputField>().onEndEdit.Invoke("99");
            Click(popup.Find("CreatePublic"));

            // The new room, kept with its creator and settings, is entered: the top bar names it.
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Rooms.Count > rooms && InRoom(WebApiServer.Rooms.Last().roomUuid), 30), Diag());
            var room = WebApiServer.Rooms.Last();
            // One tuple checks four fields at once: the capacity is 10 rather than the typed 99,
            // and 30 is the grade stored for a public create.
            Assert.Equal(("Party", Login.characterUuid, 10, 30), (room.roomName, room.ownerUuid, room.roomJoinMaxNum, room.publicGrade));
            Assert.Equal("Party", MainMenu.Instance.Top.transform.Find("RoomName").GetComponent<Text>().text);
            // The fake world server's member list for the room's id holds the logged-in character.
            Assert.Contains((ulong)Login.characterId, WorldServer.Joined(room.roomId));
            // The worlds page lists it.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Room);
            // Looked up again after the menu reopens.
            page = UnityEngine.Object.FindObjectOfType<MenuWorlds>();
            Assert.True(EngineLoop.RunUntil(() => page.GetComponentsInChildren<NodeRoom>().Any(n => n.transform.Find("Name").GetComponent<Text>().text == "Party"), 5), Diag());
            // No exception was logged since the log was cleared after login.
            lock (log) Assert.False(log.Any(l => l.StartsWith("Exception")), Diag());
        }

        [Fact]
        public void TheDetailedCreateIsConfirmedWithItsSettingsAndKeepsThePickedWorldPasswordAndGrade()
        {
            var page = WorldsPage();
            // A world the user uploaded (as the SDK's binary/upload keeps it).
            var hall = WebApiServer.Binaries["bin_000055"] = WebApiServer.SealedBundle("bin_000055", 0, "Hall.unity", "[{\"name\": \"World\", \"components\": [{\"type\": \"IW_World\"}, {\"type\": \"IW_WorldParameter\"}]}]");
            // Owned by the logged-in character, so it appears among the user's own worlds.
            hall.characterId = (int)Login.characterId;
            Click(page.transform.Find("Create"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreatePopup>() && Popup<RoomCreatePopup>().selectWorldInfo?.binaryCode == WebApiServer.PlainWorldCode, 5), Diag());
            var popup = Popup<RoomCreatePopup>().transform;
            // The user's own world picked, listed beside the public one.
            Click(popup.Find("SelectWorld"));
            // Two entries are expected: the public plain world and the user's own one.
            Assert.True(EngineLoop.RunUntil(() => Viewed<SelectMyWorldPopup>() && Popup<SelectMyWorldPopup>().GetComponentsInChildren<NodeSelectMyWorld>().Length == 2, 5), Diag());
            Click(Popup<SelectMyWorldPopup>().GetComponentsInChildren<NodeSelectMyWorld>().Single(n => n.transform.Find("Name").GetComponent<Text>().text == "Hall").transform);
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreatePopup>(), 5), Diag());
            popup.Find("RoomName").GetComponent<InputField>().text = "Secret";
            var password = popup.Find("Password").GetComponent<InputField>();
            password.text = "7";
            // Typed as "7"; the confirmation shows it as "0007" and the room stores "0007", so it
            // is padded to four digits.
            password.onEndEdit.Invoke("7");
            // Dropdown index 3 is confirmed as "Friend" and stored as grade 20.
            popup.Find("PublicGrade").GetComponent<Dropdown>().value = 3;
            Click(popup.Find("Create"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreateCheckDetail>(), 5), Diag());
            var check = Popup<RoomCreateCheckDetail>().transform;
            Assert.Equal(("Secret", "0007", "Friend", "Hall"), (check.Find("RoomName").GetComponent<Text>().text, check.Find("Password").GetComponent<Text>().text,
                check.Find("PublicGrade").GetComponent<Text>().text, check.Find("WorldName").GetComponent<Text>().text));
            // The Create button only opens the confirmation; no room exists until Decision is
            // pressed.
            Assert.Equal(rooms, WebApiServer.Rooms.Count);
            Click(check.Find("Decision"));
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Rooms.Count > rooms, 5), Diag());
            var room = WebApiServer.Rooms.Last();
            Assert.Equal(("Secret", "bin_000055", true, "0007", 20), (room.roomName, room.binaryCode, room.needPassword, room.roomPassword, room.publicGrade));
            // The detailed create records a start time, unlike the default in the rooms other
            // tests add.
            Assert.NotEqual("", room.publicStarted);
            // Its creator is taken to it and, the room locked, asked for its password: "0007" as the confirmation showed it (sent as 7) enters.
            Assert.True(EngineLoop.RunUntil(() => Viewed<Common2ButtonPopup>(), 10), Diag());
            Click(Popup<Common2ButtonPopup>().transform.Find("Button1"));
            // Also waits for the loading screen to be gone before typing.
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupCommonInput>() && !LoadManager.HasInstance, 5), Diag());
            Popup<PopupCommonInput>().transform.Find("Input").GetComponent<InputField>().text = "0007";
            Click(Popup<PopupCommonInput>().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => InRoom(room.roomUuid), 30), Diag());
            // Entering fetched the chosen world's binary by its code.
            Assert.Contains(WebApiServer.Received, r => r.Api.EndsWith("/bin_000055"));
        }

        [Fact]
        public void TheCreatesPickersSetItsStartDayGuestAndCategoryWhichItsConfirmationShows()
        {
            // Input on the engine's main thread, as in a frame (xunit would wait for an async void the clicks start).
            System.Threading.SynchronizationContext.SetSynchronizationContext(EngineLoop.Context);
            var page = WorldsPage();
            // A friend account, linked in both directions, so it can be picked as a guest.
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 9300, characterUuid = "usr_aki", name = "Aki" });
            WebApiServer.Friends.UnionWith(new[] { (Login.characterUuid, "usr_aki"), ("usr_aki", Login.characterUuid) });
            Click(page.transform.Find("Create"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreatePopup>() && Popup<RoomCreatePopup>().selectWorldInfo?.binaryCode == WebApiServer.PlainWorldCode, 5), Diag());
            var popup = Popup<RoomCreatePopup>().transform;
            popup.Find("RoomName").GetComponent<InputField>().text = "Fair";
            // Opens a picker with its button, optionally presses the first control (such as a
            // month step), waits until exactly one node matches, and clicks it. It then optionally
            // presses a decision button and waits to be back on the create popup. Returns the
            // picker.
            T Pick<T, N>(string button, Func<N, bool> node, string decision = null, string first = null) where T : PopupBase where N : Component
            {
                Click(popup.Find(button));
                Assert.True(EngineLoop.RunUntil(() => Viewed<T>(), 5), Diag());
                var picker = Popup<T>();
                if (first != null) Click(picker.transform.Find(first));
                // Requiring a count of exactly one means the following Single cannot throw, and
                // duplicate matches fail here with Diag.
                Assert.True(EngineLoop.RunUntil(() => picker.GetComponentsInChildren<N>().Count(node) == 1, 5), Diag());
                Click(picker.GetComponentsInChildren<N>().Single(node).transform);
                if (decision != null) Click(picker.transform.Find(decision));
                Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreatePopup>(), 5), Diag());
                return picker;
            }
            string Text(Component c, string path) => c.transform.Find(path).GetComponent<Text>().text;
            // The start on the calendar: next month's 28th.
            var next = DateTime.Now.AddMonths(1);
            Pick<CalendarPopup, NodeCalendar>("SelectPublicStartTime", n => Text(n, "Day") == "28", first: "MonthLater");
            // A friend as its guest, and a category.
            Pick<SelectGuestUserPopup, NodeSelectGuestUser>("AddGuest", n => Text(n, "Name") == "Aki", "Decision");
            Pick<SelectCategoryPopup, NodeSelectCategory>("SelectCategory", n => Text(n, "Name") == "カテゴリB", "Decision");
            Click(popup.Find("Create"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomCreateCheckDetail>(), 5), Diag());
            var check = Popup<RoomCreateCheckDetail>();
            // Substring(0, 11) keeps the date part: "yyyy年MM月dd日" is 4+1+2+1+2+1 = 11 characters.
            // The guest and category texts each end with a newline.
            Assert.Equal((new DateTime(next.Year, next.Month, 28).ToString("yyyy年MM月dd日"), "Aki\n", "カテゴリB\n"), (Text(check, "PublicStartTime").Substring(0, 11), Text(check, "Guest"), Text(check, "Category")));
            Click(check.transform.Find("Decision"));
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Rooms.Count > rooms, 5), Diag());
            // The create request's public_started_timestamp is read as Unix seconds, turned into a
            // local date and formatted, then compared with next month's 28th.
            Assert.Equal(("Fair", $"{next:yyyy-MM}-28"), (WebApiServer.Rooms.Last().roomName, $"{DateTimeOffset.FromUnixTimeSeconds(long.Parse(WebApiServer.Received.Last(r => r.Api == "room/create")["public_started_timestamp"])).LocalDateTime:yyyy-MM-dd}"));
        }

        [Fact]
        public void ALockedRoomAsksAgainForAWrongPasswordAndTheRightOneEnters()
        {
            // Password rooms are added before WorldsPage, so they fall after the captured count
            // and Dispose removes them.
            var garden = new WebApiServer.Room { roomId = 9, roomUuid = "room_0009", roomName = "Garden", needPassword = true, roomPassword = "1234" };
            WebApiServer.Rooms.Add(garden);
            var page = WorldsPage();
            GoToTheSecondRoom(page);
            // The wrong password is tried first, then the right one; each goes through the same
            // prompt.
            foreach (var password in new[] { "9999", "1234" })
            {
                // Asked once the loading screen of a refused try has faded out.
                Assert.True(EngineLoop.RunUntil(() => Viewed<PopupCommonInput>() && !LoadManager.HasInstance, 5), Diag());
                Popup<PopupCommonInput>().transform.Find("Input").GetComponent<InputField>().text = password;
                Click(Popup<PopupCommonInput>().transform.Find("Button1"));
                // Refused: the locked room's notice, whose first button asks for the password again.
                if (password == "9999")
                {
                    Assert.True(EngineLoop.RunUntil(() => Viewed<Common2ButtonPopup>(), 5), Diag());
                    Click(Popup<Common2ButtonPopup>().transform.Find("Button1"));
                }
            }
            Assert.True(EngineLoop.RunUntil(() => InRoom(garden.roomUuid), 30), Diag());
            // Exactly two room/allow requests for this room were sent, carrying the passwords in
            // the order they were typed.
            Assert.Equal(new[] { "9999", "1234" }, WebApiServer.Received.Where(r => r.Api == "room/allow" && r["room_uuid"] == garden.roomUuid).Select(r => r["room_password"]));
            Assert.Equal("Garden", MainMenu.Instance.Top.transform.Find("RoomName").GetComponent<Text>().text);
        }

        [Fact]
        public void TheOwnerOfALockedRoomFindsItsPasswordFilledInAndEnters()
        {
            var garden = new WebApiServer.Room { roomId = 9, roomUuid = "room_0009", roomName = "Garden", needPassword = true, roomPassword = "1234" };
            WebApiServer.Rooms.Add(garden);
            var page = WorldsPage();
            // Set after login, since Login is only filled in once the user has logged in; the page
            // already lists the room by then.
            garden.ownerUuid = Login.characterUuid;
            GoToTheSecondRoom(page);
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupCommonInput>(), 5), Diag());
            var input = Popup<PopupCommonInput>().transform.Find("Input").GetComponent<InputField>();
            // For its owner the prompt comes filled with the stored password and cannot be edited.
            Assert.Equal(("1234", false), (input.text, input.interactable));
            Click(Popup<PopupCommonInput>().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => InRoom(garden.roomUuid), 30), Diag());
        }

        [Fact]
        public void AnAgeLimitedWorldsRoomIsEnteredOnceTheUserSaysTheyAreOfAge()
        {
            // A world its creator marked for adults only.
            WebApiServer.Binaries["bin_adult"] = WebApiServer.SealedBundle("bin_adult", 0, "Adult.unity", "[{\"name\": \"World\", \"components\": [{\"type\": \"IW_World\", \"fields\": {\"attributeFlag_\": 1}}, {\"type\": \"IW_WorldParameter\"}]}]");
            // Refers to the adults-only bundle by its code.
            var bar = new WebApiServer.Room { roomId = 9, roomUuid = "room_0009", roomName = "Bar", binaryCode = "bin_adult" };
            WebApiServer.Rooms.Add(bar);
            var page = WorldsPage();
            GoToTheSecondRoom(page);
            // Its world loaded, the user is asked their age: OK only once they say they are of age.
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupAgeLimit>(), 30), Diag());
            var age = Popup<PopupAgeLimit>().transform;
            // OK stays disabled until the age toggle is on.
            Assert.False(age.Find("Ok").GetComponent<Button>().interactable);
            age.Find("Age").GetComponent<Toggle>().isOn = true;
            Click(age.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => InRoom(bar.roomUuid), 30), Diag());
            // The answer is saved per user under the key "AgeLimitCheck".
            Assert.True(Delta.SaveData.SaveDataManager.GetBool_UserData(Login.characterUuid, "AgeLimitCheck", false));
        }

        [Fact]
        public void TheEventTabsSearchFindsTheStartedRoomsWhoseNameHoldsTheKeyword()
        {
            // Three rooms are added. Parade's start lies far in the future, and Cafe's name lacks
            // the keyword used later.
            WebApiServer.Rooms.AddRange(new[]
            {
                new WebApiServer.Room { roomId = 11, roomUuid = "room_0011", roomName = "Party" },
                new WebApiServer.Room { roomId = 12, roomUuid = "room_0012", roomName = "Parade", publicStarted = "2999-01-01 00:00:00" },
                new WebApiServer.Room { roomId = 13, roomUuid = "room_0013", roomName = "Cafe" },
            });
            var page = WorldsPage();
            string[] Names() => page.GetComponentsInChildren<NodeRoom>().OrderBy(c => c.index).Select(c => c.transform.Find("Name").GetComponent<Text>().text).ToArray();
            // Four rooms: the default room plus the three added.
            Assert.True(EngineLoop.RunUntil(() => Names().Length == 4, 5), Diag());
            // The Event tab lists the rooms under its category tags.
            UiAccountTests.Click(page.transform.Find("EventTab"));
            // The tab builds 26 tag objects and sends a second room/list request.
            Assert.True(EngineLoop.RunUntil(() => page.transform.Find("Tags").childCount == 26 && WebApiServer.Received.Count(r => r.Api == "room/list") == 2, 5), Diag());
            // Runs extra frames before the search button is pressed.
            EngineLoop.RunFrames(30);
            Click(page.transform.Find("Search"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<RoomSearchPopup>(), 5), Diag());
            var sort = Popup<RoomSearchPopup>().transform;
            sort.Find("Keyword").GetComponent<InputField>().text = "pa";
            // Selects the opened-only filter, which is sent as public_start "1".
            UiAccountTests.Click(sort.Find("EventOpen/Opened"));
            Click(sort.Find("Search"));
            // Only Party is expected among the four rooms; the failure text also lists the names
            // that were shown.
            Assert.True(EngineLoop.RunUntil(() => Names().SequenceEqual(new[] { "Party" }), 5), string.Join(",", Names()) + Diag());
            var call = WebApiServer.Received.Last(r => r.Api == "room/search/event_rooms");
            // Checks the request the fake server received, not only the list the page shows.
            Assert.Equal(("pa", "1"), (call["keyword"], call["public_start"]));
        }

        [Fact]
        public void TheWorldsPageListsAgainOnItsEventTabAfterAListAnsweredNg()
        {
            // Every room/list request answers NG until the errors are cleared.
            WebApiServer.Errors["room/list"] = new WebApiError(0, "try later", "NG");
            var page = WorldsPage();
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Any(r => r.Api == "room/list"), 5), Diag());
            // A few frames pass so the NG answer is handled before the server answers normally
            // again.
            EngineLoop.RunFrames(5);
            WebApiServer.Errors.Clear();
            // The Event tab pressed asks again and lists the rooms.
            UiAccountTests.Click(page.transform.Find("EventTab"));
            // The tab's request is the second room/list request, and the page shows the default
            // room, the only one on the server.
            Assert.True(EngineLoop.RunUntil(() => WebApiServer.Received.Count(r => r.Api == "room/list") == 2 && page.GetComponentsInChildren<NodeRoom>().Length == 1, 5), Diag());
        }

        /// <summary>The ticket flow's main scene as a user logging in by mail reaches it: its ticket page, listing the tickets the user holds.</summary>
        internal static MenuTicket TicketPage(params WebApiServer.Ticket[] held)
        {
            // A mail-login account with the credentials typed below; its character id is 9200, as
            // the gate test's join check expects.
            WebApiServer.Accounts.Add(new WebApiServer.Account { characterId = 9200, characterUuid = "usr_mika", accountToken = "tok", mail = "mika@example.com", password = "secret1", mailValidated = true, name = "Mika" });
            // Each held ticket is given to this account before it is stored.
            foreach (var t in held) t.owner = "usr_mika";
            WebApiServer.Tickets.AddRange(held);
            // Unlike the room tests, the ticket flow starts from the first scene, so the world
            // server is started here.
            WorldServer.Start(0);
            // A ticket build of the project whose avatar list offers an area's avatars.
            Start.Program.RegisterScenes();
            // Replaces the first scene's builder, so its starter runs with the ticket flow type
            // and the project id chosen here.
            UnityEngine.SceneManagement.SceneManager.Scenes[Start.Program.FirstScene] = () =>
            {
                var starter = Start.Program.BuildStartScene();
                (starter.flowType, starter.projectId) = (Delta.Core.Utility.AppConfig.FlowType.Ticket, Delta.Core.Utility.AppConfig.ProjectId.FORUM);
            };
            UnityEngine.SceneManagement.SceneManager.LoadScene(Start.Program.FirstScene);
            // The first scene opens a three-button popup; Button1 is pressed after a few more
            // frames so the popup can settle.
            Assert.True(EngineLoop.RunUntil(() => PopupManager.HasInstance && PopupManager.Instance.GetPopup() is Common3ButtonPopup, 20), Diag());
            EngineLoop.RunFrames(10);
            UiAccountTests.Click(PopupManager.Instance.GetPopup().transform.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(Start.Program.TitleScreenUp, 20), Diag());
            // The title appears, Start is pressed, and the mail login form is filled and sent.
            WebApiTests.PressStartOnTheTitle();
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is PopupLoginAccount p && p.isActiveAndEnabled, 20), Diag());
            var login = PopupManager.Instance.GetPopup().transform;
            login.Find("Mail/Address").GetComponent<InputField>().text = "mika@example.com";
            login.Find("Mail/Password").GetComponent<InputField>().text = "secret1";
            UiAccountTests.Click(login.Find("Mail/Login"));
            // Listed, and the main scene's loading screen gone (a room's join asked while it fades in is dropped).
            Assert.True(EngineLoop.RunUntil(() => MainMenu.Instance?.GameMenu?.menuTicketIns?.isEndInitTicketList_ == true && !LoadManager.HasInstance, 20), Diag());
            return MainMenu.Instance.GameMenu.menuTicketIns;
        }

        /// <summary>On the ticket page, the first held ticket's first area entered as the first avatar it offers (its room's uuid given).</summary>
        internal static void EnterArea(MenuTicket page, string roomUuid)
        {
            // The first ticket cell's Entry opens that ticket's area list.
            UiAccountTests.Click(page.ticketContentInfo.gridScroll.GetComponent<ScrollRect>().content.GetChild(0).Find("Entry"));
            Assert.True(EngineLoop.RunUntil(() => page.isEndInitAreaList_ && page.areaContentInfo.root.activeInHierarchy, 10), Diag());
            // The first area, then Go, then the only avatar offered, then OK, which enters the
            // area's room.
            UiAccountTests.Click(page.areaContentInfo.gridScroll.GetComponent<ScrollRect>().content.GetChild(0));
            Assert.True(EngineLoop.RunUntil(() => Viewed<AreaDetail>(), 5), Diag());
            Click(Popup<AreaDetail>().transform.Find("Go"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupAvatarListView>() && Popup<PopupAvatarListView>().GetComponentsInChildren<NodeAvatar>().Length == 1, 5), Diag());
            var avatars = Popup<PopupAvatarListView>().transform;
            UiAccountTests.Click(avatars.GetComponentInChildren<NodeAvatar>().transform);
            Click(avatars.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => InRoom(roomUuid), 30), Diag());
        }

        [Fact]
        public void AHeldTicketsAreaIsEnteredAsAnAvatarItOffersAndItsWorldsGateLeadsToAnotherEventsArea()
        {
            // The hall's world has a gate its creator set to take a visitor to another event's room every three seconds.
            WebApiServer.Binaries["bin_gate"] = WebApiServer.SealedBundle("bin_gate", 0, "Gate.unity", @"[{""name"": ""World"", ""components"": [{""type"": ""IW_World""}, {""type"": ""IW_WorldParameter""}]},
                {""name"": ""Gate"", ""components"": [{""type"": ""IW_GimmickBase"", ""fields"": {""gimmickTrigger_"": [""./T""]}}], ""children"": [{""name"": ""T"", ""components"": [{""type"": ""IW_GimmickTrigger_OnTimer"",
                 ""fields"": {""trigger_"": 3, ""action_"": [""./T/A""], ""interval"": 3, ""repeat"": true}}], ""children"": [{""name"": ""A"", ""components"": [{""type"": ""IW_GimmickAction_WorldChange"", ""fields"": {""changeWorldKey_"": ""room_0008""}}]}]}]}]");
            var hall = new WebApiServer.Room { roomId = 7, roomUuid = "room_0007", roomName = "Hall", binaryCode = "bin_gate", eventId = 5 };
            var annex = new WebApiServer.Room { roomId = 8, roomUuid = "room_0008", roomName = "Annex", eventId = 6 };
            WebApiServer.Rooms.AddRange(new[] { hall, annex });
            var fair = new WebApiServer.Ticket { eventId = 6, name = "Fair" };
            fair.areas.Add(new WebApiServer.Area { roomUuid = annex.roomUuid, name = "Booths" });
            // A ticket of a set period, to end in an hour; its event's publishing ends in five minutes.
            string Jst(int minutes) => DateTime.UtcNow.AddHours(9).AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm:ss");
            var live = new WebApiServer.Ticket { eventId = 5, name = "Live", periodSetting = 0, startDate = "2000-01-01 00:00:00", endDate = Jst(60) };
            live.areas.Add(new WebApiServer.Area { roomUuid = hall.roomUuid, name = "Stage", description = "The main stage", avatars = { WebApiServer.PlainAvatarCode } });
            // The event's publishing ends five minutes after set-up, well before the ticket's
            // one-hour end.
            WebApiServer.EventPeriods[5] = ("2000-01-01 00:00:00", Jst(5));
            // Tickets are listed in the order given, so child 0 is the hall's ticket.
            var page = TicketPage(live, fair);
            UiAccountTests.Click(page.ticketContentInfo.gridScroll.GetComponent<ScrollRect>().content.GetChild(0).Find("Entry"));
            Assert.True(EngineLoop.RunUntil(() => page.isEndInitAreaList_ && page.areaContentInfo.root.activeInHierarchy, 10), Diag());
            // Only the area of the first ticket is shown.
            Assert.Equal(new[] { "Stage" }, Shown<NodeArea>(page.areaContentInfo.gridScroll));
            UiAccountTests.Click(page.areaContentInfo.gridScroll.GetComponent<ScrollRect>().content.GetChild(0));
            Assert.True(EngineLoop.RunUntil(() => Viewed<AreaDetail>(), 5), Diag());
            var detail = Popup<AreaDetail>().transform;
            // "0/30" reads as no members out of 30.
            Assert.Equal(("Stage", "The main stage", "0/30"), (detail.Find("RoomName").GetComponent<Text>().text, detail.Find("Detail").GetComponent<Text>().text, detail.Find("Member/JoinMember").GetComponent<Text>().text));
            // Go: the area's avatars to pick from; the one picked, the area's room is entered for the ticket's event.
            Click(detail.Find("Go"));
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupAvatarListView>() && Popup<PopupAvatarListView>().GetComponentsInChildren<NodeAvatar>().Length == 1, 5), Diag());
            var avatars = Popup<PopupAvatarListView>().transform;
            UiAccountTests.Click(avatars.GetComponentInChildren<NodeAvatar>().transform);
            Click(avatars.Find("Ok"));
            Assert.True(EngineLoop.RunUntil(() => InRoom(hall.roomUuid), 30), Diag());
            // The join request carries the hall's event id.
            Assert.Equal("5", WebApiServer.Received.Last(r => r.Api == "room/allow")["event_id"]);
            // 9200 is the logging-in account's character id.
            Assert.Contains(9200UL, WorldServer.Joined(hall.roomId));
            // In the room the count down to the event's end shows.
            var countDown = MainMenu.Instance.transform.Find("AttentionManager/Contents/CountDown");
            Assert.True(EngineLoop.RunUntil(() => countDown.gameObject.activeInHierarchy, 5), Diag());
            // The text is formatted with 4, the whole minutes left of the event's five once login
            // and entry have used some time.
            Assert.Equal(string.Format(Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_roomexitcountdown_2_2"), 4), countDown.Find("Text").GetComponent<Text>().text);
            // The top bar shows the area's name, and the avatar picked was sent as the account's
            // avatar.
            Assert.Equal(("Stage", WebApiServer.PlainAvatarCode), (MainMenu.Instance.Top.transform.Find("RoomName").GetComponent<Text>().text, WebApiServer.LastAvatars["usr_mika"].code));
            // The gate shows the other event's ticket the user holds and its area; OK takes the user there for that event.
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupSetWorld>(), 10), Diag());
            var setWorld = Popup<PopupSetWorld>().transform;
            Assert.Equal(("Fair", "Booths"), (setWorld.Find("EventName").GetComponent<Text>().text, setWorld.Find("AreaName").GetComponent<Text>().text));
            Click(setWorld.Find("Button1"));
            Assert.True(EngineLoop.RunUntil(() => InRoom(annex.roomUuid), 30), Diag());
            // The second join carries the annex's event id, 6.
            Assert.Equal("6", WebApiServer.Received.Last(r => r.Api == "room/allow")["event_id"]);
        }

        [Fact]
        public void ATicketGivingOnlyItsEndIsListedWithItsEntry()
        {
            // A ticket whose period sets only its end: no start date.
            var page = TicketPage(new WebApiServer.Ticket { eventId = 5, name = "Live", periodSetting = 1, endDate = "2999-01-01 12:00:00" });
            var cell = page.ticketContentInfo.gridScroll.GetComponent<ScrollRect>().content.GetChild(0);
            // The cell's Entry button is both shown and enabled.
            Assert.True(cell.Find("Entry").gameObject.activeSelf && cell.Find("Entry").GetComponent<Button>().interactable, Diag());
        }

        [Fact]
        public void ATicketCodeLinksItsTicketToTheUserAndAnUnknownCodeIsRefused()
        {
            // The code is stored without a hyphen; the second attempt below types it with one and
            // is expected to link the ticket.
            WebApiServer.TicketCodes["LIVE2026"] = new WebApiServer.TicketCode { ticket = new WebApiServer.Ticket { eventId = 5, name = "Live", startDate = "2999-01-01 10:00:00", endDate = "2999-01-01 12:00:00" } };
            var page = TicketPage();
            // The unknown code is tried first, then the real one; the loop leaves after the real
            // one is sent.
            foreach (var code in new[] { "NOPE", "LIVE-2026" })
            {
                Click(MainMenu.Instance.GameMenu.transform.Find("MenuList/LinkTicketCode"));
                Assert.True(EngineLoop.RunUntil(() => Viewed<PopupInputTicketCode>(), 5), Diag());
                Popup<PopupInputTicketCode>().transform.Find("Input").GetComponent<InputField>().text = code;
                UiAccountTests.Click(Popup<PopupInputTicketCode>().transform.Find("Button1"));
                // The success notice for the real code is checked after the loop.
                if (code != "NOPE") break;
                // The unknown code's notice.
                Assert.True(EngineLoop.RunUntil(() => Viewed<PopupCommonOk>(), 5), Diag());
                Assert.Equal(Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_error_2"), Popup<PopupCommonOk>().transform.Find("Body").GetComponent<Text>().text);
                var notice = Popup<PopupCommonOk>();
                UiAccountTests.Click(notice.transform.Find("Ok"));
                // A destroyed Unity object compares equal to null, so this waits for the notice to
                // be gone.
                Assert.True(EngineLoop.RunUntil(() => notice == null, 5), Diag());
            }
            // The code's ticket, its event not yet begun, is the user's now: the ticket page lists it (from ticket/bought_list) and a notice tells its time.
            Assert.True(EngineLoop.RunUntil(() => Viewed<PopupCommonOk>() && Shown<NodeTicket>(page.ticketContentInfo.gridScroll).SequenceEqual(new[] { "Live" }), 10), Diag());
            Assert.Equal(Delta.Core.Language.ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_register_ticket_code_4"), Popup<PopupCommonOk>().transform.Find("Body").GetComponent<Text>().text);
            // The fake server records which user linked the code.
            Assert.Equal("usr_mika", WebApiServer.TicketCodes["LIVE2026"].linkedBy);
        }

        [Fact]
        public void AnAreaWhoseTicketAllowsTheCameraTakesAPhotoOnTheHudsCameraButtonAndItsExitBringsTheHudBack()
        {
            // A desktop with a videos folder, which the photo save asks for.
            var videos = System.IO.Directory.CreateTempSubdirectory("videos-").FullName;
            Environment.SetEnvironmentVariable("XDG_VIDEOS_DIR", videos);
            var hall = new WebApiServer.Room { roomId = 7, roomUuid = "room_0007", roomName = "Hall", eventId = 5 };
            WebApiServer.Rooms.Add(hall);
            var live = new WebApiServer.Ticket { eventId = 5, name = "Live" };
            live.areas.Add(new WebApiServer.Area { roomUuid = hall.roomUuid, name = "Stage", avatars = { WebApiServer.PlainAvatarCode }, isScreenShotCameraEnabled = true });
            // The area allows the screenshot camera, which makes the HUD's camera button appear.
            EnterArea(TicketPage(live), hall.roomUuid);
            var bottom = MainMenu.Instance.Bottom.gameObject;
            var camera = bottom.transform.Find("Camera");
            Assert.True(EngineLoop.RunUntil(() => camera.gameObject.activeInHierarchy, 10), Diag());

            // The camera button: photo mode, the HUD hidden, the camera UI shown.
            int errors = EngineLoop.Errors.Count;
            UiAccountTests.Click(camera);
            EngineLoop.RunFrames(2);
            var ui = CameraUIManager.Instance.transform;
            Assert.IsType<Delta.Device.PhotoCameraMode>(Delta.Device.CameraModeManager.Instance.CurrentCameraModeInstance);
            // The bottom HUD is hidden while photo mode is on.
            Assert.False(bottom.activeInHierarchy);
            Assert.True(ui.Find("Panel/Offset/Shutter").gameObject.activeInHierarchy);

            // The timer set to three seconds, then the shutter (frames of a quarter second): the preview shows the picture
            // once they have passed.
            EngineLoop.TimeStep = 0.25f;
            EngineLoop.RunFrames(1);
            UiAccountTests.Click(ui.Find("Panel/Offset/ButtonList/Timer"));
            // One press of Timer sets it to three seconds.
            Assert.Equal("3", ui.Find("Panel/Offset/TimerSec/Sec").GetComponent<Text>().text);
            UiAccountTests.Click(ui.Find("Panel/Offset/Shutter"));
            float pressed = Time.time;
            var preview = ui.Find("Panel/PhotoPreview/Window");
            Assert.True(EngineLoop.RunUntil(() => preview.gameObject.activeSelf, 10), Diag());
            // Time since the press is at least 2.75 s: three seconds less one 0.25 s frame.
            Assert.True(Time.time - pressed >= 2.75f);
            var photo = (Texture2D)preview.Find("Image").GetComponent<RawImage>().texture;
            // The captured picture is 1280 by 720.
            Assert.Equal((1280, 720), (photo.width, photo.height));

            // As the preview ends the photo is saved, a PNG of the picture, in the app's photo folder.
            var save = Delta.Utility.PhotoSave.Instance;
            // The path is rebuilt from the save's folder and file name, which is null until a
            // photo has been saved.
            string File() => System.IO.Path.Combine(save.saveDir, save.FileName);
            // The file exists only after the preview has closed.
            Assert.True(EngineLoop.RunUntil(() => !preview.gameObject.activeSelf && save.FileName != null && System.IO.File.Exists(File()), 10), Diag());
            // LoadImage replaces the 2 by 2 placeholder size with the PNG's own size.
            var png = new Texture2D(2, 2);
            Assert.True(png.LoadImage(System.IO.File.ReadAllBytes(File())));
            Assert.Equal((1280, 720), (png.width, png.height));
            // The file, the variable and the folder are removed here, while the folder is known to
            // hold only this one file.
            System.IO.File.Delete(File());
            Environment.SetEnvironmentVariable("XDG_VIDEOS_DIR", null);
            System.IO.Directory.Delete(videos);

            // The camera UI's exit: the normal camera and the HUD again.
            UiAccountTests.Click(ui.Find("Panel/Offset/ButtonList/Close"));
            // Two frames let the mode switch back.
            EngineLoop.RunFrames(2);
            Assert.IsType<Delta.Device.NormalCameraMode>(Delta.Device.CameraModeManager.Instance.CurrentCameraModeInstance);
            Assert.True(bottom.activeInHierarchy);
            Assert.False(ui.Find("Panel/Offset/Shutter").gameObject.activeInHierarchy);
            // Nothing was logged as an error after the snapshot taken before the camera button was
            // pressed.
            Assert.Empty(EngineLoop.Errors.Skip(errors));
        }
    }
}

/*
 * Draws an immediate-mode button panel that drives a dummy client: buttons start the web and
 * server logins on DummyAccountLogin and toggle startLogin, and Update raises mrsConnectFlag once
 * startLogin is set and the login object reports loginFlag. The same panel picks the DummyTest
 * mode, shows FPS and the ping statistics, and feeds a typed speed into DummyTest. A second panel,
 * drawn only when room data exists, lists the rooms behind a "Default" entry and exposes the
 * chosen index as selectRoom. Other components read mrsConnectFlag and selectRoom; this class only
 * writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.DummyClient
{
    public class DummyGUI : MonoBehaviour
    {
        /// <summary>
        /// Set by the login button and cleared by the disconnect button; Update only raises
        /// mrsConnectFlag while this is true.
        /// </summary>
        public bool startLogin;

        [SerializeField]
        private DummyTest dummyTest = null;
        [SerializeField]
        private DummyAccountLogin loginIndo = null;

        /// <summary>
        /// One label per DummyMode in declaration order; the grid index is cast straight back to
        /// DummyMode, so button i selects the enum value i.
        /// </summary>
        string[] selStrings = Enum.GetValues(typeof(DummyTest.DummyMode)).Cast<DummyTest.DummyMode>().Select(e => e.ToString()).ToArray();

        Vector2 scrollViewVector = new Vector2();
        List<string> rooms = new List<string>();
        string speedStr = "0";

        /// <summary>
        /// Raised in Update after login; the disconnect button clears it only when DummyTest
        /// reports inRoom.
        /// </summary>
        public bool mrsConnectFlag { get; private set; } = false;
        /// <summary>
        /// Index into the rebuilt rooms list, where 0 is "Default", so roomList entry i is index i
        /// + 1.
        /// </summary>
        public int selectRoom { get; private set; } = 0;

        /// <summary>
        /// Polls every frame instead of reacting to a callback, so the flag rises on the first
        /// frame after both conditions hold.
        /// </summary>
        void Update()
        {
            if (startLogin &&
                loginIndo.loginFlag)
            {
                mrsConnectFlag = true;
            }
        }

        void OnGUI()
        {
            {
                // Screen.width / 3 is integer division before the float conversion, e.g. 1920
                // gives 640 and the group starts at x 690, just right of the settings panel that
                // DummyJsonData draws at x 10 with the same width.
                float width = Screen.width / 3;
                float height = 355;
                float btnPosX = width + 50;
                float btnPosY = 10;

                // GUI全体の範囲を確保する
                GUI.BeginGroup(new Rect(btnPosX, 10, width, height));

                // GUIの全体の外観を作る
                GUI.Box(new Rect(0, 0, width, height), "");
                // Rows advance 40 px after buttons and 30 px after grid and labels: 50, 90, 130
                // for the buttons, 170 for the mode grid, 200 to 290 for labels, and the speed
                // field at 320, ending at 350 inside the fixed 355 height.
                GUI.Box(new Rect(10, btnPosY, width - 20, 30), "ボタン集");
                btnPosY += 40;

                // Webサーバー接続
                if (GUI.Button(new Rect(10, btnPosY, width - 20, 30), "Webサーバー接続"))
                {
                    loginIndo.WebLogin();
                }
                btnPosY += 40;

                // サーバーにログイン
                if (GUI.Button(new Rect(10, btnPosY, width - 20, 30), "サーバーにログイン"))
                {
                    // Unity's object bool check makes login a no-op unless both references are
                    // assigned in the inspector.
                    if (dummyTest && loginIndo)
                    {
                        loginIndo.ServerLogin();
                        startLogin = true;
                    }
                }
                btnPosY += 40;

                // サーバー切断
                if (GUI.Button(new Rect(10, btnPosY, width - 20, 30), "サーバー切断"))
                {
                    // Disconnecting here only clears the flags this component exposes.
                    if (dummyTest)
                    {
                        startLogin = false;

                        if (dummyTest.inRoom)
                        {
                            mrsConnectFlag = false;
                        }
                    }
                }
                btnPosY += 40;

                // Dummyモード選択
                dummyTest.Mode = (DummyTest.DummyMode)GUI.SelectionGrid
                    (new Rect(10, btnPosY, width - 20, 30), (int)dummyTest.Mode, selStrings, selStrings.Length);
                btnPosY += 30;

                // Label 現在のFPS
                GUI.Label(new Rect(10, btnPosY, width - 20, 30), "FPS: " + dummyTest.FPS);
                btnPosY += 30;

                // Lebel 最大Ping
                GUI.Label(new Rect(10, btnPosY, width - 20, 30), "Max Ping: " + IWDummyClient.MaxPing);
                btnPosY += 30;

                // Label 平均ping
                GUI.Label(new Rect(10, btnPosY, width - 20, 30), "Avg Ping: " + IWDummyClient.AvgPing);
                btnPosY += 30;

                // Label Speed
                GUI.Label(new Rect(10, btnPosY, width - 20, 30), "Speed: ");
                btnPosY += 30;

                // TextField 速度
                speedStr = GUI.TextField(new Rect(10, btnPosY, width - 20, 30), speedStr);

                //入力された文字列をfloatに変換
                if (float.TryParse(speedStr, out float value))
                {
                    dummyTest.Speed = value;
                }

                // GUI全体の範囲を終了する
                GUI.EndGroup();
            }

            {
                // The room panel appears only when room data is present and holds at least one
                // room.
                if (loginIndo.roomData != null &&
                    loginIndo.roomData.roomList.Length > 0)
                {
                    // Width is a fifth of the screen, placed 50 px past two thirds of it, e.g.
                    // 1920 gives width 384 at x 1330.
                    float width = Screen.width / 5;
                    float height = 355;
                    float btnPosX = (Screen.width * 2 / 3) + 50;
                    float btnPosY = 10;

                    // GUI全体の範囲を確保する
                    GUI.BeginGroup(new Rect(btnPosX, 10, width, height));

                    // GUIの全体の外観を作る
                    GUI.Box(new Rect(0, 0, width, height), "");
                    GUI.Box(new Rect(10, 10, width - 20, 20), "World");

                    // Rebuilt on every GUI event so the list always matches the current roomList.
                    rooms.Clear();
                    rooms.Add("Default");
                    rooms.AddRange(loginIndo.roomData.roomList.Select(r => r.roomName));
                    // 30 px per row, e.g. three rooms plus "Default" give 120 px; the scroll bar
                    // only matters once this exceeds the 305 px view height.
                    int GridHeight = 30 * rooms.Count;

                    scrollViewVector = GUI.BeginScrollView(
                        new Rect(10, 40, width - 20, height - 50), scrollViewVector,
                        new Rect(0, 0, width - 40, GridHeight));

                    // One column, so each room takes its own row.
                    selectRoom = GUI.SelectionGrid
                        (new Rect(0, 0, width - 50, GridHeight), selectRoom, rooms.ToArray(), 1);

                    GUI.EndScrollView();

                    // GUI全体の範囲を終了する
                    GUI.EndGroup();
                }
            }
        }
    }
}

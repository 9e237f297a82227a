using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.VtClient;
using Paroxe.PdfRenderer;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// The share-content screens of 004 (the PDF viewer of a shared document, the share picker, the camera setup) and the emote page,
    /// driven through their own controllers.
    /// </summary>
    [Collection("engine")]
    public class UiShareTests : IDisposable
    {
        public UiShareTests()
        {
            EngineLoop.Reset();
            Setup.StartTheWebApi();
            UserInfoManager.Instance.enabled = true;
            EngineLoop.Tick();
            Setup.PopupsAndThumbnails();
            EngineLoop.RunFrames(2);
        }

        public void Dispose()
        {
            WebApiServer.Emotes.Clear();
            WebApiServer.EmoteShortcuts.Clear();
            (Delta.Network.Container.EmoteList.once, Delta.Network.Container.EmoteList.jsonData) = (false, "");
            EngineLoop.Reset();
            WebApiServer.Stop();
            WorldServer.Stop();
        }

        /// <summary>A PDF of the given number of empty 200x100 pages (each WIDENING wider than the one before), with its cross-reference table.</summary>
        internal static byte[] Pdf(int pages, int widening = 0)
        {
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(3, pages).Select(i => i + " 0 R")) + "] /Count " + pages + " >>" };
            objects.AddRange(Enumerable.Range(0, pages).Select(i => "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + (200 + i * widening) + " 100] >>"));
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        [Fact]
        public void ShareContentShowsAPdfWithItsPageCountAndThePickerOpensTheCameraSetupHoldingMovementWhileUp()
        {
            // The share picker a desktop sender gets: both kinds of content offered, movement held while it is up; the live
            // camera opens the camera setup, whose OK waits for a working camera (none is attached) and whose cancel closes it.
            ImageDistribution.ImageDistributionServiceManager.Instance.PlayShareWebCamSender(new GameObject("Viewing"), 500);
            var picker = (SelectShareContentPopup)PopupManager.Instance.GetPopup();
            Assert.Equal(new[] { "ライブカメラの開始 (β)", "画面共有の開始 (β)" }, new[] { "Button1", "Button2" }.Select(b => picker.transform.Find(b + "/Text").GetComponent<Text>().text));
            Assert.True(MoveController.Instance.EnableControlStacker.Contains("SelectShareContentPopup"));
            Assert.True(EngineLoop.RunUntil(() => picker.phase == PopupBase.Phase.View, 5));
            UiListTests.Click(picker.transform.Find("Button1"));
            Assert.False(MoveController.Instance.EnableControlStacker.Contains("SelectShareContentPopup"));
            Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.GetPopup() is SetupShareCameraPopup s && s.phase == PopupBase.Phase.View, 5));
            var camera = (SetupShareCameraPopup)PopupManager.Instance.GetPopup();
            Assert.False(camera.transform.Find("Button1").GetComponent<Button>().interactable);
            Assert.True(MoveController.Instance.EnableControlStacker.Contains("SetupShareCameraPopup"));
            UiListTests.Click(camera.transform.Find("Button2"));
            Assert.False(MoveController.Instance.EnableControlStacker.Contains("SetupShareCameraPopup"));
            Assert.True(EngineLoop.RunUntil(() => !camera, 5));
            EngineLoop.RunFrames(2);    // the popup group's close ends the frame after

            // A document of the world's PDF bank, opened full screen as the bridge does for a general viewer.
            SingletonMonoBehaviour<IW_Bridge>.Instance.Initialize();
            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfEmbededList.Add(new Delta.VtClient.Gimmick.IW_BridgeGimmick.BuildedPDF { bytes_ = Pdf(2) });
            var document = new PDFDocument(SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfEmbededList[0].bytes_);
            ShareContentManager.Instance.CreateShareContentPopup(new ShareContentManager.ContentParam(ShareContentManager.ContentType.Pdf, PdfContentViewer.uiType.General,
                new PdfContentViewer.PdfParam(document, 0, 0), new PdfContentViewer.ScreenParam(Vector2.zero, 1f), new PdfContentViewer.RayPointerParam(Vector2.zero)));
            var popup = (ShareContentPopup)PopupManager.Instance.GetPopup();
            Text Shown(string name) => popup.transform.Find("Pdf/Menu/" + name).GetComponent<Text>();
            Assert.Equal("2", Shown("MaxPage").text);
            Assert.Equal("1", Shown("CurPage").text);
            Assert.False(popup.transform.Find("Pdf/Menu/ShareStart").gameObject.activeSelf);
            Assert.Equal(200f / 100f, popup.transform.Find("Pdf/Screen").GetComponent<Image>().sprite.rect.width / 1024f);
            popup.PdfContentViewer.OnClickedNext();
            Assert.Equal("2", Shown("CurPage").text);
            popup.PdfContentViewer.OnClickedNext();
            Assert.Equal("1", Shown("CurPage").text);
            Assert.True(MoveController.Instance.EnableControlStacker.Contains("ShareContentsPopup"));
            Assert.True(EngineLoop.RunUntil(() => popup.phase == PopupBase.Phase.View, 5));
            popup.PdfContentViewer.OnClickedClose();
            Assert.False(MoveController.Instance.EnableControlStacker.Contains("ShareContentsPopup"));
            Assert.True(EngineLoop.RunUntil(() => !popup, 5));
        }
        /// <summary>The emote master as served: one row per emote, no icon (nothing to load from a bundle).</summary>
        static byte[] EmoteDb(params (int id, string name, int sort)[] emotes)
        {
            return Setup.MasterDb("create table mst_emote (emote_id integer primary key, name text, icon_name text, asset_bundle_name text, sort_no integer)",
                "insert into mst_emote (emote_id, name, icon_name, asset_bundle_name, sort_no) values (?, ?, '', ?, ?)", emotes.Select(e => new object[] { e.id, e.name, "emote_" + e.id, e.sort }).ToArray());
        }

        [Fact]
        public void EmotesListTheHeldEmotesOfTheMasterWithTheShortcutOnesFirst()
        {
            // The main scene after the app's start, logged in, its menu up; its emote page waits for the emote master.
            using var run = new Setup.NewRun();
            EngineLoop.Reset();     // none of this class's own setup: the app makes its objects
            WebApiTests.LogIn();
            Assert.True(EngineLoop.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.IsInitialized, 20));
            string me = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            WebApiServer.Emotes.AddRange(new[] { 1, 2, 10001 }.Select(id => new WebApiServer.HeldEmote { owner = me, emoteId = id }));
            WebApiServer.Emotes.Add(new WebApiServer.HeldEmote { owner = "usr_other", emoteId = 3 });
            WebApiServer.EmoteShortcuts[me] = new[] { 2, 0, 0 };
            // The emote master in (the served ones do not decode with this source's placeholder key), as the main scene takes it.
            var masters = Delta.Network.Master.MasterDataManager.Instance;
            masters.GetMasterData<Delta.Network.Master.EmoteMaster>().LoadDB(EmoteDb((1, "wave", 1), (2, "bow", 2), (3, "clap", 3), (10001, "hello", 4)), 1, 0, Application.temporaryCachePath + "/tmp_master/");
            Delta.Avatar.Emote.EmoteMasterData.Initialize();
            var emotes = MainMenu.Instance.Emote;
            Assert.True(EngineLoop.RunUntil(() => !emotes.gameObject.activeSelf, 5));

            // The footer's emote button opens the page: the held emotes of the master, the shortcut one first.
            var menu = MainMenu.Instance.transform;
            UiListTests.Click(menu.Find("HUDBottom/Emote"));
            Assert.True(emotes.gameObject.activeSelf);
            EngineLoop.RunFrames(1);    // the cells its open's relayout replaced are gone at the frame's end
            var grid = menu.Find("Emote/Window/Grid");
            string[] Listed() => grid.GetComponent<ScrollRect>().content.Cast<Transform>().Select(t => t.Find("Name").GetComponent<Text>().text).ToArray();
            Assert.Equal(new[] { "bow", "wave" }, Listed());
            Assert.Equal(new[] { "wave", "bow" }, emotes.emoteDatas.Select(e => e.Name));
        }
    }
}

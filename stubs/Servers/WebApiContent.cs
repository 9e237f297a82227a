// Stands in for the game web API's endpoints by which a room's owner or staff change the contents of the room's world
// gimmicks: whether the caller may edit a gimmick (gimmick_content/permission: the room's owner may), a thumbnail
// gimmick's content set (gimmick_content/upload, multipart: its type, URL, files and thumbnail image; a movie also
// becomes the room's video monitor of that name, WebApiVideo.cs) or cleared (gimmick_content/reset), the files served
// back (res/gimmick_content/download/{thumbnail/1,pdf,image}/PATH), a room's PDF share (gimmick_content/share_pdf/start,
// stop, status: one a room; another player's start is refused while one holds), a camera or screen shared on a monitor
// gimmick (gimmick_content/share_camera/play, stop, status) and the synced page of a PDF gimmick (gimmick_content/pdf_page/regist, reset), and the voice chat (no-speaker) areas switched on
// or off (gimmick_content/voice_chat/update). Each change is kept for the room's gimmick content list (WebApiJoin.cs)
// and told to the room through the world server's message the client's ClientReceiver reads (6 for a thumbnail's
// content, 8 for voice areas, 10 and 11 for a PDF's page set or reset). State lives in memory for the run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>A thumbnail gimmick's content in a room; gimmickType as the client's GimmickSettingPopup.GimmickType (1 PDF ... 7 share camera); contentNumber its place among its gimmick's contents (a thumbnail's one: 0), by which the client picks the gimmick's PDF slot.</summary>
        public class GimmickContent
        {
            public int roomId, gimmickType, contentNumber, playMovieAreaType, shareCameraBitrate;
            public string gimmickName, path = "", fileName = "", thumbnailFileName = "", thumbnailPath = "";
            public bool isPdfDownload, isPdfSync, isPdfSyncAvailableToAllUsers, isMovieSync, isMovieLoop, isMovieAutoPlay, isImageFullScreen, isShareCameraAvailableToAllUsers;
            public float playMovieRange, rectangleWidthPlayMovieRange, rectangleDepthPlayMovieRange, playShareCameraRange, pageScale = 1f;
            public int pageNumber;
        }

        /// <summary>A room's PDF share (one a room): its gimmick, its host and how it is shared (1 private, 2 broadcast, as the client sends it).</summary>
        public class PdfShare
        {
            public int roomId, shareType;
            public string gimmickName, hostUuid;
        }

        public static readonly List<PdfShare> PdfShares = new List<PdfShare>();
        /// <summary>A PDF share started while another player's share holds the room (the client's Share_StartSharePdfContent_ShareOnlyOne).</summary>
        public const int ErrorShareOnlyOne = 3001;

        public static readonly List<GimmickContent> GimmickContents = new List<GimmickContent>();
        /// <summary>Uploaded files by their path under res/gimmick_content/download/.</summary>
        static readonly Dictionary<string, byte[]> contentFiles = new Dictionary<string, byte[]>();

        /// <summary>The room's contents of one type, in the form of the client's GimmickContentListInfo.</summary>
        static object[] ContentsOf(int roomId, int type, string listName)
        {
            return GimmickContents.Where(c => c.roomId == roomId && c.gimmickType == type)
                .Select(c => (object)new Dictionary<string, object> { ["gimmickName"] = c.gimmickName, [listName] = new[] { c } }).ToArray();
        }

        /// <summary>The file name of a multipart file part, as the client escaped it.</summary>
        static string PartFileName(WebApiRequest req, string name)
        {
            var text = Encoding.Latin1.GetString(req.Body);
            int at = text.IndexOf("name=\"" + name + "\"; filename=\"");
            if (at < 0) return null;
            at += name.Length + 19;
            return Uri.UnescapeDataString(text.Substring(at, text.IndexOf('"', at) - at));
        }

        /// <summary>Keeps an uploaded file under KIND/ and answers its path there, with its version (?v=UNIX TIME, by which the client caches it), or "" with none sent.</summary>
        static string KeepFile(WebApiRequest req, string part, string kind, out string fileName)
        {
            fileName = PartFileName(req, part) ?? "";
            var bytes = Part(req, part);
            if (bytes == null) return "";
            string path = Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(fileName);
            lock (netGate) contentFiles[kind + path] = bytes;
            return path + "?v=" + VideoNow;
        }

        static void PushContent(GimmickContent c, object extra = null)
        {
            var message = JsonSerializer.SerializeToNode(c, json).AsObject();
            message["url"] = c.path;
            if (extra != null) message["isReset"] = true;
            WorldServer.PushWorldMessage((ulong)c.roomId, 6, message.ToJsonString());
        }

        [WebApi("gimmick_content/permission")]
        static object GimmickContentPermission(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var room = Rooms.FirstOrDefault(r => r.roomId.ToString() == req["room_id"]);
                return new { result = "OK", serverTime = VideoNow, roomId = int.Parse(req["room_id"]), gimmickName = req["gimmick_name"], isPermission = room != null && room.ownerUuid == a.characterUuid };
            }
        }

        [WebApi("gimmick_content/upload")]
        static object GimmickContentUpload(WebApiRequest req)
        {
            Auth(req);
            float F(string k) => float.TryParse(req[k], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : 0f;
            bool B(string k) => req[k] == "1";
            var c = new GimmickContent
            {
                roomId = int.Parse(req["room_id"]), gimmickType = int.Parse(req["gimmick_type"]), gimmickName = req["gimmick_name"],
                isPdfDownload = B("is_pdf_download"), isPdfSync = B("is_pdf_sync"), isPdfSyncAvailableToAllUsers = B("is_pdf_sync_available_to_all_users"),
                isMovieSync = B("is_movie_sync"), isMovieLoop = B("is_movie_loop"), isMovieAutoPlay = B("is_movie_auto_play"), isImageFullScreen = B("is_image_full_screen"),
                isShareCameraAvailableToAllUsers = B("is_share_camera_available_to_all_users"), playMovieAreaType = int.Parse(req["play_movie_area_type"] ?? "0"),
                playMovieRange = F("play_movie_range"), rectangleWidthPlayMovieRange = F("rectangle_width_play_movie_range"), rectangleDepthPlayMovieRange = F("rectangle_depth_play_movie_range"),
                playShareCameraRange = F("play_share_camera_range"), shareCameraBitrate = (int)F("share_camera_bitrate"),
            };
            lock (netGate)
            {
                var old = GimmickContents.FirstOrDefault(o => o.roomId == c.roomId && o.gimmickName == c.gimmickName);
                c.thumbnailPath = KeepFile(req, "thumbnail_byte_file", "thumbnail/1/", out c.thumbnailFileName);
                if (c.thumbnailPath == "" && old != null) (c.thumbnailPath, c.thumbnailFileName) = (old.thumbnailPath, old.thumbnailFileName);
                switch (c.gimmickType)
                {
                    case 1: c.path = KeepFile(req, "pdf_byte_file", "pdf/", out c.fileName); break;
                    case 2: case 3: c.path = req["movie_url"] ?? ""; break;
                    case 4: c.path = req["webview_url"] ?? ""; break;
                    case 5: c.path = req["browser_url"] ?? ""; break;
                    case 6: c.path = KeepFile(req, "image_byte_file", "image/", out c.fileName); break;
                }
                if (old != null && c.path == "" && (c.gimmickType == 1 || c.gimmickType == 6)) (c.path, c.fileName) = (old.path, old.fileName);
                GimmickContents.Remove(old);
                GimmickContents.Add(c);
                VideoMonitors.RemoveAll(m => m.roomId == (ulong)c.roomId && m.monitorId == c.gimmickName);
                if (c.gimmickType == 2 || c.gimmickType == 3)
                    VideoMonitors.Add(new VideoMonitor { roomId = (ulong)c.roomId, monitorId = c.gimmickName, streamType = c.gimmickType == 3 ? 0 : 1, windowsUrl = c.path, macUrl = c.path, iosUrl = c.path, androidUrl = c.path });
            }
            PushContent(c);
            return new { result = "OK", serverTime = VideoNow, c.roomId, c.contentNumber, c.gimmickName, c.path, c.thumbnailPath };
        }

        [WebApi("gimmick_content/reset")]
        static object GimmickContentReset(WebApiRequest req)
        {
            Auth(req);
            var c = new GimmickContent { roomId = int.Parse(req["room_id"]), gimmickName = req["gimmick_name"] };
            lock (netGate)
            {
                GimmickContents.RemoveAll(o => o.roomId == c.roomId && o.gimmickName == c.gimmickName);
                VideoMonitors.RemoveAll(m => m.roomId == (ulong)c.roomId && m.monitorId == c.gimmickName);
            }
            PushContent(c, true);
            return new { result = "OK", serverTime = VideoNow };
        }

        [WebApi("res/gimmick_content/download/*")]
        static object GimmickContentDownload(WebApiRequest req)
        {
            lock (netGate)
                return contentFiles.TryGetValue(req.Api.Substring("res/gimmick_content/download/".Length), out var bytes) ? bytes : throw new WebApiError(ErrorNoRoom, "no such content");
        }

        [WebApi("gimmick_content/share_pdf/start")]
        static object SharePdfStart(WebApiRequest req)
        {
            var a = Auth(req);
            int roomId = int.Parse(req["room_id"]);
            lock (netGate)
            {
                if (PdfShares.Any(p => p.roomId == roomId && p.hostUuid != a.characterUuid)) throw new WebApiError(ErrorShareOnlyOne, "another player shares a PDF in this room");
                PdfShares.RemoveAll(p => p.roomId == roomId);
                PdfShares.Add(new PdfShare { roomId = roomId, gimmickName = req["gimmick_name"], hostUuid = a.characterUuid, shareType = int.Parse(req["share_type"] ?? "0") });
            }
            return new { result = "OK", serverTime = VideoNow };
        }

        [WebApi("gimmick_content/share_pdf/stop")]
        static object SharePdfStop(WebApiRequest req)
        {
            Auth(req);
            lock (netGate) PdfShares.RemoveAll(p => p.roomId.ToString() == req["room_id"]);
            return new { result = "OK", serverTime = VideoNow };
        }

        [WebApi("gimmick_content/share_pdf/status")]
        static object SharePdfStatus(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                var p = PdfShares.FirstOrDefault(o => o.roomId.ToString() == req["room_id"]);
                return new { result = "OK", serverTime = VideoNow, roomId = int.Parse(req["room_id"]), gimmickName = p?.gimmickName ?? "", status = p == null ? 0 : 1, shareType = p?.shareType ?? 0, shareCharacterUuid = p?.hostUuid ?? "" };
            }
        }

        /// <summary>Sets (regist) or resets the page a synced PDF gimmick shows and tells the room (message 10 or 11).</summary>
        static object PdfPage(WebApiRequest req, bool reset)
        {
            Auth(req);
            int roomId = int.Parse(req["room_id"]);
            var c = new GimmickContent { gimmickName = req["gimmick_name"] };
            if (!reset)
            {
                c.pageNumber = int.Parse(req["page_number"] ?? "0");
                float.TryParse((req["page_scale"] ?? "1").Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out c.pageScale);
            }
            lock (netGate)
                foreach (var o in GimmickContents.Where(o => o.roomId == roomId && o.gimmickName == c.gimmickName)) (o.pageNumber, o.pageScale) = (c.pageNumber, c.pageScale);
            WorldServer.PushWorldMessage((ulong)roomId, (ushort)(reset ? 11 : 10), JsonSerializer.Serialize(new { c.gimmickName, page_number = c.pageNumber, page_scale = c.pageScale }));
            return new { result = "OK", serverTime = VideoNow, roomId, c.gimmickName, page_number = c.pageNumber, bank_id = 0 };
        }

        [WebApi("gimmick_content/pdf_page/regist")]
        static object PdfPageRegist(WebApiRequest req) => PdfPage(req, false);

        [WebApi("gimmick_content/pdf_page/reset")]
        static object PdfPageReset(WebApiRequest req) => PdfPage(req, true);

        /// <summary>A camera (or screen) shared on a room's monitor gimmick: its sender, picture size, flip and source (as the client's ImageSourceType).</summary>
        public class CameraShare
        {
            public int roomId, resolutionWidth, resolutionHeight, cameraFlip, sourceType;
            public string gimmickName, hostUuid;
        }

        public static readonly List<CameraShare> CameraShares = new List<CameraShare>();

        [WebApi("gimmick_content/share_camera/play")]
        static object ShareCameraPlay(WebApiRequest req)
        {
            var a = Auth(req);
            int I(string k) => int.Parse(req[k] ?? "0");
            var c = new CameraShare { roomId = I("room_id"), gimmickName = req["gimmick_name"], hostUuid = a.characterUuid, resolutionWidth = I("resolution_width"), resolutionHeight = I("resolution_height"), cameraFlip = I("camera_flip"), sourceType = I("source_type") };
            lock (netGate)
            {
                CameraShares.RemoveAll(o => o.roomId == c.roomId && o.gimmickName == c.gimmickName);
                CameraShares.Add(c);
            }
            return new { result = "OK", serverTime = VideoNow };
        }

        [WebApi("gimmick_content/share_camera/stop")]
        static object ShareCameraStop(WebApiRequest req)
        {
            Auth(req);
            lock (netGate) CameraShares.RemoveAll(o => o.roomId.ToString() == req["room_id"] && o.gimmickName == req["gimmick_name"]);
            return new { result = "OK", serverTime = VideoNow };
        }

        [WebApi("gimmick_content/share_camera/status")]
        static object ShareCameraStatus(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                var c = CameraShares.FirstOrDefault(o => o.roomId.ToString() == req["room_id"] && o.gimmickName == req["gimmick_name"]);
                return new { result = "OK", serverTime = VideoNow, roomId = int.Parse(req["room_id"]), gimmickName = req["gimmick_name"], status = c == null ? 0 : 1, resolutionWidth = c?.resolutionWidth ?? 0,
                    resolutionHeight = c?.resolutionHeight ?? 0, cameraFlip = c?.cameraFlip ?? 0, sourceType = c?.sourceType ?? 0, shareCharacterUuid = c?.hostUuid ?? "" };
            }
        }

        [WebApi("gimmick_content/voice_chat/update")]
        static object GimmickVoiceChatUpdate(WebApiRequest req)
        {
            Auth(req);
            int roomId = int.Parse(req["room_id"]);
            var changed = JsonDocument.Parse(req["voice_chat_data"] ?? "{\"list\":[]}").RootElement.GetProperty("list").EnumerateArray().Select(e => new GimmickVoiceChatArea
            {
                roomId = roomId, gimmickName = e.GetProperty("gimmick_name").GetString(), gimmickId = e.GetProperty("gimmickId").GetInt32(), isEnable = e.GetProperty("is_enable").GetInt32(),
            }).ToList();
            lock (netGate)
            {
                GimmickVoiceChatAreas.RemoveAll(a => a.roomId == roomId && changed.Any(c => c.gimmickName == a.gimmickName));
                GimmickVoiceChatAreas.AddRange(changed);
            }
            WorldServer.PushWorldMessage((ulong)roomId, 8, JsonSerializer.Serialize(new { gimmickVoiceChatArea = changed.Select(a => new { a.gimmickName, a.gimmickId, a.isEnable }) }));
            return new { result = "OK", serverTime = VideoNow };
        }
    }
}

/*
 * Drives the web request manager and the async bundle loader against an in-process WebApiServer.
 * Each test checks both what the client receives and what the server recorded in Received,
 * Binaries and Accounts. Maker resets the engine, points persistentDataPath at a fresh directory,
 * starts the server and registers a new validated account for the test to use. Requests complete
 * while EngineLoop runs frames, so each test waits on its answer count with RunUntil. Every test
 * stops the server in finally, so a failed assertion doesn't leave it running for the next test.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Network.WebRequest;
using Servers;
using UnityEngine;
using Xunit;

namespace IwSdk.Tests
{
    [Collection("engine")]
    public class WebTests
    {
        /// <summary>
        /// Returns an account that is already in WebApiServer.Accounts, so its mail and password
        /// "pw" log in and its token and UUID authorize requests.
        /// </summary>
        static WebApiServer.Account Maker()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "iwsdk-web-" + System.Guid.NewGuid());
            WebApiServer.Start(0);
            // characterId grows with the account count and the remaining fields are built from new
            // GUIDs, so accounts from repeated runs don't collide.
            var a = new WebApiServer.Account { characterId = 900 + WebApiServer.Accounts.Count, characterUuid = "usr_" + System.Guid.NewGuid(), accountToken = System.Guid.NewGuid().ToString("N"),
                mail = System.Guid.NewGuid() + "@example.com", password = "pw", mailValidated = true };
            WebApiServer.Accounts.Add(a);
            return a;
        }

        [Fact]
        public void UploadCallsRegisterCheckAndSendTheWorld()
        {
            var a = Maker();
            try
            {
                string url = WebApiServer.BaseUrl;
                var mgr = new GameObject("sdk").AddComponent<IWSDK_WebRequestManager>();
                var answers = new List<string>();
                // keep records each response body after PreParseResponse, and falls back to the
                // raw text when that returns null. Error bodies thus still reach the list.
                IW_WebRequestTask.WebRequestDelegate keep = (u, r) => answers.Add(IW_WebRequestTask.PreParseResponse(r.downloadHandler.data) ?? r.downloadHandler.text);
                // next(n) waits until n answers exist and returns the nth, so each request is
                // checked in the order it was sent.
                System.Func<int, string> next = n => { Assert.True(EngineLoop.RunUntil(() => answers.Count == n)); return answers[n - 1]; };
                mgr.StartLogin(a.mail, "bad", url, keep);
                Assert.Contains("\"errCode\":" + WebApiServer.ErrorAuth, next(1));
                mgr.StartLogin(a.mail, "pw", url, keep);
                var login = JsonUtility.FromJson<JSON_LoginResponse>(next(2)).__dat;
                // The token and UUID from the successful login must be set on the manager before
                // the authorized requests that follow.
                mgr.AccountToken = login.accountToken;
                mgr.CharacterUUID = login.characterUuid;
                mgr.StartWorldIdRequest(url, keep);
                string code = JsonUtility.FromJson<JSON_CheckBinaryCode>(next(3)).__dat.binaryCode;
                mgr.StartCheckRequest(IWSDK_WebRequestManager.BinaryType.World, PlatformId.Windows, code, url, "", keep);
                Assert.Equal("OK", JsonUtility.FromJson<JSON_CheckCommonResponse>(next(4)).__dat.result);
                // Checking the world's code as an avatar binary is refused with ErrorNoBinary.
                mgr.StartCheckRequest(IWSDK_WebRequestManager.BinaryType.Avatar, PlatformId.Windows, code, url, "", keep);
                Assert.Contains("\"errCode\":" + WebApiServer.ErrorNoBinary, next(5));
                mgr.StartCryptKey(url, 0, code, keep);
                // The server hands the AES key out as Base64, and the test supplies its own
                // 16-byte IV for the upload.
                byte[] key = System.Convert.FromBase64String(JsonUtility.FromJson<JSON_CryptResponse>(next(6)).__dat.keyPairs[0].aesKey), iv = new byte[16];
                byte[] world = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
                File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "hall.bundle"), world);
                // The upload reads hall.bundle from disk, encrypts it with the server's key and
                // posts it with the descriptive fields. Failures go to the final delegate instead
                // of keep.
                mgr.StartWorldUpdateRequest("hall.bundle", Application.persistentDataPath, url, "", code, key, iv, PlatformId.Windows, "Hall", "a hall", 2,
                    new IW_GimmickBase.ReceiverSizeList { ReceiverSize = new List<IW_GimmickBase.ReceiverSize>() }, 3, true, -1, 0, -1, 1, 2, 1,
                    new Dictionary<string, string> { ["tag"] = "test" }, keep, e => answers.Add(e));
                Assert.Equal("Hall", JsonUtility.FromJson<JSON_CheckModelUpload>(next(7)).__dat.binaryName);
                // Received keeps every request with its form fields, and the last binary/upload
                // entry is the one just sent.
                var sent = WebApiServer.Received.Last(r => r.Api == "binary/upload");
                Assert.Equal(new[] { "-10", "20", "test" }, new[] { sent["x_min"], sent["y_max"], sent["tag"] });
                byte[] stored = WebApiServer.Binaries[code].file;
                // The stored file is the header plus ciphertext, so the IV is taken from the
                // header before decrypting with the key.
                byte[] body = IW_BinaryConstant.TreatVtBundleDownloadByte(stored, out int ivSize, out byte[] iv2);
                Assert.Equal(world, IW_CryptManager.Decrypt(body, iv2, key).Take(world.Length));
                // With a file that doesn't exist, nothing is sent, and the error delegate receives
                // a message instead.
                mgr.StartWorldUpdateRequest("missing.bundle", Application.persistentDataPath, url, "", code, key, iv, PlatformId.Windows, "", "", 0,
                    new IW_GimmickBase.ReceiverSizeList(), 1, false, 0, 0, 0, 0, 0, 0, new Dictionary<string, string>(), keep, e => answers.Add(e));
                // The message ends with a space, and the assertion matches it exactly.
                Assert.Equal("Fileload Error ", next(8));
                mgr.StartThumbnailUpdateRequest(new byte[] { 137, 80, 78, 71, 0, 255 }, url, code, "", IWSDK_WebRequestManager.BinaryType.World, keep);
                Assert.Contains("OK", next(9));
                // The server stores the thumbnail bytes exactly as sent, including 0 and 255.
                Assert.Equal(new byte[] { 137, 80, 78, 71, 0, 255 }, WebApiServer.Binaries[code].thumbnail);
            }
            finally { WebApiServer.Stop(); }
        }

        [Fact]
        public void BundleLoadDownloadsFetchesTheKeyDecryptsThenUsesTheCache()
        {
            var a = Maker();
            try
            {
                var zip = new MemoryStream();
                // The archive is disposed before zip.ToArray so its central directory is written,
                // and leaveOpen keeps the MemoryStream usable after that.
                using (var z = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var w = new StreamWriter(z.CreateEntry("hall.prefab.json").Open())) w.Write("{\"name\":\"Hall\",\"active\":true}");
                byte[] key = Enumerable.Range(3, 32).Select(i => (byte)i).ToArray(), iv = Enumerable.Range(40, 16).Select(i => (byte)i).ToArray();
                // The server holds the zip encrypted under key with an IV header, the same layout
                // the upload path produces.
                WebApiServer.Binaries["bin_hall"] = new WebApiServer.Binary { code = "bin_hall", characterId = a.characterId, key = key,
                    file = IW_BinaryConstant.TreatUploadByte(IW_CryptManager.Encrypt(zip.ToArray(), iv, key), iv) };
                var loader = new GameObject("loader").AddComponent<IW_AsyncBundleLoader>();
                loader.Initialize();
                loader.WebURL = WebApiServer.BaseUrl;
                loader.AccountToken = a.accountToken;
                loader.CharacterUUID = a.characterUuid;
                var got = new List<string>();
                // note records success, the asset name and the name of the object as a GameObject,
                // so a failure with no object shows as "False" followed by two spaces.
                IW_AsyncBundleLoader.AsyncDelegate note = (ok, req, asset, inst, obj, ctx) => got.Add(ok + " " + asset + " " + (obj as GameObject)?.name);
                // Counts download requests, so the test can tell a cache read from a second
                // download.
                int downloads() => WebApiServer.Received.Count(r => r.Api == "binary/download");
                loader.StartBundleLoad("bin_hall", CategoryId.World, IW_AsyncBundleLoader.EXTRA_VERSION_NOCOMPARE, note);
                string dir = ThreadFileLoaderManager.GetBinaryFilePath();
                // Loaded, and its cache file written to the end (a load while it is being saved is refused).
                Assert.True(EngineLoop.RunUntil(() => got.Count == 1 && Directory.GetFiles(dir) is var files && files.Length == 1
                    && !UnityEngine.Object.FindObjectOfType<ThreadFileLoaderManager>().IsSaving(Path.GetFileName(files[0]), dir)));
                Assert.Equal("True hall.prefab hall", got[0]);
                // The key is fetched through binary/key_list, naming the requested code.
                Assert.Contains(WebApiServer.Received, r => r.Api == "binary/key_list" && r["binary_codes"] == "bin_hall");
                loader.StartBundleLoad("bin_hall", CategoryId.World, IW_AsyncBundleLoader.EXTRA_VERSION_NOCOMPARE, note);
                Assert.True(EngineLoop.RunUntil(() => got.Count == 2));
                Assert.Equal(got[0], got[1]);
                Assert.Equal(1, downloads());                   // the second load read the cache
                loader.StartBundleLoad("bin_none", CategoryId.World, IW_AsyncBundleLoader.EXTRA_VERSION_NOCOMPARE, note);
                Assert.True(EngineLoop.RunUntil(() => got.Count == 3));
                // An unknown code still answers, as a failure with an empty asset and no object.
                Assert.Equal("False  ", got[2]);
                // bin_bad decrypts without trouble, but its content is plain text, not an archive.
                WebApiServer.Binaries["bin_bad"] = new WebApiServer.Binary { code = "bin_bad", characterId = a.characterId, key = key,
                    file = IW_BinaryConstant.TreatUploadByte(IW_CryptManager.Encrypt(Encoding.UTF8.GetBytes("not a bundle"), iv, key), iv) };
                loader.StartBundleLoad("bin_bad", CategoryId.World, IW_AsyncBundleLoader.EXTRA_VERSION_NOCOMPARE, note);
                Assert.True(EngineLoop.RunUntil(() => got.Count == 4));   // a bundle that does not open is answered too
                Assert.Equal("False  ", got[3]);
            }
            finally { WebApiServer.Stop(); }
        }
    }
}

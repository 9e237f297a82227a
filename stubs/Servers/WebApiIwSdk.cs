// Stands in for the game web API's binary endpoints the world SDK (003) calls: SDK login, binary
// registration and check, key list, upload, download and thumbnail upload; and the resource server's download
// of a binary the app (004) makes. Binaries and their AES keys live in memory for the run.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Error code of an unknown binary, or one of another account.</summary>
        public const int ErrorNoBinary = 3001;

        public class Binary
        {
            public string code, name = "", profile = "";
            public int characterId, category, platform, version;
            public byte[] key, file, thumbnail;
        }

        /// <summary>The world every room names unless it is given another, and the avatar a new account is given:
        /// the plainest ones the app's loads accept.</summary>
        public const string PlainWorldCode = "bin_plain", PlainAvatarCode = "bin_plain_avatar";
        public static readonly Dictionary<string, Binary> Binaries = new Dictionary<string, Binary>
        {
            [PlainWorldCode] = SealedBundle(PlainWorldCode, 0, "Plain.unity", "[{\"name\": \"World\", \"components\": [{\"type\": \"IW_World\"}, {\"type\": \"IW_WorldParameter\"}]}]"),
            [PlainAvatarCode] = SealedBundle(PlainAvatarCode, 1, "Plain.prefab.json", "{\"name\": \"Avatar\", \"components\": [{\"type\": \"UnityEngine.Animator\"}, {\"type\": \"IW_AvatarParameter\"}]}"),
        };

        /// <summary>
        /// A binary as the SDK uploads it: a bundle (a zip, as the stand-in engine reads one) holding one asset (a world's scene
        /// NAME.unity, its root objects written as prefabs are; an avatar's NAME.prefab.json), sealed under a new key in the SDK's
        /// upload format: AES-256-CBC (PKCS7) under a new IV, after "MBVT", the IV's length and the IV.
        /// </summary>
        public static Binary SealedBundle(string code, int category, string entry, string text)
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var w = archive.CreateEntry(entry).Open())
                w.Write(Encoding.UTF8.GetBytes(text));
            using var aes = Aes.Create();
            aes.GenerateKey();
            var sealedBundle = Encoding.ASCII.GetBytes("MBVT").Concat(BitConverter.GetBytes(aes.IV.Length)).Concat(aes.IV).Concat(aes.EncryptCbc(zip.ToArray(), aes.IV)).ToArray();
            return new Binary { code = code, name = Path.GetFileNameWithoutExtension(entry), category = category, version = 1, key = aes.Key, file = sealedBundle };
        }

        static Binary Owned(WebApiRequest req, string code)
        {
            var a = Auth(req);
            lock (netGate)
            {
                if (code != null && Binaries.TryGetValue(code, out var b) && b.characterId == a.characterId) return b;
            }
            throw new WebApiError(ErrorNoBinary, "no such binary: " + code);
        }

        /// <summary>
        /// The sealed form the client's PreParseResponse reads: a 16-byte IV, then the gzip of the
        /// JSON answer in AES-CBC under the client's response key. Key lists are always sealed, other
        /// answers when the call asks with is_encrypt=1.
        /// </summary>
        static object Seal(WebApiRequest req, object dat, bool always = false)
        {
            if (!always && req["is_encrypt"] != "1") return dat;
            var zipped = new MemoryStream();
            using (var gz = new GZipStream(zipped, CompressionLevel.Fastest)) gz.Write(Answer("OK", 0, "", dat));
            using (var aes = Aes.Create())
            {
                aes.Key = new byte[32];
                return aes.IV.Concat(aes.EncryptCbc(zipped.ToArray(), aes.IV)).ToArray();
            }
        }

        /// <summary>The raw bytes of a multipart part (Form holds parts as text).</summary>
        static byte[] Part(WebApiRequest req, string name)
        {
            var text = Encoding.Latin1.GetString(req.Body);
            int at = text.IndexOf("name=\"" + name + "\"");
            if (at < 0) return null;
            int start = text.IndexOf("\r\n\r\n", at) + 4;
            int end = text.IndexOf("\r\n--", start);
            return Encoding.Latin1.GetBytes(text.Substring(start, end - start));
        }

        [WebApi("login_sdk")]
        static object LoginSdk(WebApiRequest req)
        {
            Account a;
            lock (netGate) a = Accounts.FirstOrDefault(o => o.mail != null && o.mailValidated && o.mail == req["account_name"] && o.password == req["account_password"]);
            if (a == null) throw new WebApiError(ErrorAuth, "login refused");
            return Seal(req, new { accountUuid = a.characterUuid, a.characterUuid, a.accountToken, accountGrade = 0, result = "OK" });
        }

        [WebApi("binary/add")]
        static object BinaryAdd(WebApiRequest req)
        {
            var a = Auth(req);
            var b = new Binary { characterId = a.characterId, category = int.Parse(req["category_id"] ?? "0"), key = RandomNumberGenerator.GetBytes(32) };
            lock (netGate)
            {
                b.code = "bin_" + (Binaries.Count + 1).ToString("D6");
                Binaries[b.code] = b;
            }
            return Seal(req, new { binaryCode = b.code, result = "OK" });
        }

        [WebApi("binary/check")]
        static object BinaryCheck(WebApiRequest req)
        {
            var b = Owned(req, req["binary_code"]);
            if (b.category.ToString() != req["category_id"]) throw new WebApiError(ErrorNoBinary, "binary of another category");
            return Seal(req, new { result = "OK" });
        }

        [WebApi("binary/key_list")]
        static object KeyList(WebApiRequest req)
        {
            Auth(req);
            var pairs = new List<object>();
            lock (netGate)
            {
                foreach (var code in (req["binary_codes"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (Binaries.TryGetValue(code, out var b)) pairs.Add(new { binaryCode = code, aesKey = Convert.ToBase64String(b.key) });
                }
            }
            return Seal(req, new { keyPairs = pairs, result = pairs.Count > 0 ? "OK" : "NG" }, true);
        }

        [WebApi("binary/key_list_sdk")]
        static object KeyListSdk(WebApiRequest req)
        {
            foreach (var code in (req["binary_codes"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) Owned(req, code);
            return KeyList(req);
        }

        [WebApi("binary/upload")]
        static object BinaryUpload(WebApiRequest req)
        {
            var b = Owned(req, req["binary_code"]);
            var file = Part(req, "binary_file");
            if (file == null || file.Length == 0) throw new WebApiError(ErrorNoBinary, "no binary_file");
            lock (netGate)
            {
                b.file = file;
                b.name = req["binary_name"] ?? "";
                b.profile = req["binary_profile"] ?? "";
                b.platform = int.Parse(req["binary_platform"] ?? "0");
                b.version++;
            }
            return Seal(req, new
            {
                binaryId = int.Parse(b.code.Substring(4)), b.characterId, binaryCode = b.code, binaryName = b.name, binaryProfile = b.profile,
                binaryHash = Convert.ToHexString(MD5.HashData(file)).ToLowerInvariant(), binaryPath = "binary/" + b.code, publicGrade = 0, tradePrice = 0,
                modified = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), result = "OK",
            });
        }

        /// <summary>The uploaded file as it was sent; unknown codes get a server error.</summary>
        [WebApi("binary/download")]
        static object BinaryDownload(WebApiRequest req)
        {
            Auth(req);
            lock (netGate)
            {
                if (Binaries.TryGetValue(req["binary_code"] ?? "", out var b) && b.file != null) return b.file;
            }
            throw new FileNotFoundException("no such binary: " + req["binary_code"]);
        }

        /// <summary>The app's download of a binary from the resource server (check_version's res/): res/binary/download/PLATFORM/CATEGORY/CODE, the uploaded file as sent.</summary>
        [WebApi("res/binary/download/*")]
        static object ResBinaryDownload(WebApiRequest req)
        {
            lock (netGate)
            {
                if (Binaries.TryGetValue(req.Api.Substring(req.Api.LastIndexOf('/') + 1), out var b) && b.file != null) return b.file;
            }
            throw new FileNotFoundException("no such binary: " + req.Api);
        }

        [WebApi("thumbnail/upload")]
        static object ThumbnailUpload(WebApiRequest req)
        {
            var b = Owned(req, req["binary_code"]);
            b.thumbnail = Part(req, "binary_file");
            AddThumbnail(b.category, b.code, b.thumbnail);
            return Seal(req, new { result = "OK" });
        }
    }
}

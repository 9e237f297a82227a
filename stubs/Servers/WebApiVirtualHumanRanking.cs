// Stands in for the web API's virtual human endpoints (character prompts, the chat relay, the text-to-speech relay),
// its event rankings, and for the kana-kanji conversion service the VR keyboard asks. State lives in memory for the run.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Character prompts by key, as the operator set them; virtual_human/get_character_prompt serves them.</summary>
        public static readonly ConcurrentDictionary<string, string> CharacterPrompts = new ConcurrentDictionary<string, string>();
        /// <summary>The chat model: the reply to the conversation's last user message (by default the message said back).</summary>
        public static Func<string, string> ChatReply = message => message;

        /// <summary>Serves the prompts of the keys asked ({"key": [...]}) as one JSON object text; an unknown key is an error.</summary>
        [WebApi("virtual_human/get_character_prompt")]
        static object CharacterPrompt(WebApiRequest req)
        {
            var keys = JsonDocument.Parse(req["list_key_character_prompt"] ?? "{}").RootElement.GetProperty("key").EnumerateArray().Select(k => k.GetString()).ToList();
            var missing = keys.FirstOrDefault(k => !CharacterPrompts.ContainsKey(k));
            if (missing != null) throw new WebApiError(404, "no character prompt " + missing);
            return new { listCharacterPrompt = JsonSerializer.Serialize(keys.ToDictionary(k => k, k => CharacterPrompts[k])), result = "OK" };
        }

        /// <summary>The chat relay: answers the conversation in "messages" with a chat completion whose content is
        /// ChatReply of its last user message (the history may be JSON or its unquoted form).</summary>
        [WebApi("morika_talk/get_text")]
        static object Talk(WebApiRequest req)
        {
            var users = Regex.Matches(req["messages"] ?? "", "\"role\":\\s*\"?user\"?,\\s*\"content\":\\s*(\"(?:[^\"\\\\]|\\\\.)*\"|[^}]*)");
            if (users.Count == 0) throw new WebApiError(400, "no user message");
            string last = users[users.Count - 1].Groups[1].Value;
            last = last.StartsWith("\"") ? JsonSerializer.Deserialize<string>(last) : last.Trim();
            var completion = new { choices = new[] { new { index = 0, message = new { role = "assistant", content = ChatReply(last) } } } };
            return new { msg = JsonSerializer.Serialize(completion), result = "OK" };
        }

        /// <summary>The text-to-speech relay: the SSML "body"'s text spoken as a 16 kHz mono WAV (Base64), a 0.1 s tone a
        /// character, its pitch following the character code.</summary>
        [WebApi("azuretts/get")]
        static object Speech(WebApiRequest req)
        {
            string text = Regex.Replace(req["body"] ?? "", "<[^>]*>", "");
            if (text.Length == 0) throw new WebApiError(400, "nothing to speak");
            const int rate = 16000, perChar = rate / 10;
            var pcm = new MemoryStream();
            var w = new BinaryWriter(pcm);
            for (int i = 0; i < text.Length * perChar; i++)
                w.Write((short)(8000 * Math.Sin(2 * Math.PI * (200 + text[i / perChar] % 400) * i / rate)));
            var wav = new MemoryStream();
            var h = new BinaryWriter(wav);
            h.Write(Encoding.ASCII.GetBytes("RIFF")); h.Write(36 + (int)pcm.Length); h.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            h.Write(16); h.Write((short)1); h.Write((short)1); h.Write(rate); h.Write(rate * 2); h.Write((short)2); h.Write((short)16);
            h.Write(Encoding.ASCII.GetBytes("data")); h.Write((int)pcm.Length); h.Write(pcm.ToArray());
            return new { voice = Convert.ToBase64String(wav.ToArray()), result = "OK" };
        }

        /// <summary>One user's score in a ranking.</summary>
        public class RankingEntry
        {
            public string CharacterUuid, Name;
            public int Point;
        }

        /// <summary>The scores of each ranking, by "event_id/room_id/ranking_key", as the event's save data sums them.</summary>
        public static readonly ConcurrentDictionary<string, RankingEntry[]> Rankings = new ConcurrentDictionary<string, RankingEntry[]>();

        /// <summary>A ranking: its scores highest first, ranked 1, 2, 2, 4 on ties, and the caller's own place (rank 0
        /// when the caller has no score); an unknown ranking is an error.</summary>
        [WebApi("mission/ranking/get")]
        static object Ranking(WebApiRequest req)
        {
            string key = req["ranking_key"];
            if (!Rankings.TryGetValue(req["event_id"] + "/" + req["room_id"] + "/" + key, out var entries)) throw new WebApiError(404, "no ranking " + key);
            var sorted = entries.OrderByDescending(e => e.Point).ToList();
            var list = sorted.Select(e => new { name = e.Name, point = e.Point, rank = 1 + sorted.Count(o => o.Point > e.Point), characterUuid = e.CharacterUuid }).ToList();
            var self = list.FirstOrDefault(e => e.characterUuid == req["character_uuid"]) ?? new { name = "", point = 0, rank = 0, characterUuid = req["character_uuid"] };
            return new { ranking = new { key, list, self } };
        }

        /// <summary>Kana-kanji conversion in the form [[reading,[candidate,...]]]: the reading (up to the comma) as
        /// typed and in katakana; no dictionary here, so no kanji.</summary>
        [WebApi("transliterate")]
        static object Transliterate(WebApiRequest req)
        {
            string reading = (req["text"] ?? "").TrimEnd(',');
            string katakana = new string(reading.Select(c => c >= 'ぁ' && c <= 'ゖ' ? (char)(c + 0x60) : c).ToArray());
            var candidates = new[] { reading, katakana }.Distinct();
            return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new object[] { new object[] { reading, candidates } }));
        }
    }
}

// Stands in for the game web API's endpoints by which a room's owner or staff change the contents of the room's world
// gimmicks: the voice chat (no-speaker) areas switched on or off (gimmick_content/voice_chat/update), each change kept in
// the room's gimmick content list (WebApiJoin.cs) and told to the room through the world server's message 8, as the
// client's ClientReceiver reads it. State lives in memory for the run.
using System.Linq;
using System.Text.Json;

namespace Servers
{
    public static partial class WebApiServer
    {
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

// Stands in for the game web API's endpoint the purchase history page calls: booth/item/add keeps an item the user
// took at a booth (event, room, sort number, adult flag, gimmick) and answers the item's image from the booth item
// table. No payment is made or checked here. State lives in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>Error code of an unknown item (the client's ServerError.ERROR_ITEM_NOT_EXIST).</summary>
        public const int ErrorNoItem = -19700;

        /// <summary>An item a booth offers, with its image.</summary>
        public class BoothItem
        {
            public int itemId;
            public string imageUrl, imageId;
        }

        /// <summary>An item added to a user's history.</summary>
        public class BoothEntry
        {
            public string owner, gimmickName;
            public int eventId, roomId, itemId, sortNo, isAdult;
        }

        public static readonly List<BoothItem> BoothItems = new List<BoothItem>();
        public static readonly List<BoothEntry> BoothHistory = new List<BoothEntry>();

        [WebApi("booth/item/add")]
        static object BoothItemAdd(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var item = BoothItems.FirstOrDefault(o => o.itemId.ToString() == req["item_id"]);
                if (item == null) throw new WebApiError(ErrorNoItem, "no such item");
                BoothHistory.Add(new BoothEntry { owner = a.characterUuid, gimmickName = req["gimmick_name"], eventId = int.Parse(req["event_id"]), roomId = int.Parse(req["room_id"]),
                    itemId = item.itemId, sortNo = int.Parse(req["sort_no"]), isAdult = int.Parse(req["is_adult"]) });
                return new { result = "OK", serverTime = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(), item_id = item.itemId, item_image_url = item.imageUrl, item_image_id = item.imageId };
            }
        }
    }
}

// Stands in for the game web API's endpoint the 004 inventory calls: the items, avatar parts and housing items an
// account holds (inventory/list/all). State lives in memory for the run.
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public static partial class WebApiServer
    {
        /// <summary>One held thing: kind 0 an item, 1 an avatar part, 2 a housing item; mstId names its master row.</summary>
        public class HeldItem
        {
            public string owner;
            public int kind;
            public int instanceId;
            public int mstId;
            public int useStatus;
            public int canUseNum = 1;
        }

        public static readonly List<HeldItem> Inventory = new List<HeldItem>();

        [WebApi("inventory/list/all")]
        static object InventoryListAll(WebApiRequest req)
        {
            var a = Auth(req);
            lock (netGate)
            {
                var mine = Inventory.Where(i => i.owner == a.characterUuid).ToArray();
                return new
                {
                    itemList = mine.Where(i => i.kind == 0).Select(i => new { i.instanceId, i.mstId, i.useStatus, getTime = 0, i.canUseNum }).ToArray(),
                    avatarPartsList = mine.Where(i => i.kind == 1).Select(i => new { i.instanceId, i.mstId, i.useStatus, getTime = 0, used = i.useStatus != 0 }).ToArray(),
                    housingItemList = mine.Where(i => i.kind == 2).Select(i => new { i.instanceId, i.mstId, i.useStatus, getTime = 0 }).ToArray(),
                };
            }
        }
    }
}

/*
 * Plain ticket record: id, price, start and end values as longs, a code string and RoomInfo
 * entries.
 */
using UnityEngine;

namespace Delta
{ 
    public class TicketData
    {
        public string id;

        public int price;

        public long startDate;

        public long endDate;

        public string binaryCode;

        public Delta.Network.Container.RoomInfo[] eventList;
    }
}

/*
 * Plain record for one purchase history item. SortNo is used both to order the list and as the
 * selection key.
 */
using Delta.Network.Container;

namespace Delta.Ui
{
    public class PurchaseHistoryData
    {
        public int ID;
        public int SortNo;
        public bool Adult;
        public string item_image_id;
        public string gimmick;
    }
}

/*
 * Holds one category as a mutable pair of an integer id and a name, both set by the constructor;
 * the room confirmation screen reads only the name.
 */
using Delta.Core.Language;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /*
     * @brief: ワールドのカテゴリー情報
     */
    public class CategoryInfo
    {
        // コンストラクタ
        public CategoryInfo(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        // ID
        public int id { get; set; }

        // 名前
        public string name { get; set; }
    }
}

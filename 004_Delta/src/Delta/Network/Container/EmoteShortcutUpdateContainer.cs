/*
 * Builds the /emote/shortcut/update call, which sends three emote ids as the slot_1 to slot_3
 * fields. It parses the reply as a bare BaseResponse, since no __dat is read.
 */
namespace Delta.Network.Container
{
    public static class EmoteShortcutUpdateContainer
    {
        public const string URL = "/emote/shortcut/update";

        /// <summary>
        /// ================================================
        /// モデル設定：ショートカットアップデートリクエストデータ
        /// ================================================
        /// </summary>
        public static BaseRequestData GetRequestData(int slot1EmoteId, int slot2EmoteId, int slot3EmoteId)
        {
            // Slot order is positional: the first argument always goes to slot_1_emote_id, so
            // swapping arguments swaps the slots. Ids are sent as given, with no range check.
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("slot_1_emote_id", slot1EmoteId);
            requestData.AddField("slot_2_emote_id", slot2EmoteId);
            requestData.AddField("slot_3_emote_id", slot3EmoteId);
            return requestData;
        }

        /// <summary>
        /// ================================================
        /// モデル設定：ショートカットアップデートレスポンス
        /// ================================================
        /// </summary>
        public static BaseResponse GetResponse(string json)
        {
            return UnityEngine.JsonUtility.FromJson<BaseResponse>(json);
        }
    }
}

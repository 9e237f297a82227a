/*
 * Requests character prompts from virtual_human/get_character_prompt by sending one list key, and
 * parses the reply passed in as JSON. The payload's listCharacterPrompt and result are single
 * strings, not arrays, and both start as the string "def".
 */
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Network.Container
{
    public class VirtualHumanCharacterPromptContainer
    {
        /// <summary>
        /// 仮想人格選択一覧リクエスト用のurl
        /// </summary>
        public const string URL = "virtual_human/get_character_prompt";

        /// <summary>
        /// レスポンスの生成
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static VirtualHumanCharacterPromptResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<VirtualHumanCharacterPromptResponse>(json);
        }

        /// <summary>
        /// リクエスト用データーの生成
        /// </summary>
        /// <param name="listKeyCharacterPrompt"></param>
        /// <returns></returns>
        public static BaseRequestData GetRequestData(string listKeyCharacterPrompt)
        {
            BaseRequestData requestData = new BaseRequestData();

            // The key is sent as list_key_character_prompt with no check here for null or empty.
            requestData.AddField("list_key_character_prompt", listKeyCharacterPrompt);

            return requestData;
        }
    }

    /// <summary>
    /// 仮想人格選択一覧レスポンス用クラス
    /// </summary>
    [System.Serializable]
    public class VirtualHumanCharacterPromptResponse : BaseResponse
    {
        public VirtualHumanCharacterPromptData __dat;
    }

    /// <summary>
    /// 仮想人格選択一覧__datクラス
    /// 初期化もここで行う
    /// </summary>
    [System.Serializable]
    public class VirtualHumanCharacterPromptData
    {
        public string listCharacterPrompt = "def";
        public string result = "def";
    }
}

/*
 * Sends recorded audio to virtual_human/speech_to_text and reads back text. GetRequestData puts
 * the bytes into the form next to the common fields. GetResponse parses a reply whose __dat holds
 * the recognised text and the chat server's answer.
 */
namespace Delta.Network.Container
{
    using UnityEngine;

    /// <summary>
    /// Azureの内容をテキスト化
    /// </summary>
    public class AzureSpeechToTextContainer
    {
        /// <summary>
        /// URL
        /// </summary>
        public const string URL = "virtual_human/speech_to_text";

        /// <summary>
        /// レスポンスをパース
        /// </summary>
        public static AzureSpeechToTextResponse GetResponse(string json)
        {
            return JsonUtility.FromJson<AzureSpeechToTextResponse>(json);
        }

        /// <summary>
        /// リクエストデータ作成
        /// </summary>
        public static BaseRequestData GetRequestData(byte[] audioMessage)
        {
            BaseRequestData data = new BaseRequestData();

            // AddBinaryData makes the form go out as multipart data, with the raw bytes under
            // audio_message.
            data.AddBinaryData("audio_message", audioMessage);

            return data;
        }

    }

    [System.Serializable]
    public class AzureSpeechToTextResponse : BaseResponse
    {
        public AzureSpeechToTextData __dat;
    }
    [System.Serializable]
    public class AzureSpeechToTextData
    {
        //Azureでテキスト化した文字列
        public string textMessage = "";
        //チャットサーバーが返した文字列
        public string result = "def";
    }
}

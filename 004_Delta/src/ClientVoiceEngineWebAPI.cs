/*
 * Turns chatbot text into an AudioClip and delivers it through SetRespAudioClipVE.
 * GetVoiceAudioClip picks the route: Azure TTS outside debug mode goes through WebRequestManager,
 * which returns base64 WAV inside JSON. Every other case runs a coroutine that builds a direct
 * request for the chosen engine and decodes the raw WAV body. Both Azure paths use the SSML from
 * GenerateRequestBodyAzureTTS, built from speaker, style, pitch and volume fields that
 * InitializeParamVoiceEngine can overwrite beforehand from a JSON config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Valve.Newtonsoft.Json.Linq;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Ui.Common;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class ClientVoiceEngineWebAPI : MonoBehaviour
{
    private Toggle toggleDebugMode;
    public Toggle SetToggleDebugMode { set { toggleDebugMode = value; } }
    /// <summary>
    /// When true, Azure TTS skips the WebRequestManager relay and is requested directly by the
    /// coroutine.
    /// </summary>
    [SerializeField] private bool isVoiceEngineDebug;

    // AzureTTS
    private string region = "japaneast";
    private string contentType = "application/ssml+xml";
    private string outputFormat = "riff-44100hz-16bit-mono-pcm";
    private string userAgent = "XR CLOUD";
    private string speechSynthesisLanguage = "ja-JP";

    /// <summary>
    /// Maps the short speaker names to Azure voice names; speakerName must be one of these keys, or
    /// building the SSML throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, string> speakerDict = new Dictionary<string, string>
    {
        { "Aoi", "ja-JP-AoiNeural" },
        { "Mayu", "ja-JP-MayuNeural" },
        { "Nanami", "ja-JP-NanamiNeural" },
        { "Shiori", "ja-JP-ShioriNeural" }
    };
    [SerializeField] private string speakerName = "Nanami";
    [SerializeField] private string speakerStyle = "cheerful";
    /// <summary>
    /// Written into the SSML as a percentage, so 5 becomes pitch='5%'; the Range limits apply only
    /// in the inspector.
    /// </summary>
    [SerializeField] [Range(-50, 50)] private float pitch = 5; // パーセント表記 min: -50, max: 50
    /// <summary>
    /// 100 means unchanged; GenerateRequestBodyAzureTTS turns it into a signed offset from 100.
    /// </summary>
    [SerializeField] [Range(0, 200)] private float volume = 100; // 0-200 パーセント表記 default: 100

    // Handler
    public delegate void ResponseVoiceEngineHandler(AudioClip clipResult); // Gameobject操作は行わない
    /// <summary>
    /// Called without a null check; AzureTTSDeltaAPI passes null when its request fails.
    /// </summary>
    public ResponseVoiceEngineHandler SetRespAudioClipVE = null;

    public IEnumerator GetVoiceAudioClipCoroutine(string chatbotMessage, VoiceEngine voiceEngine)
    {
        var request = new UnityWebRequest();

        // The AITalk and Azure builders each attach a DownloadHandlerBuffer, so the WAV bytes can
        // be read after sending.
        switch (voiceEngine)
        {
            case VoiceEngine.AITalk: request = GenerateRequestAITalk(chatbotMessage); break;
            case VoiceEngine.AzureTTS: request = GenerateRequestAzureTTS(chatbotMessage); break;
            case VoiceEngine.GoogleTTS: break;
        }

        yield return request.SendWebRequest();

        // Errors are only logged here and the delegate is not called, unlike the relay path, which
        // passes null on failure.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            //Audioの生成
            var b = request.downloadHandler.data;
            // The response body is WAV data, so it is turned into a clip without any further
            // decoding.
            var clip = WavUtility.ToAudioClip(b);

            SetRespAudioClipVE(clip);
        }

    }

    public void InitializeParamVoiceEngine(VoiceEngine voiceEngine, JObject jsonParamVE)
    {
        // Only Azure TTS reads settings from the config; other engines ignore jsonParamVE.
        if (voiceEngine == VoiceEngine.AzureTTS)
        {
            InitializeParamAzureTTS(jsonParamVE);
        }
    }

    // 指定したTTSに対応するAPIのClientに引っかける
    public void GetVoiceAudioClip(string chatbotMessage, VoiceEngine voiceEngine, MonoBehaviour mono)
    {
        if (voiceEngine == VoiceEngine.AzureTTS && !isVoiceEngineDebug)
        {
            AzureTTSDeltaAPI(chatbotMessage);
        }
        else
        {
            // Coroutines need a running MonoBehaviour host, so the caller supplies one through
            // mono.
            mono.StartCoroutine(GetVoiceAudioClipCoroutine(chatbotMessage, voiceEngine));
        }
    }

    private UnityWebRequest GenerateRequestAITalk(string chatbotMessage)
    {
        int samplingRate = 44100;

        string url = "https://webapi.aitalk.jp/webapi/v5/ttsget.php";
        string username = "YOUR_AITALK_USERNAME";
        string password = "YOUR_AITALK_PASSWORD";
        // This local shadows the speakerName field, so the Azure speaker setting is unaffected.
        string speakerName = "nozomi_dnn"; // speakerName ; nozomi_dnn(現モデル) elvis_east

        // All parameters go in the query string of a GET; only the message is escaped, and a null
        // message is sent as empty.
        string postData = string.Format("username={0}&password={1}&speaker_name={2}&ext=wav&fs={3}&input_type=text&text={4}", username, password, speakerName, samplingRate, Uri.EscapeDataString(chatbotMessage ?? ""));
        var request = new UnityWebRequest(url + "?" + postData, UnityWebRequest.kHttpVerbGET);
        request.downloadHandler = new DownloadHandlerBuffer();
        return request;
    }

    private UnityWebRequest GenerateRequestAzureTTS(string chatbotMessage)
    {
        // The host name is built from region, so a region read from the config changes the
        // endpoint.
        string url = "https://" + region + ".tts.speech.microsoft.com/cognitiveservices/v1";
        string subscriptionKey = "";
        string postData = GenerateRequestBodyAzureTTS(chatbotMessage);
        // The SSML is encoded as UTF-8 and posted as the raw body; the headers below declare it as
        // SSML and choose the audio format.
        byte[] formData = Encoding.UTF8.GetBytes(postData);

        var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
        request.uploadHandler = new UploadHandlerRaw(formData);
        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Ocp-Apim-Subscription-Key", subscriptionKey);
        request.SetRequestHeader("Content-Type", contentType);
        request.SetRequestHeader("X-Microsoft-OutputFormat", outputFormat);
        request.SetRequestHeader("User-Agent", userAgent);
        return request;
    }

    public void AzureTTSDeltaAPI(string chatbotMessage)
    {
        // Measures the time from sending until a successful reply, for the log below.
        var sw = new Stopwatch();
        sw.Restart();
        var voiceBase64 = "";

        string postData = GenerateRequestBodyAzureTTS(chatbotMessage);
        // Headers are passed to the relay as "Name: value" strings alongside the SSML body.
        BaseRequestData requestData = VoiceEngineAzureTTSContainer.GetRequestData("Content-Type: " + contentType, "X-Microsoft-OutputFormat: " + outputFormat, "User-Agent: " + userAgent, postData);
        WebRequestManager.Instance.StartRequest("azuretts/get", WebRequestManager.ReceiveType.Json, requestData, () =>
        {
            var response = VoiceEngineAzureTTSContainer.GetResponse(WebRequestManager.Instance.JsonText);

            // Success
            if (response.__bas.result == "OK")
            {
                sw.Stop();
                voiceBase64 = response.__dat.voice;
                // The relay returns WAV bytes as base64 text, so they are decoded before being
                // parsed into a clip.
                var clip = WavUtility.ToAudioClip(Convert.FromBase64String(voiceBase64));
                SetRespAudioClipVE(clip);

                Debug.LogWarning($"<color=cyan>Generate Voice: \nElapsed time: {sw.ElapsedMilliseconds / 1000f}[sec]</color>");
            }
            // Fail
            else
            {
                ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                Debug.LogError($"CODE: {response.__err.errCode}\n{response.__err.errMsg}");
            }
        },
        (int errorCode, ErrorContainer container) =>
        {
            // After marking the request as failed, null is delivered so listeners can tell that
            // synthesis did not produce a clip.
            WebRequestManager.Instance.FailedNextRequest();

            void FailLoad()
            {
                SetRespAudioClipVE(null); // NG
            }
            FailLoad();
        });
    }

    private string GenerateRequestBodyAzureTTS(string chatbotMessage)
    {
        // The format sections are positive;negative;zero, so volume 150 gives "+50", 80 gives
        // "-20" and 100 gives "+0", which is written as a relative volume such as '+50%'.
        string volTransform = string.Format("{0}", (volume - 100f).ToString("+#;-#;+0"));

        return @"<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xmlns:mstts='https://www.w3.org/2001/mstts' xml:lang='" + speechSynthesisLanguage + "'>" +
        "<voice name='" + speakerDict[speakerName] + "'>" +
        "<mstts:express-as style='" + speakerStyle + "'>" +
        "<prosody pitch='" + pitch + string.Format("%' volume='{0}%'>", volTransform) + SecurityElement.Escape(chatbotMessage) + "</prosody>" +
        "</mstts:express-as>" +
        "</voice></speak>";
    }

    private void InitializeParamAzureTTS(JObject jsonParam)
    {
        // Expects nested url, header and body objects; if any of them is missing, indexing into it
        // fails.
        region = (string)jsonParam["url"]["region"];

        contentType = (string)jsonParam["header"]["contentType"];
        outputFormat = (string)jsonParam["header"]["outputFormat"];
        userAgent = (string)jsonParam["header"]["userAgent"];

        speechSynthesisLanguage = (string)jsonParam["body"]["speechSynthesisLanguage"];

        speakerName = (string)jsonParam["body"]["speaker"]["name"];
        speakerStyle = (string)jsonParam["body"]["speaker"]["style"];
        // Config values are cast straight to float with no clamping, so they can fall outside the
        // inspector Range limits.
        pitch = (float)jsonParam["body"]["pitch"];
        volume = (float)jsonParam["body"]["volume"];
    }
}

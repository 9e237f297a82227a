/*
 * Converts recorded 16-bit PCM bytes into a WAV clip, sends it for Japanese speech recognition and
 * delivers the recognized text through QuestionByVoiceInput. With isSTTDebug set, a coroutine
 * posts the WAV directly to a speech REST endpoint. Otherwise AzureSpeechToText goes through
 * WebRequestManager with retries, and failures there deliver the ErrorSTT sentinel, which the chat
 * request maps to a fixed question. Initialize must supply the AudioSource first, since each
 * conversion plays the clip back on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Container.Gimmick;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using cyvevik;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// バーチャルヒューマン SpeechToTextスクリプト
/// </summary>
public class VirtualHumanSpeechToText : MonoBehaviour
{
    private AudioSource VoiceInputCheckSource;

    //STT Debug用
    [SerializeField]
    private bool isSTTDebug = false;
    //Debugモード
    private Toggle toggleDebugMode;
    public Toggle SetToggleDebugMode
    {
        set
        {
            toggleDebugMode = value;
        }
    }

    /// <summary>
    /// Sentinel passed to QuestionByVoiceInput in place of text when recognition fails; callers
    /// compare it against ErrorSTT.
    /// </summary>
    private string errorSTT = "failed_stt";  //音声認識失敗
    public string ErrorSTT
    {
        get
        {
            return errorSTT;
        }
    }

    public delegate void SpeechToTextHandler(string userText);
    public SpeechToTextHandler QuestionByVoiceInput;


    private string sttKey = "";

    private int countRetryRequest = 0;
    private const int MAX_RETRY_REQ_STT = 3;

    /// <summary>
    /// While true, each converted clip is played on VoiceInputCheckSource before it is sent.
    /// </summary>
    private bool isPlayVoiceInput = true;

    /// <summary>
    /// Failures with this code skip the retry loop and report ErrorSTT at once.
    /// </summary>
    private const int DUMMY_ERROR_CODE = 123456;


    public void Initialize(AudioSource voicePlayer)
    {
        VoiceInputCheckSource = voicePlayer;
    }

    /// <summary>
    /// The debug coroutine runs on the supplied MonoBehaviour as its host; the normal path is
    /// driven by WebRequestManager and needs no host.
    /// </summary>
    public void RequestSpeechToText(byte[] speechVoice, float timeElapsed, MonoBehaviour mono)
    {
        if (isSTTDebug)
        {
            mono.StartCoroutine(ConvertSpeechToTextCoroutine(speechVoice, timeElapsed));
        }
        else
        {
            AzureSpeechToText(speechVoice, timeElapsed);
            return;
        }
    }

    public IEnumerator ConvertSpeechToTextCoroutine(byte[] speechVoice, float timeElapsed)
    {
        byte[] sendBytes = ConvertAudioByteToWavFormat(speechVoice, timeElapsed);

        string apiUrl = $"https://japaneast.stt.speech.microsoft.com/speech/recognition/conversation/cognitiveservices/v1?language=ja-JP&format=detailed";

        UnityWebRequest request = new UnityWebRequest(apiUrl, UnityWebRequest.kHttpVerbPOST);
        request.SetRequestHeader("Ocp-Apim-Subscription-Key", sttKey);
        request.SetRequestHeader("Content-Type", "audio/wav");

        request.uploadHandler = new UploadHandlerRaw(sendBytes);
        request.downloadHandler = new DownloadHandlerBuffer();

        // APIリクエストを送信
        yield return request.SendWebRequest();

        // On a connection or protocol error this path only logs, so QuestionByVoiceInput is not
        // called.
        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            Debug.LogWarning(request.downloadHandler.text);

            // With the detailed format, the recognized text is read from DisplayText; if that
            // field is missing, the text passed on is null.
            var json = Valve.Newtonsoft.Json.Linq.JObject.Parse(request.downloadHandler.text);

            string text = (string)json["DisplayText"];
            Debug.Log(text);

            QuestionByVoiceInput(text);
        }
    }

    public void AzureSpeechToText(byte[] speechVoice, float timeElapsed)
    {
        // Reset on each call, so each new recording gets its own three retries.
        countRetryRequest = 0;

        var azureSpeechToTextContainer = AzureSpeechToTextContainer.GetRequestData(ConvertAudioByteToWavFormat(speechVoice, timeElapsed));
        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("virtual_human/speech_to_text", WebRequestManager.ReceiveType.Json, azureSpeechToTextContainer,
        () =>
        {
            var response = AzureSpeechToTextContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

            // A non-OK result shows an error popup and delivers nothing to QuestionByVoiceInput.
            if (response.__bas.result == "OK")
            {
                string text = response.__dat.textMessage;
                
                QuestionByVoiceInput(text);
            }
            else
            {
                ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
            }
        }, 
        (errorCode, container) =>
        {
            FaildRequestAction(errorCode);
        });
    }

    private void FaildRequestAction(int errorCode)
    {
        if(errorCode == DUMMY_ERROR_CODE)
        {

            QuestionByVoiceInput(ErrorSTT);
            return;
            
        }
        // Allows up to three retries through RetryRequest; the fourth failure ends the request,
        // logs the code and reports ErrorSTT.
        countRetryRequest++;
        if (countRetryRequest > MAX_RETRY_REQ_STT)
        {
            SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
            Debug.LogError($"STT Error {errorCode}");
            QuestionByVoiceInput(ErrorSTT);
			
		}
		else
        {
            SingletonMonoBehaviour<WebRequestManager>.Instance.RetryRequest();
        }
    }

    private byte[] ConvertAudioByteToWavFormat(byte[] audioBytesOri, float timeElapsed)
    {
        float[] floatArray = DecodeToFloatArray(audioBytesOri);

        // Frequency and channel count come from the clip MMVVEngine returns, and the decoded
        // samples are interpreted with that format.
        AudioClip ac = MMVVEngine.GetAudioClip();
        int frequency = ac.frequency;
        int channels = ac.channels;

        // Length in samples per channel is seconds times frequency; for example, 2.5 s at 16000 Hz
        // gives 40000. SetData fills the clip from offset 0.
        var clip = AudioClip.Create("userVoice", (int)(timeElapsed * frequency), channels, frequency, false);
        clip.SetData(floatArray, 0);

        if (isPlayVoiceInput)
        {
            VoiceInputCheckSource.clip = clip;
            VoiceInputCheckSource.Play();
        }

        // WavUtility encodes the clip as WAV bytes for the request body.
        return WavUtility.FromAudioClip(clip);
    }

    // 16bitのbyte配列をFloatに変換
    public float[] DecodeToFloatArray(byte[] audioBytes)
    {
        // 結果格納用のfloat配列を作る
        var decodedArray = new float[audioBytes.Length / 2];
        // With max 1 and offset 0, the scale and shift leave each sample unchanged.
        float max = 1.0f;
        float offset = 0.0f;
        // Combines two bytes per sample in machine byte order; on little-endian hardware, bytes
        // 0x00, 0x80 give -32768, hence -1.0. An odd trailing byte is dropped.
        for (int i = 0; i < decodedArray.Length; i++)
        {
            // 2つ隣のbyteを結合して16bitに変換して32768で割る
            var decodedFloat = BitConverter.ToInt16(new byte[] { audioBytes[i * 2], audioBytes[i * 2 + 1] }, 0)
                / 32768.0f * max + offset;
            decodedArray[i] = decodedFloat;
        }
        return decodedArray;
    }
}

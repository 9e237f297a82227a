/*
 * Connects a voice component to the network send and receive paths. It keeps a list of player IDs
 * for multicast, chooses recipients in OnSendVoice from the configured stream type, and hands
 * received payloads to PlaybackVoiceData. The encode and decode hooks, Awake, Start and OnDestroy
 * pass straight to the base class, OnBps forwards the measured rate to registered callbacks, and
 * Update only calls UpdateChatState. Unity adds the required microphone, AudioSource and streaming
 * player components along with this one.
 */
using UnityEngine;
using System.Collections.Generic;
using PelnoTia.VoiceChat.Codec.Opus;

namespace PelnoTia.VoiceChat
{
  /// <summary>
  /// モノビットのネットワークに於けるボイスチャット機能を提供するコンポーネント
  /// </summary>
  [RequireComponent(typeof(NormerelMicrophone))]
  [RequireComponent(typeof(AudioSource))]
  [RequireComponent(typeof(NormerelStreamingPlayer))]
  [AddComponentMenu("Normerel Voice Chat/Normerel Voice")]
  public class NormerelVoice : NormerelVoiceBase
  {
    /// <summary>Unicast/位置あり、Multicast/位置なし、Broadcast/位置なしを設定する</summary>
    [SerializeField]
    private StreamType m_SendStreamType;
    /// <summary>
    /// OnSendVoice handles only BROADCAST and MULTICAST; any other value sends nothing.
    /// </summary>
    public StreamType SendStreamType
    {
        get
        {
            return m_SendStreamType;
        }
        set
        {
            m_SendStreamType = value;
        }
    }

    #region IMPLEMENT_NORMEREL_VOICE_MANAGER_FUNCTION

    /// <summary>Multicast送信先のゲームオブジェクトIDを格納するリスト</summary>
    private List<int> m_MulticastPlayerIdList = new List<int>();

    /// <summary>
    /// Multicastの送信先を追加します.
    /// </summary>
    /// <param name="targetPlayerId">送信先のゲームオブジェクトID</param>
    public void AddMulticastTarget(int targetPlayerId)
    {
        // Duplicates are ignored, so an ID added through this method appears at most once.
        if (!m_MulticastPlayerIdList.Contains(targetPlayerId))
        {
            m_MulticastPlayerIdList.Add(targetPlayerId);
        }
    }

    /// <summary>
    /// Multicastの送信先を追加します.
    /// </summary>
    /// <param name="targetPlayer">送信先</param>
    public void AddMulticastTarget(NormerelPlayer targetPlayer)
    {
        // A null player is ignored; otherwise its ID goes through the duplicate check above.
        if (targetPlayer == null)
          return;

        AddMulticastTarget(targetPlayer.ID);
    }

    /// <summary>
    /// Multicastの送信先を削除します.
    /// </summary>
    /// <param name="targetPlayerId">送信先</param>
    public void RemoveMulticastTarget(int targetPlayerId)
    {
        // List.Remove deletes only the first match, which is enough while IDs are added through
        // AddMulticastTarget.
        if (m_MulticastPlayerIdList.Contains(targetPlayerId))
        {
            m_MulticastPlayerIdList.Remove(targetPlayerId);
        }
    }

    /// <summary>
    /// Multicastの送信先を削除します.
    /// </summary>
    /// <param name="targetPlayer">送信先</param>
    public void RemoveMulticastTarget(NormerelPlayer targetPlayer)
    {
        if (targetPlayer == null)
          return;

        RemoveMulticastTarget(targetPlayer.ID);
    }

    /// <summary>
    /// Multicastの送信先を設定します.
    /// </summary>
    /// <param name="targetPlayerIds">送信先の配列</param>
    public void SetMulticastTarget(int[] targetPlayerIds)
    {
        if (targetPlayerIds == null)
            return;
        // Replaces the list with a copy of the array, keeping order and any duplicates; null
        // leaves the current list unchanged.
        m_MulticastPlayerIdList = new List<int>(targetPlayerIds);
    }

    /// <summary>
    /// Multicastの送信先を設定します.
    /// </summary>
    /// <param name="targetPlayers">送信先の配列</param>
    public void SetMulticastTarget(NormerelPlayer[] targetPlayers)
    {
        if (targetPlayers == null)
            return;

        int targetCount = targetPlayers.Length;

        // Builds a new list sized to the array; unlike AddMulticastTarget, no duplicate check is
        // made.
        m_MulticastPlayerIdList = new List<int>(targetCount);

        for (int i = 0; i < targetCount; ++i)
            m_MulticastPlayerIdList.Add(targetPlayers[i].ID);
    }

    /// <summary>
    /// Multicastの送信先をクリアします.
    /// </summary>
    public void ClearMulticastTarget()
    {
        // Clears in place, so a list obtained earlier from GetMulticastTarget is emptied too.
        m_MulticastPlayerIdList.Clear();
    }

    /// <summary>
    /// Multicastの送信先を返します.
    /// </summary>
    public List<int> GetMulticastTarget()
    {
        // Returns the live list, not a copy: changes by the caller alter the targets, and a later
        // SetMulticastTarget swaps in a new list the caller will not see.
        return m_MulticastPlayerIdList;
    }

    /// <summary>
    /// Multicastの送信先を配列で返します.
    /// </summary>
    public int[] GetMulticastTargetArray()
    {
        // Returns a snapshot that later changes to the targets do not affect.
        return m_MulticastPlayerIdList.ToArray();
    }

    public delegate void VoiceDataBpsCallback(int p0);
    /// <summary>
    /// Starts as an empty delegate so OnBps can invoke it without a null check.
    /// </summary>
    private NormerelVoice.VoiceDataBpsCallback m_onVoiceDataBps = (int bps) => { };

    /// <summary>
    /// ボイスデータのbpsを受け取るコールバック設定関数
    /// </summary>
    /// <param name="callback">呼ばれるコールバック関数.</param>
    public void SetCallVoiceDataBps(NormerelVoice.VoiceDataBpsCallback callback)
    {
      // Callbacks are combined with +=, so registering the same one twice calls it twice.
      this.m_onVoiceDataBps += callback;
    }

    /// <summary>
    /// マイクエラー時のコールバック.
    /// </summary>
    /// <remarks>
    /// マイクのデバイスで問題が発生した時に呼ばれるコールバック関数を設定する.
    /// </remarks>
    /// <param name="onError">呼ばれるコールバック関数.</param>
    public bool SetMicrophoneErrorHandler(NormerelMicrophone.MicrophoneErrorHandler onError)
    {
        // Returns false and registers nothing when no microphone is available.
        if (m_microphone == null)
        {
            return false;
        }
        m_microphone.onMicrophoneError += onError;
        return true;
    }

    /// <summary>
    /// マイクが再起動した時のコールバック.
    /// </summary>
    /// <remarks>
    /// マイクのデバイスを再起動した時に呼ばれるコールバック関数を設定する.
    /// </remarks>
    /// <param name="onRestart">呼ばれるコールバック関数.</param>
    public bool SetMicrophoneRestartHandler(NormerelMicrophone.MicrophoneRestartHandler onRestart)
    {
        if (m_microphone == null)
        {
            return false;
        }
        m_microphone.onMicrophoneRestart += onRestart;
        return true;
    }

    /// <summary>
    /// NormerelVoiceコンポーネントを提供します.
    /// </summary>
    /// <remarks>
    /// 指定したコンポーネントから取得します。
    /// </remarks>
    /// <returns>NormerelVoiceコンポーネント</returns>
    /// <seealso cref="NormerelVoice"/>
    public static NormerelVoice Get(Component component)
    {
      // Returns null for a null component or when the object has no NormerelVoice.
      if (component == null)
        return null;

      return component.GetComponent<NormerelVoice>();
    }
    #endregion// IMPLEMENT_NORMEREL_VOICE_MANAGER_FUNCTION

    public override bool OnBeginEncode(int channels, int samplingRate)
    {
      return base.OnBeginEncode(channels, samplingRate);
    }

    public override bool OnPreEncode(float[] voice, int channels, int samplingRate)
    {
      return base.OnPreEncode(voice, channels, samplingRate);
    }

    public override void OnBps(int bps)
    {
      // Invokes every callback registered through SetCallVoiceDataBps.
      m_onVoiceDataBps(bps);
    }

    public override void OnEndEncode()
    {
      base.OnEndEncode();
    }

    public override bool OnBeginDecode(int channels, int samplingRate)
    {
      return base.OnBeginDecode(channels, samplingRate);
    }

    public override bool OnPreDecode(float[] decodeVoice, int channels, int samplingRate)
    {
      return base.OnPreDecode(decodeVoice, channels, samplingRate);
    }

    public override void OnEndDecode(bool success)
    {
      base.OnEndDecode(success);
    }

    public override void OnSendVoice(bool debugMode, object[] header, byte[] voice, int voice_size)
    {
        switch (SendStreamType)
        {
            case StreamType.BROADCAST:
                // debugModeがTrueのときはみんなに送りつつ自分にも送る
                NormerelTargets e = (debugMode) ? NormerelTargets.All : NormerelTargets.Others;
                if (null != onSendVoice)
                    onSendVoice(m_VoiceTarget, e, new int[0], ReliableMode, Encrypt, header, voice, voice_size);
                break;
            case StreamType.MULTICAST:
                // This is a copy of the target list; adding the target player below affects
                // only this send.
                List<int> playerIds = new List<int>(GetMulticastTarget());
                // If the target's ID is already listed, m_DebugMode becomes true; if it is absent
                // and debugMode is set, the ID is added for this send and m_DebugMode keeps its
                // previous value; if it stays absent, m_DebugMode becomes false.
                if (m_VoiceTarget != null)
                {
                    // 送りたいキャラクターにTarget対象のキャラクターがいる場合はデバッグモードをTrue
                    if (playerIds.Contains(m_VoiceTarget.TargetPlayer.ID))
                        m_DebugMode = true;

                    // debugModeがTrueはTargetのキャラクターも送信先に追加する。playerIDsに指定したキャラクターがいなかった場合Errorとなるので除外しておく
                    if (debugMode && !playerIds.Contains(m_VoiceTarget.TargetPlayer.ID))
                        playerIds.Add(m_VoiceTarget.TargetPlayer.ID);

                    // 送りたいキャラクターにTarget対象のキャラクターがいない場合はデバッグモードをFalse
                    if (!playerIds.Contains(m_VoiceTarget.TargetPlayer.ID))
                        m_DebugMode = false;

                    // Sends with LimitedPlayer and the copied IDs; an empty list sends nothing.
                    if (playerIds.Count > 0 && onSendVoice != null)
                        onSendVoice(m_VoiceTarget, NormerelTargets.LimitedPlayer, playerIds.ToArray(), ReliableMode, Encrypt, header, voice, voice_size);
                }
                else
                {
                    // Without a voice target, multicast logs a warning and sends nothing.
                    Debug.LogWarning(Private.PrivateClass.GetString25());
                }
                break;
        }
    }


    /// <summary>
    /// 受信した音声を再生する
    /// </summary>
    /// <param name='voice'>再生する音声</param>
    /// <param name='voice_size'>再生する音声のサイズ</param>
    public void OnRecievedVoice(object[] parameters, byte[] voice, int voice_size)
    {
      // Forwards to PlaybackVoiceData, passing the inverse of ReliableMode and two false flags.
      PlaybackVoiceData(parameters, voice, voice_size, (!ReliableMode), false, false);
    }

    /// <summary>
    /// 初期化.<br/>
    /// </summary>
    public override void Awake()
    {
      base.Awake();
    }

    /// <summary>
    /// Awake終了フレーム到達後に実行される.
    /// </summary>
    public override void Start()
    {
      base.Start();
    }

    /// <summary>
    /// 更新処理.
    /// </summary>
    public override void Update()
    {
      // Does not call base.Update; only UpdateChatState runs each frame.
      UpdateChatState();
    }

    /// <summary>
    /// NormerelVoiceBase.OnDestroy
    /// </summary>
    public override void OnDestroy()
    {
      base.OnDestroy();
    }
  };
}

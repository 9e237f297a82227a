/*
 * Plays a stream of received voice frames through a looping AudioClip on the object's AudioSource.
 * Start calls SetPlaybackSettings, which frees any earlier decoder and ring buffer, works out
 * frame, lag and delay sizes in samples, and builds the decoder, ring buffer and clip. Decode
 * turns received bytes into float PCM, either through the Opus decoder into a ring-buffer slot or
 * by direct conversion. PlayVoice applies gain, writes the samples at a wrapping clip offset and
 * starts playback once enough frames are buffered. Update compares the absolute play position with
 * the total written, stopping when playback catches up and seeking forward when it falls too far
 * behind.
 */
namespace PelnoTia.VoiceChat
{
  using UnityEngine;
  using Audio;
  using PelnoTia.VoiceChat.Codec.Opus;
  using Debug = UnityEngine.Debug;

  /// <summary>
  /// AudioClipを使用した音声再生を行うクラス.
  /// </summary>
  public sealed class NormerelStreamingPlayer : VoiceBehaviour
  {
      /// <summary>送信側のエンコード設定値</summary>
      public OpusCodec OpusCodecProp
      {
      // Must be assigned before Start, which reads its channels, decode sampling rate, bits per
      // sample and compressed bit rate.
      get;
      set;
      }

      /// <summary>送信側のサンプル数</summary>
      public FrameSizeMs FrameSizeMsProp
      {
      // Cast to int as milliseconds in SetPlaybackSettings; e.g. 20 ms at 48000 Hz gives 960
      // samples per frame.
      get;
      set;
      }

      /// <summary>3Dサラウンド設定値</summary>
      private bool m_is3DSurround = true;
      /// <summary>3Dサラウンドが有効か否か</summary>
      public bool Surround3D
      {
      get
      {
          return this.m_is3DSurround;
      }
      set
      {
          // Only read in SetPlaybackSettings, so a change here alters spatialBlend only after the
          // settings are applied again.
          m_is3DSurround = value;
      }
      }

      /// <summary>デバッグ設定値</summary>
      public bool DebugModeProp
      {
      get;
      set;
      }

    /// <summary>再生に入ったサンプル数</summary>
    internal long TotalWriteSample
    {
      get
      {
        // Counted in per-channel samples since the last reset in SetPlaybackSettings or StopVoice;
        // unlike the clip write offset it grows without wrapping.
        return this.m_nTotalWriteSample;
      }
    }

    /// <summary>
    /// 現在再生しているボイスのゲインをデシベル単位で取得します.
    /// </summary>
    /// <remarks>
    /// 現在再生しているボイスの音量を取得します。
    /// デシベル単位の値で音量を取得します。
    /// この取得できる値は以下の用に計算できます。
    /// 音量＝20 * log10(ゲイン)
    /// </remarks>
    /// <seealso cref="CurrentGainDecibel"/>
    /// <value>デシベル単位で現在再生しているボイスのゲイン</value>
    [SerializeField]
    [Range(-96, 96)]
    int m_CurrentGainDecibel = 0;
    /// <summary>
    /// PlayVoice turns this into a linear factor 10^(dB/20) on every call; e.g. 6 dB gives about
    /// 1.995 and -20 dB gives 0.1, while 0 skips scaling entirely.
    /// </summary>
    public int CurrentGainDecibel { get { return m_CurrentGainDecibel; } set { this.m_CurrentGainDecibel = value; } }

    /// <summary>
    /// 再生バッファのフレーム数を取得・設定します.
    /// </summary>
    /// <remarks>
    /// 再生バッファのフレーム数を設定し、その値を再生/AudioSourceにも設定します。
    /// </remarks>
    /// <returns>変更した再生バッファのフレーム数</returns>
    [SerializeField]
      int m_BufferCount = 10;
    /// <summary>
    /// Used twice: PlayVoice waits for this many writes before the first Play, and
    /// SetPlaybackSettings adds one frame to it for the resync delay; e.g. 10 with 960-sample
    /// frames gives a delay of 10560 samples.
    /// </summary>
    public int BufferCount { get {return this.m_BufferCount;} set { this.m_BufferCount = value; } }

    /// <summary>
    /// 再生バッファを確保するための時間（ミリ秒）を取得・設定します.
    /// </summary>
    /// <returns>変更した時間（ミリ秒）</returns>
    [SerializeField]
    int m_AllowLagMs = 500;
    /// <summary>
    /// Converted to samples in SetPlaybackSettings; e.g. 500 ms at 48000 Hz allows 24000 extra
    /// samples of lag before Update seeks forward.
    /// </summary>
    public int AllowLagMs { get { return this.m_AllowLagMs; } set { this.m_AllowLagMs = value; } }

    /// <summary>
    /// 単一AudioClip再生サイズを取得・設定します.
    /// </summary>
    /// <returns>変更した再生サイズ</returns>
    [SerializeField]
    int m_ClipPlaybackSec = 3;
    /// <summary>
    /// Sets the clip length requested in SetPlaybackSettings as sampling rate times channels times
    /// seconds; changes take effect only when the settings are applied again.
    /// </summary>
    public int ClipPlaybackSec { get { return this.m_ClipPlaybackSec; } set { this.m_ClipPlaybackSec = value; } }

    /// <summary>
    /// デコードした際のチャンネル数を取得します.
    /// </summary>
    /// <returns>デコードした際のチャンネル数</returns>
    public int DecodeChannels
    {
      get; private set;
    }

    /// <summary>
    /// デコードした際のサンプリングレートを取得します.
    /// </summary>
    /// <returns>デコードした際のサンプリングレート</returns>
    public int DecodeSamplingRate
    {
      get; private set;
    }

    /// <summary>
    /// デコードした際のビットレートを取得します.
    /// </summary>
    /// <returns>デコードした際のビットレート</returns>
    public int DecodeBitsPerSample
    {
      get; private set;
    }

    /// <summary>
    /// デコードした際のPCMデータにおける1秒あたりのビット数を取得します.
    /// </summary>
    /// <returns>デコードした際のPCMデータにおける1秒あたりのビット数</returns>
    public int DecodeCompressedBitRate
    {
      get; private set;
    }

    /// <summary>
    /// 再生の準備が完了したか否か.
    /// </summary>
    public bool isPlayerStarting
    {
      // Set true at the end of a successful SetPlaybackSettings; StopVoice and PauseVoice leave it
      // as it is.
      get; private set;
    }

    /// <summary>
    /// 再生に入ったサンプル数
    /// </summary>
    private long m_nTotalWriteSample = 0;

    /// <summary>
    /// 使用するAudioClip
    /// </summary>
    private AudioClipWrapper m_clip = null;

    /// <summary>
    /// AudioClipに書き込むための呼出し書き込みポジション.
    /// </summary>
    private int m_nWriteOffset = 0;

    /// <summary>
    /// 使用するオーディオリソース
    /// </summary>
    private AudioSource m_audioSource = null;

    /// <summary>
    /// PCMデータをデコードするOpusDecoder
    /// </summary>
    private VoiceDecoder m_decoder = null;

    /// <summary>
    /// デコード用のリングバッファ
    /// </summary>
    private RingBuffer<float> m_RingBuf = null;

    /// <summary>
    /// 状態を取得するための再生ポジション
    /// </summary>
    private uint m_nPlayCount = 0;

    /// <summary>
    /// 前回の再生サンプル位置(AudioSource毎)
    /// </summary>
    private int m_nLastPcmPos = 0;

    /// <summary>
    /// まだバッファを溜めている状態のフレーム数.
    /// </summary>
    private int m_nBufferingCount = 0;

    /// <summary>
    /// Clipの総サンプル数（単一チャンネル）
    /// </summary>
    private int m_nSampleLength = 0;

    /// <summary>
    /// 再生するフレームのサンプル数（単一チャンネル）.
    /// </summary>
    private int m_frameSamples = 0;

    /// <summary>
    /// AudioClip 一周したときのサンプル数（単一チャンネル）.
    /// </summary>
    private int m_clipSamples = 0;

    /// <summary>
    /// 再生中か否か.
    /// </summary>
    /// <returns>再生中であれば true そうでなければ false</returns>
    public bool isPlaying
    {
      get
      {
        return (m_audioSource != null) ? m_audioSource.isPlaying : false;
      }
    }

    // 実際にAudioClipに書き込んだフレームの再生から、何フレーム後にまで余裕をもたせるか
    int m_nAllowLagSamples = 0;
    /// <summary>
    /// Samples left unplayed after Update resynchronises; SetPlaybackSettings sets it to
    /// BufferCount plus one frames.
    /// </summary>
    int m_nDelaySamples = 0;

    /// <summary>
    /// 直接の再生位置、-1をセットすると最後尾サンプルの再生位置をセットする
    /// </summary>
    /// <value>サンプル単位の再生位置</value>
    public int PlaySamplePos
    {
      set
      {
        if (m_audioSource == null)
        {
          return;
        }

        // Reduces an absolute position to an offset inside the clip; e.g. with a 144000-sample
        // clip, 300000 gives offset 12000 and a lap count of 2.
        int pos = value % m_clipSamples;
        // C# remainder keeps the sign of the value, so a negative input reaches this branch and is
        // replaced by the clip length instead of being wrapped.
        if (pos < 0)
        {
          pos = m_clipSamples;
        }

        // Storing the offset as the last seen position keeps the getter from counting a wrap on
        // its next read.
        m_audioSource.timeSamples = m_nLastPcmPos = pos;
        m_nPlayCount = (uint)(value / m_clipSamples);
      }

      get
      {
        if (m_audioSource == null)
        {
          return 0;
        }

        // timeSamples restarts at zero each time the looping clip wraps, so a reading below the
        // previous one means one more full lap; laps are only counted correctly if this getter is
        // read at least once per lap.
        int pos = m_audioSource.timeSamples;

        if (pos < m_nLastPcmPos)
        {
          m_nPlayCount++;
        }

        m_nLastPcmPos = pos;

        // Absolute position is laps times clip length plus offset; e.g. 2 laps of 144000 plus 5000
        // gives 293000.
        return (int)(m_nPlayCount * m_clipSamples + pos);
      }
    }

    /// <summary>
    /// 書き込み済みサンプルから現在のサンプルを引き、
    /// まだ再生していないサンプルを取得します。
    /// </summary>
    /// <returns>未再生のサンプル数</returns>
    public long RemainSamples
    {
      get
      {
        // Reading PlaySamplePos here also advances its lap counter, so this property has that side
        // effect.
        return m_nTotalWriteSample - PlaySamplePos; ;
      }
    }

    /// <summary>
    /// 残り何秒分の音声が再生バッファに残っているかを取得します。
    /// </summary>
    public double RemainTime
    {
      get
      {
        // SamplingRate is set in SetPlaybackSettings; e.g. 24000 remaining samples at 48000 Hz
        // gives 0.5 seconds.
        return ((double)RemainSamples / (double)this.SamplingRate);
      }
    }

    /// <summary>
    /// AudioClip一周分のフレーム数を取得する
    /// </summary>
    /// <returns>AudioClip一周分のフレーム数</returns>
    public int GetCountOfTotalFrameSample()
    {
        // Integer division drops a partial frame, e.g. 144000 / 960 gives 150; m_frameSamples
        // stays zero until SetPlaybackSettings has run.
        return m_clipSamples / m_frameSamples;
    }

    /// <summary>
    /// 音声データの出入力をログを利用し、確認できるようにする
    /// </summary>
    private bool m_IsEnableAudioLog = false;
    public bool IsEnableAudioLog { get { return this.m_IsEnableAudioLog; } set { this.m_IsEnableAudioLog = value; } }

    /// <summary>
    /// Selects the Decode path: true decodes Opus into a ring-buffer slot, false converts the raw
    /// bytes straight to floats.
    /// </summary>
    public bool OpusEnabled { get; set; }

    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public NormerelStreamingPlayer()
    {
      isPlayerStarting = false;
      m_IsEnableAudioLog = false; // falseのままであればログ出力はされない
    }

    /// <summary>
    /// 初期化.<br/>
    /// </summary>
    public void Awake()
    {
    }

    /// <summary>
    /// Awake終了フレーム到達後に実行される.
    /// </summary>
    public void Start()
    {
      // Uses the channel count from the codec settings and the rate it reports for decoding, so
      // OpusCodecProp must be set before this runs.
      SetPlaybackSettings(OpusCodecProp.Channels, OpusCodecProp.GetDecodeSamplingRate(OpusCodecProp.SamplingRateInfo.decodeSamplingRate));
    }
    /// <summary>
    /// 再生の設定を行う
    /// </summary>
    ///<remarks>
    /// 送信側の再生にて実施する
    /// デコーダーは送信側の設定値を使用、再生用サンプリングレートは再生最大値のレートにて対応する
    /// m_AllowLagSamples(再生時に遅延を許容する)、m_nDelaySamples(初回書き込みをした際に、何個分バッファを貯めた後に再生開始をするかの値)
    /// 再生するエンコード種別にて再生用FrameSizeを合わせる
    /// </remarks>
    public bool SetPlaybackSettings(int settingChannels, int settingSamplingRate)
    {
      // リングバッファ開放
      if (m_RingBuf != null)
      {
        // Releasing the old ring buffer and decoder first lets this method be called again to
        // reconfigure playback.
        m_RingBuf.Dispose();
        m_RingBuf = null;
      }
      if (m_decoder != null)
      {
        m_decoder.Clear();
        m_decoder = null;
      }

      // インスタンス初期化
      if (m_audioSource != null)
      {
        // Only the reference is dropped; the component is looked up again further down.
        m_audioSource = null;
      }

      // 変数初期化
      this.Channels = settingChannels;
      this.SamplingRate = settingSamplingRate;
      this.BitsPerSample = OpusCodecProp.BitsPerSample;
      this.BitRate = OpusCodecProp.CompressedBitRate;
      // Per-channel samples in one frame; e.g. 48000 Hz and 20 ms gives 960.
      m_frameSamples = settingSamplingRate * (int)FrameSizeMsProp / 1000;
      m_nAllowLagSamples = m_AllowLagMs * settingSamplingRate / 1000; // ミリ秒をサンプル数に変換し代入
      m_nDelaySamples = BufferCount * m_frameSamples + m_frameSamples; // 最終書き込みサンプルから何個バッファを貯めて再生するかを設定

      // 再生方式に合わせたデコーダーの設定
      this.DecodeChannels = settingChannels;
      this.DecodeSamplingRate = settingSamplingRate;
      this.DecodeBitsPerSample = OpusCodecProp.BitsPerSample;
      this.DecodeCompressedBitRate = OpusCodecProp.CompressedBitRate;

      // デコーダー生成
      m_decoder = new VoiceDecoder();
      if (m_decoder == null)
      {
        Debug.LogError(Private.PrivateClass.GetString9());
        return false;
      }

      // Init receives the frame duration in milliseconds, not in samples; on failure the method
      // returns before the ring buffer, clip and AudioSource are set up.
      bool successFlg = m_decoder.Init(DecodeChannels,
                                       DecodeSamplingRate,
                                       DecodeBitsPerSample,
                                       DecodeCompressedBitRate,
                                       (int)FrameSizeMsProp);
      if (!successFlg)
      {
        Debug.LogError(Private.PrivateClass.GetString10());
        return false;
      }

      // デコード用のリングバッファ生成
      m_RingBuf = new RingBuffer<float>(m_decoder.GetBufferSize(), 10);
      if (m_RingBuf == null)
      {
        Debug.LogError(Private.PrivateClass.GetString11());
        return false;
      }

      // 指定した秒数分の再生Buffer用
      m_nSampleLength = SamplingRate * this.Channels * m_ClipPlaybackSec;
      // Clipの生成
      m_clip = AudioClipWrapper.Create(m_nSampleLength, this.Channels, SamplingRate);
      // The count reported by the clip, not m_nSampleLength, is the lap length used by every
      // position calculation.
      m_clipSamples = m_clip.SampleCount;

      if (m_clip == null)
      {
        Debug.LogError(Private.PrivateClass.GetString12());
        return false;
      }

      // 再生設定
      m_audioSource = GetComponent<AudioSource>();
      if (m_audioSource == null)
      {
        gameObject.AddComponent<AudioSource>();
        m_audioSource = GetComponent<AudioSource>();

        if (m_audioSource == null)
        {
          Debug.LogError(Private.PrivateClass.GetString13());
          return false;
        }
      }

      // Looping lets the write offset and the play position wrap around the same clip; playback is
      // stopped and rewound so that PlayVoice decides when it starts.
      m_audioSource.clip = m_clip.Clip;
      m_audioSource.Stop();
      m_audioSource.timeSamples = 0;
      m_audioSource.loop = true;
      m_audioSource.spatialBlend = !m_is3DSurround ? 0.0f : 1.0f;

      // 再生準備完了
      isPlayerStarting = true;

      // サンプル位置、バッファリング等の初期化
      m_nWriteOffset = 0;
      // All counters are reset together because positions are only meaningful relative to the new
      // clip.
      m_nTotalWriteSample = 0;
      m_nBufferingCount = 0;
      m_nLastPcmPos = 0;
      m_nPlayCount = 0;

      return true;
    }

    /// <summary>
    /// 更新処理.
    /// </summary>
    public void Update()
    {

        // Does nothing while stopped or paused, so buffering in PlayVoice is left alone.
        if (m_audioSource != null && m_audioSource.isPlaying)
        {

            // Reading the position once per frame also keeps the lap counter in step.
            int pos = PlaySamplePos;

            // Playback has reached the last written frame: e.g. with 96000 samples written and
            // 960-sample frames, any position past 95040 stops playback and resets the counters,
            // so the next PlayVoice buffers again.
            if (pos > m_nTotalWriteSample - m_frameSamples)
            {

                // Playing Done
                if (m_IsEnableAudioLog)
                {
                    // Logged at error level, and only when audio logging is enabled.
                    Debug.LogError(string.Concat(new object[] {
                                   mrs.DateTime.Now(), Private.PrivateClass.GetString14(), pos,
                                   Private.PrivateClass.GetString15(), m_nTotalWriteSample,
                                   Private.PrivateClass.GetString16(), (m_nTotalWriteSample - pos),
                                   Private.PrivateClass.GetString17(), m_frameSamples,
                                   Private.PrivateClass.GetString18(), m_BufferCount,
                                   Private.PrivateClass.GetString19(), m_clipSamples }));
                }

                StopVoice();

                return;

            }
            else if (m_audioSource.isPlaying)
            {// 再生のみ

                // Earliest acceptable position is writes minus delay minus lag; e.g. 200000
                // written, a 10560 delay and a 24000 lag give 165440.
                long nSafeDelayPos = m_nTotalWriteSample - (m_nDelaySamples + m_nAllowLagSamples);

                if (pos < nSafeDelayPos)
                {// 現在(pos)の位置が書込み位置 - 余裕とするバッファから算出した位置より巻き戻っている場った場合
                    if (m_IsEnableAudioLog)
                    {
                        Debug.LogError(string.Concat(new object[] {
                                       mrs.DateTime.Now(), Private.PrivateClass.GetString20(), pos,
                                       Private.PrivateClass.GetString15(), m_nTotalWriteSample,
                                       Private.PrivateClass.GetString16(), (m_nTotalWriteSample - pos),
                                       Private.PrivateClass.GetString17(), m_frameSamples,
                                       Private.PrivateClass.GetString18(), m_BufferCount,
                                       Private.PrivateClass.GetString19(), m_clipSamples,
                                       Private.PrivateClass.GetString21(), nSafeDelayPos,
                                       Private.PrivateClass.GetString22(), m_nDelaySamples,
                                       Private.PrivateClass.GetString23(), m_nAllowLagSamples }));
                    }

                    // Jumps forward so that only the delay remains unplayed, e.g. to 189440 in the
                    // example above, skipping the stale audio in between; the setter splits it
                    // into lap and offset.
                    pos = (int)(m_nTotalWriteSample - m_nDelaySamples);
                    PlaySamplePos = pos;


                }
            }

        }

    }

    private void OnDestroy()
    {
      // The ring buffer is disposed only inside this check, that is when a clip is assigned to the
      // AudioSource.
      if (m_audioSource != null && m_audioSource.clip != null)
      {
        Object.Destroy(m_audioSource.clip);

        if (m_RingBuf != null)
        {
          m_RingBuf.Dispose();
          m_RingBuf = null;
        }
      }
    }

    /// <summary>OpusDecoderラッパーのデコード処理</summary>
    /// <param name='voice'>デコード対象のデータ</param>
    /// <param name='voice_size'>デコード対象のサイズ</param>
    public float[] Decode(byte[] voice, int voice_size)
    {
      // Returns null before SetPlaybackSettings has created the decoder.
      if (m_decoder == null)
      {
        return null;
      }

      if (OpusEnabled)
      {
        // The decoder fills this ring-buffer array, and that array, not the decoder's return
        // value, is what this method returns.
        float[] odata = m_RingBuf.WriteStart();
        int pcmCount = 0;

        float[] pcmArr = m_decoder.Decode(voice, voice_size, odata, out pcmCount);

        // A null result or zero decoded samples counts as failure and yields null.
        if (pcmArr == null || pcmCount == 0)
        {
          Debug.LogError(Private.PrivateClass.GetString24());
          return null;
        }

        return odata;
      }

      // Without Opus the payload is read as raw sample bytes and converted directly to floats.
      return ArrayConverter.ByteArrayToFloatArray( voice, voice_size );
    }

    public void Play()
    {
      // Relies on SetPlaybackSettings having assigned the AudioSource; a call while already
      // playing does nothing.
      if (this.m_audioSource.isPlaying)
      {
        return;
      }
        this.m_audioSource.Play();
    }

    /// <summary>
    /// 音声を再生する
    /// </summary>
    /// <remarks>
    /// 引数にに音声データを渡すと再生、バッファリングをする
    /// </remarks>
    /// <param name='voice'>再生する音声</param>
    /// <param name='delay_playback'>再生開始がバッファリングによって遅延されたかどうかを返り値として出力する参照変数</param>
    /// <returns>成功していればTRUE、失敗していればFALSE</returns>
    public bool PlayVoice(float[] voice, bool delay_playback = false)
    {

      // Fails when there is no AudioSource, i.e. before SetPlaybackSettings has succeeded.
      if (m_audioSource == null)
        return false;

      // Puts the clip back on the AudioSource if its reference was cleared.
      if (m_audioSource.clip == null && m_clip != null)
      {
        if (m_clip.Clip != null)
        {
          m_audioSource.clip = m_clip.Clip;
        }
      }

      // The first write after a reset arms the buffering countdown with BufferCount frames.
      if (m_nTotalWriteSample == 0)
      {
        m_nBufferingCount = m_BufferCount;
      }

      // Gain is applied in place, so the caller's array is modified.
      if(CurrentGainDecibel != 0)
      {
        float gain = Mathf.Pow(10, (float)CurrentGainDecibel / 20.0f);
        this.SetGain(voice, gain);
      }

      // クリップにセットする
      m_clip.WriteData(voice, m_nWriteOffset);

      // Offsets count per-channel samples, so the interleaved length is divided by the channel
      // count; e.g. 1920 floats in stereo advance 960, and the offset wraps at the clip length
      // while the total keeps growing.
      m_nWriteOffset += voice.Length / DecodeChannels;
      m_nWriteOffset %= m_clipSamples;
      m_nTotalWriteSample += voice.Length / DecodeChannels;

      // 再生開始判定
      if (!m_audioSource.isPlaying)
      {
        // Each write while stopped counts down; e.g. with BufferCount 10, playback starts on the
        // tenth write after a reset.
        m_nBufferingCount--;

        if (m_nBufferingCount <= 0)
        {
          // With delay_playback set the clip is still filled, but starting is left to the caller,
          // for example through Play.
          if(delay_playback)
          {
            return true;
          }
          m_audioSource.Play();
        }
      }

      return true;
    }

    /// <summary>
    /// 再生を一時停止する
    /// </summary>
    public void PauseVoice()
    {
      // Acts only while playing; this and StopVoice use m_audioSource and m_decoder directly, so
      // settings must have been applied.
      if (m_audioSource.isPlaying)
      {
        m_audioSource.Pause();

        m_decoder.Free();

        // Rebuilds the absolute position from the lap count and last offset, splits it again and
        // rewinds timeSamples to that offset; write counters are kept so writing can continue
        // after the pause.
        int total_pos = (int)m_nPlayCount * m_clipSamples + m_nLastPcmPos;
        m_nLastPcmPos = total_pos % m_clipSamples;
        m_audioSource.timeSamples = m_nLastPcmPos;
        m_nPlayCount = (uint)(total_pos / m_clipSamples);

        // 停止中は即座にバッファリング状態とする
        m_nBufferingCount = m_BufferCount;
      }
    }

    /// <summary>
    /// 再生を停止する.
    /// </summary>
    public void StopVoice()
    {
      if (m_audioSource.isPlaying)
      {
        // Stops, rewinds and clears every position counter so the next PlayVoice restarts
        // buffering at offset zero; when already stopped or paused, nothing is reset.
        m_audioSource.Stop();

        m_audioSource.timeSamples = 0;

        m_decoder.Free();

        m_nWriteOffset = 0;
        m_nTotalWriteSample = 0;
        m_nBufferingCount = 0;
        m_nLastPcmPos = 0;
        m_nPlayCount = 0;
      }
    }

    public void OnChangeBandWidth(OpusBandwidth bw)
    {
    }

    /// <summary>
    /// Scales every interleaved sample in place by the linear ratio computed in PlayVoice, without
    /// clamping.
    /// </summary>
    private void SetGain(float[] voice, float ratio)
    {
      int length = voice.Length;
      for(int i = 0; i < length; i++)
      {
        voice[i] *= ratio;
      }
    }
  };
}

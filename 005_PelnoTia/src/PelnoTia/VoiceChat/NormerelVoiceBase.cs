/*
 * Connects a microphone component and a streaming player found on the same object to one
 * OpusCodec, configured from the serialized settings in Awake. When the voice target becomes
 * local, UpdateChatState subscribes the virtual encode hooks and starts capture; when it becomes
 * remote, it unsubscribes them and stops capture. Incoming packets enter through
 * PlaybackVoiceData. It unpacks a four-value header, checks the version, and sends the packet
 * either to a reliable path that decodes and plays it, or to an unreliable path that first fills
 * sequence gaps with replacement frames. While playback runs, each packet moves a lost-index limit
 * forward. When playback is not running, packets at or below that limit are dropped. Subclasses
 * override the On* hooks to veto or forward encode, decode and send steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelnoTia.VoiceChat.Codec.Opus;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// Glue component: wires the sibling NormerelMicrophone and NormerelStreamingPlayer to one
	/// shared OpusCodec and routes incoming voice packets to decode and playback.
	/// </summary>
	public class NormerelVoiceBase : MonoBehaviour, IVoiceChatBase
	{
		// Public Event ////////////////////////////////////////////////////////////
		//
		//  OnSendVoice
		//	 送信データを取得するイベントです
		//
		public delegate void SendVoiceHandler(IVoiceTarget sender, NormerelTargets targets, int[] clientIDs, bool sendReliable, bool unreliable, object[] parameters, byte[] voice, int voice_size);
		public SendVoiceHandler onSendVoice;
		
		// プロパティ //////////////////////////////////////////////////////////////

		/// <summary>
		/// バージョン
		/// </summary>
		private const ushort version = 4352;
		
		/// <summary>
		/// バージョン
		/// </summary>
		public ushort Version
		{
			get
			{
				// Awake gives this constant to the microphone, and IsValidVersion compares
				// incoming headers against it. Packets carrying any other value are skipped
				// without decoding.
				return version;
			}
		}

		/// <summary>
		/// Opusコーデックプロパティ
		/// </summary>
		private OpusApi m_opusApi;
		/// <summary>
		/// Created once with the component and shared by reference: Awake hands this same instance
		/// to both the microphone and the player, so both always see the same codec settings.
		/// </summary>
		private readonly OpusCodec m_opusCodec = new OpusCodec();
		public OpusCodec OpusCodec{
			get{
				return m_opusCodec;
			}
		}

		/// <summary>
		/// This field and the other serialized settings below reach the codec, microphone and
		/// player only when Awake copies them. Setting a property later changes only the field. The
		/// exception is OpusEnabled, which also forwards the value to both components.
		/// </summary>
		[SerializeField]
		protected Codec.Opus.Application m_Application = Codec.Opus.Application.VoIP;

		//! Application
		public Codec.Opus.Application Application{
			set{
				m_Application = value;
			}
			get{
				return m_Application;
			}
		}

		[SerializeField]
		protected OpusSignal m_OpusSignal = OpusSignal.Voice;

		//! OpusSignal
		public OpusSignal OpusSignal{
			set{
				m_OpusSignal = value;
			}
			get{
				return m_OpusSignal;
			}
		}

		[SerializeField]
		protected EncodeMode m_EncodeMode = EncodeMode.VBR;

		//! EncodeMode
		public EncodeMode EncodeMode{
			set{
				m_EncodeMode = value;
			}
			get{
				return m_EncodeMode;
			}
		}

		[SerializeField]
		protected CompressedBitRatePreset m_compressedBitRatePreset = CompressedBitRatePreset.VoipLow;

		//! CompressedBitRatePreset
		public CompressedBitRatePreset CompressedBitRatePreset{
			set{
				m_compressedBitRatePreset = value;
			}
			get{
				return m_compressedBitRatePreset;
			}
		}

		[SerializeField]
		protected int m_nCompressedBitRate = 32000;

		//! CompressedBitRate
		public int CompressedBitRate{
			set{
				m_nCompressedBitRate = value;
			}
			get{
				return m_nCompressedBitRate;
			}
		}

		[SerializeField]
		protected OpusBandwidth m_bandWidth = OpusBandwidth.WideBand;

		//! OpusBandwidth
		public OpusBandwidth OpusBandwidth{
			set{
				m_bandWidth = value;
			}
			get{
				return m_bandWidth;
			}
		}

		[SerializeField]
		protected SampligRatePreset m_samplingRatePreset = SampligRatePreset.Medium;

		//! SampligRatePreset
		public SampligRatePreset SampligRatePreset{
			set{
				m_samplingRatePreset = value;
				// Setting the preset overwrites both EncodeSamplingRate and
				// DecodeSamplingRatePreset with the pair GetSamplingRate returns. Set the preset
				// first if either value is to be overridden by hand afterwards.
				var samplingRate = OpusCodec.GetSamplingRate(m_samplingRatePreset);
				EncodeSamplingRate = samplingRate.encodeSamplingRate;
				DecodeSamplingRatePreset = samplingRate.decodeSamplingRate;
			}
			get{
				return m_samplingRatePreset;
			}
		}

		[SerializeField]
		protected int m_encodeSamplingRate = 16000;

		//! EncodeSamplingRate
		public int EncodeSamplingRate{
			set{
				m_encodeSamplingRate = value;
			}
			get{
				return m_encodeSamplingRate;
			}
		}

		[SerializeField]
		protected DecodeSamplingRatePreset m_decodeSamplingRatePreset = 
			DecodeSamplingRatePreset.Preset_16000Hz;

		//! DecodeSamplingRatePreset
		public DecodeSamplingRatePreset DecodeSamplingRatePreset{
			set{
				m_decodeSamplingRatePreset = value;
			}
			get{
				return m_decodeSamplingRatePreset;
			}
		}

		[SerializeField]
		protected int m_complexity = 1;

		//! Complexity
		public int Complexity{
			set{
				m_complexity = value;
			}
			get{
				return m_complexity;
			}
		}

		[SerializeField]
		protected FrameSizeMs m_FrameSizeMs = FrameSizeMs.FrameSize40ms;

		//! FrameSizeMs
		public FrameSizeMs FrameSizeMs{
			set{
				m_FrameSizeMs = value;
			}
			get{
				return m_FrameSizeMs;
			}
		}

		[SerializeField]
		protected bool m_Surround3D = false;

		//! Surround3D
		public bool Surround3D{
			set{
				m_Surround3D = value;
			}
			get{
				return m_Surround3D;
			}
		}

		[SerializeField]
		protected bool m_VoiceActivityDetector = false;

		//! VoiceActivityDetector
		public bool VAD{
			set{
				m_VoiceActivityDetector = value;
			}
			get{
				return m_VoiceActivityDetector;
			}
		}

		[SerializeField]
		protected int m_TalkingThreshold = -30;

		//! TalkingThreshold
		public int TalkingThreshold{
			set{
				m_TalkingThreshold = value;
			}
			get{
				return m_TalkingThreshold;
			}
		}

		[SerializeField]
		protected int m_VADLatitude = 5;

		//! VADLatitude
		public int VADLatitude{
			set{
				m_VADLatitude = value;
			}
			get{
				return m_VADLatitude;
			}
		}

		[SerializeField]
		protected bool m_ReliableMode = true;

		//! ReliableMode
		public bool ReliableMode{
			set{
				m_ReliableMode = value;
			}
			get{
				return m_ReliableMode;
			}
		}

		[SerializeField]
		protected bool m_Encrypt = false;

		//! Encrypt
		public bool Encrypt{
			set{
				m_Encrypt = value;
			}
			get{
				return m_Encrypt;
			}
		}

		[SerializeField]
		protected bool m_DebugMode = false;

		//! DebugMode
		public bool DebugMode{
			set{
				m_DebugMode = value;
			}
			get{
				return m_DebugMode;
			}
		}

		[SerializeField]
		public bool m_ShowVoiceDataBps = false;
		
		//! ShowVoiceDataBps
		public bool ShowVoiceDataBps{
			set{
				m_ShowVoiceDataBps = value;
			}
			get{
				return m_ShowVoiceDataBps;
			}
		}

		[SerializeField]
		public bool m_OpusEnabled = true;

		//! OpusEnabled
		public bool OpusEnabled{
			set{
				m_OpusEnabled = value;
				// Before Awake has found the components, only the field changes, and Awake copies
				// it later. After Awake, the new value takes effect immediately on both
				// components.
				if(m_microphone != null){
					m_microphone.OpusEnabled = value;
				}
				if(m_player != null){
					m_player.OpusEnabled = value;
				}
			}
			get{
				return m_OpusEnabled;
			}
		}
		
		[SerializeField]
		public bool m_PlaybackVoiceLocalNoCheck = false;

		//! PlaybackVoiceLocalNoCheck
		public bool PlaybackVoiceLocalNoCheck{
			set{
				m_PlaybackVoiceLocalNoCheck = value;
			}
			get{
				return m_PlaybackVoiceLocalNoCheck;
			}
		}

		protected NormerelMicrophone m_microphone;
		public NormerelMicrophone Microphone{
			get{
				return m_microphone;
			}
		}
		protected NormerelStreamingPlayer m_player;
		public NormerelStreamingPlayer StreamingPlayer{
			get{
				return m_player;
			}
		}

		protected IVoiceTarget m_VoiceTarget;
		public IVoiceTarget VoiceTarget {
			get { 
				return m_VoiceTarget;
			}
			set {
				m_VoiceTarget = value;
			}
		}

		// 使用しない

		protected System.Collections.Hashtable customProperties {
			get;set;
		}

		// ローカルで呼ばれているかどうか
		protected bool isLocalPlayer {
			// Holds the state UpdateChatState last applied, not the live state. Comparing it with
			// isLocal is what limits subscription changes to moments when the target actually
			// changes.
			get;private set;
		}

		// ローカルプレイヤーであるかどうか
		public bool isLocal {
			get {
				// With no voice target assigned, the component counts as remote. Incoming packets
				// are then played back, and capture is never started.
				return m_VoiceTarget != null ? m_VoiceTarget.IsLocal : false;
			}
		}

		// ログを表示するかどうか
		public bool IsEnableAudioLog {
			get {
				return (null != m_player) ? m_player.IsEnableAudioLog : false;
			}
			set {
				if (null != m_player) {
					m_player.IsEnableAudioLog = value;
				}
			}
		}
		
		[SerializeField]
		private uint m_DelayedRecoverySilentTime = 500;
		public uint DelayedRecoverySilentTime {
			get {
				return m_DelayedRecoverySilentTime;
			}
			set {
				m_DelayedRecoverySilentTime = value;
			}
		}

		// 実行処理 ////////////////////////////////////////////////////////////////

		/// <summary>
		/// ユーザが再生されているかをチェックし、その状態に合わせて送受信処理を設定する
		/// </summary>
		public void UpdateChatState() {
			if (m_microphone == null) {
				return;
			}

			bool isLocal = this.isLocal;
			// The method acts only when the live state differs from the cached one. Calling it
			// every frame therefore does not add duplicate event handlers or restart capture.
			if(this.isLocalPlayer != isLocal) {
				this.isLocalPlayer = isLocal;
				if (this.isLocalPlayer) {
					// ローカル
					m_microphone.IsLocalPlayer = true;
					m_microphone.onBeginEncode += OnBeginEncode;
					m_microphone.onPreEncode += OnPreEncode;
					m_microphone.onEndEncode += OnEndEncode;
					// If capture cannot start, the handlers are removed again and capture is
					// stopped. isLocalPlayer stays true, so no retry happens until the target
					// turns remote and then local again.
					if (!m_microphone.StartCapture()) {
						m_microphone.onBeginEncode -= OnBeginEncode;
						m_microphone.onPreEncode -= OnPreEncode;
						m_microphone.onEndEncode -= OnEndEncode;
						m_microphone.StopCapture();
					}
				} else {
					// リモート
					m_microphone.IsLocalPlayer = false;
					m_microphone.onBeginEncode -= OnBeginEncode;
					m_microphone.onPreEncode -= OnPreEncode;
					m_microphone.onEndEncode -= OnEndEncode;
					m_microphone.StopCapture();
				}
			}
		}

		public virtual bool OnBeginEncode(int channels, int samplingRate)
		{
			// Returns the live target state rather than the cached isLocalPlayer. The microphone's
			// encode hook therefore answers false as soon as the target stops being local, even
			// before UpdateChatState runs.
			return isLocal;
		}
		public virtual bool OnPreEncode(float[] voice, int channels, int samplingRate)
		{
			return true;
		}
		public virtual void OnEndEncode()
		{
		}

		public virtual bool OnBeginDecode(int channels, int samplingRate)
		{
			// Returning false here makes PlaybackVoiceData skip the packet and call
			// OnEndDecode(false). Returning false from OnPreDecode has the same effect through the
			// playback path.
			return true;
		}
		public virtual bool OnPreDecode(float[] decodeVoice, int channels, int samplingRate)
		{
			return true;
		}
		public virtual void OnEndDecode(bool success)
		{
		}

		/// <summary>
		/// Awake subscribes this method to the microphone's onSendRPC. A subclass overrides it to
		/// send the encoded header and bytes over the network.
		/// </summary>
		public virtual void OnSendVoice(bool debugMode, object[] header, byte[] voice, int voice_size)
		{
		}
		/// <summary>
		/// Called once per second by CallVoiceDataBps with the microphone's running byte count,
		/// which is reset to zero immediately afterwards.
		/// </summary>
		public virtual void OnBps(int bps)
		{
		}
		
		// Voice Activity Detector ////////////////////////////////////////////////

		private float m_fReferance = 0.1f;

		// query decoder state
		public bool isDecoderStarting{
			get{
				// PlaybackVoiceData drops every packet while this is false, including when no
				// player was found.
				return m_player == null ? false : m_player.isPlayerStarting;
			}
		}

		// return true if valid version
		protected internal bool IsValidVersion(ushort cmpVersion)
		{
			return version == cmpVersion;
		}

		// return true if use reliable udp 
		protected internal bool IsReliableUDP()
		{
			return m_ReliableMode;
		}

		//! decodeVoice
		protected internal float[] VoiceDecoder(uint index, int channels, int samplingRate, byte[] voice, int voice_size, out int error)
		{
			error = 0;
			if(m_player == null){
				error = -1;
				return null;
			}

			// The player is reconfigured only when the packet's rate or channel count differs from
			// its current settings. If reconfiguration fails, the method returns null with error
			// left at 0.
			if(m_player.DecodeSamplingRate != samplingRate ||
				m_player.DecodeChannels != channels){
				bool iResult = m_player.SetPlaybackSettings(channels, samplingRate);
				if(!iResult){
					return null;
				}
			}

			var decodedVoice = m_player.Decode(voice, voice_size);
			return decodedVoice;
		}

		//! voice	 decode result data
		protected internal bool PlayVoice(float[] voice, bool delay_playback = false)
		{
			if(m_player == null){
				return false;
			}

			return m_player.PlayVoice(voice, delay_playback);
		}

		// return true if can reliable transmission
		private bool PlaybackVoice_ForReliable(uint indexOfSequence, int channels, int samplingRate, byte[] voice, int voice_size, bool delay_playback = false)
		{
			int error = 0;
			float[] decodeVoice = VoiceDecoder(indexOfSequence, channels, samplingRate, voice, voice_size, out error);
			// Only a missing player counts as a hard failure. A null result from a failed decode
			// or failed reconfiguration is still passed on to OnPreDecode and PlayVoice.
			if((decodeVoice == null) && (error == -1)){
				Debug.LogError(Private.PrivateClass.GetString26());
				return false;
			}

			if(!OnPreDecode(decodeVoice, channels, samplingRate)){
				return false;
			}

			// playback decode voice
			bool iResult = PlayVoice(decodeVoice, delay_playback);
			if(!iResult){
				Debug.LogError(Private.PrivateClass.GetString27());
			}

			// A failed PlayVoice call is only logged, so the packet still counts as handled and
			// OnEndDecode receives true.
			return true;
		}
		
		// return true if can reliable transmission
		private bool PlaybackVoice_ForUnreliable(uint indexOfSequence, int channels, int samplingRate, byte[] voice, int voice_size, bool delay_playback = false)
		{
			// A m_requireIndex of 0 means no packet has been seen yet, so the first packet skips
			// gap handling. Later packets enter this block only when their index differs from the
			// expected one.
			if((0 != m_requireIndex) && (m_requireIndex != indexOfSequence)){
				if(m_missingDecodeFrame == null){
					// The enum's numeric value is used as milliseconds: 40 ms at 16000 Hz gives
					// 640 zero samples. The buffer is sized at the first gap's rate and then
					// reused.
					int frameSize = (int)m_FrameSizeMs * samplingRate / 1000;
					m_missingDecodeFrame = new float[frameSize];
				}

				// A packet older than the expected index is dropped, which leads to
				// OnEndDecode(false). m_requireIndex does not move back.
				if(m_requireIndex > indexOfSequence){
					return false;
				}
				uint gap = indexOfSequence - m_requireIndex;
				uint frameMs = (uint)m_FrameSizeMs;
				// The fill is capped at the recovery silence time divided by the frame length,
				// with a minimum of 1. For example, expected 10, received 15, 500 ms and 40 ms
				// frames give maxFill 12 and count 5, so five silent frames are played before
				// packet 15.
				uint maxFill = (0 == frameMs) ? 1 : Math.Max(1u, m_DelayedRecoverySilentTime / frameMs);
				int count = (int)Math.Min(gap, maxFill);

				float[] decodedVoice = null;
				// For a gap of exactly one frame, the packet's own decoded audio replaces the
				// missing frame. If decoding returns null, silence is used instead.
				if(1 == count){
					int error = 0;
					decodedVoice = VoiceDecoder(indexOfSequence, channels, samplingRate, voice, voice_size, out error);
				}
				if(decodedVoice == null){
					decodedVoice = m_missingDecodeFrame;
				}

				for (int i = 0; i < count; i++) {
					bool iResult = PlayVoice(decodedVoice, delay_playback);
					if(!iResult){
						Debug.LogError(Private.PrivateClass.GetString27());
					}
				}
			}
			// The expected index moves past this packet before it is played, so the next in-order
			// packet passes without gap handling.
			m_requireIndex = indexOfSequence + 1;

			return PlaybackVoice_ForReliable(indexOfSequence, channels, samplingRate, voice, voice_size, delay_playback);
		}
		
		/// <summary>
		/// The next sequence index the unreliable path expects. PlaybackVoiceData also sets it when
		/// it discards a packet from the lost range.
		/// </summary>
		protected uint m_requireIndex = 0;
		private float[] m_missingDecodeFrame = null;

		public long RemainSamples{
			get{
				if(m_player == null){
					return 0;
				}
				return m_player.RemainSamples;
			}
		}
		public double RemainTime {
			get {
				if (m_player == null) {
					return 0;
				}
				return m_player.RemainTime;
			}
		}
		public long TotalWriteSample {
			get {
				if (m_player == null) {
					return 0;
				}
				return m_player.TotalWriteSample;
			}
		}

		//! PlaybackVoice	 Playback Voice Data
		public void PlaybackVoice()
		{
			if(m_player == null){
				return;
			}
			m_player.Play();
		}

		/// <summary>
		/// Zero turns off the check. While playback is running, every packet sets this to its index
		/// plus a recovery span. Once playback is not running, packets at or below this value are
		/// discarded.
		/// </summary>
		private uint m_MaxLostIndex = 0;
		public void PlaybackVoiceData(object[] parameters, byte[] voice, int voice_size, bool unreliable = false, bool delay_playback = false, bool ignore_allow_lag = false)
		{
			// The component's own voice is ignored unless local playback is forced or debug mode
			// is on.
			if(!m_PlaybackVoiceLocalNoCheck && isLocal && !m_DebugMode){
				return;
			}
			if(!isDecoderStarting){
				return;
			}

			// The header order is version (ushort), sequence index (uint), sampling rate (int) and
			// channel count (byte). Each value is unboxed to exactly that type, so any other boxed
			// type throws InvalidCastException.
			if(parameters.Length < 4){
				return;
			}
			if((null == voice) || (0 == voice.Length) || (0 == voice_size)){
				return;
			}

			ushort version = (ushort)parameters[0];
			uint indexOfSequence = (uint)parameters[1];
			int samplingRate = (int)parameters[2];
			int channels = (int)(byte)parameters[3];

			// 再生前か再生後か
			bool isPlaying = m_player.isPlaying;

			// 再生前かつ遅延回復用サイレンス再生後の最初の再生時はデータの確認を行う
			//   再生前で m_MaxLostIndex が存在する場合はサーバへの到着順序の確認を行う
			if(!ignore_allow_lag && !isPlaying && (0 < m_MaxLostIndex)){
				// 欠落データが復帰した場合は小さいので復帰した分開始の判定
				if(indexOfSequence <= m_MaxLostIndex){
					// 復帰したときは次の再生を期待する
					m_requireIndex = indexOfSequence != m_requireIndex ? indexOfSequence + 1 : m_requireIndex + 1;
					// The packet is discarded without decoding. In both branches of the line
					// above, m_requireIndex becomes indexOfSequence + 1; for example, 18 gives 19.
					return;
				}else{
					// This packet lies beyond the lost range while playback is not running. The
					// limit is cleared so this packet and the ones after it are decoded normally.
					if(this.IsEnableAudioLog == true){
						Debug.LogWarning(mrs.DateTime.Now() + Private.PrivateClass.GetString28() + indexOfSequence + Private.PrivateClass.GetString29() + m_MaxLostIndex + Private.PrivateClass.GetString30() + m_DelayedRecoverySilentTime);
					}
					// 順序が前後してしまいサイレンス再生後に再生が回復してしまった場合
					// いったん不明なので最大欠落をリセットする
					m_MaxLostIndex = 0;
				}
			}
			try {
				// The single-pass loop lets each rejection jump to the finally block with break. A
				// version mismatch skips both OnBeginDecode and OnEndDecode.
				do {
					// check version
					if (!IsValidVersion(version)) {
						break;
					}
	
					if (!OnBeginDecode(channels, samplingRate)) {
						OnEndDecode(false);
						break;
					}
					if (unreliable) {	// Unreliable
						if (!PlaybackVoice_ForUnreliable(indexOfSequence, channels, samplingRate, voice, voice_size, delay_playback)) {
							OnEndDecode(false);
							break;
						}
					} else {
						if (!PlaybackVoice_ForReliable(indexOfSequence, channels, samplingRate, voice, voice_size, delay_playback)) {
							OnEndDecode(false);
							break;
						}
					}
					OnEndDecode(true);
				} while(false);
			} finally {
				// Uses the isPlaying value captured before decoding. For example, 500 ms, 40 ms
				// frames and a BufferCount of 4 give 500/40 = 12, and rounding down to a multiple
				// of 4 leaves 12, so index 100 sets the limit to 112. A BufferCount of 0 gives 0.
				if(isPlaying){
					// 再生前は最大遅延回復値以内のデータが初めて来るまで監視し、再生後は最大遅延回復値を超えたロスト以下は処理しないように最大Indexを計算する
					uint count = (uint)m_player.BufferCount;
					uint delayResume = (0 == count) ? 0 : (m_DelayedRecoverySilentTime / (uint)m_player.FrameSizeMsProp / count * count);
					m_MaxLostIndex = indexOfSequence + delayResume;
				}
			}
		}

		//! PauseVoice
		public void PauseVoice()
		{
			if(null != m_player){
				m_player.PauseVoice();
			}
		}

		//! StopVoice
		public void StopVoice()
		{
			if(null != m_player){
				m_player.StopVoice();
			}
		}

		// return true if valid params
		public bool ConvertLinearToDb(float [] voice, ref float fVolume)
		{
			// Computes the RMS of the samples and converts it to decibels relative to m_fReferance
			// (0.1). An RMS of 0.1 gives 0 dB and 0.01 gives −20 dB. Silence produces log10(0),
			// which is clamped to −160.
			if (voice.Length == 0) {
				return false;
			}

			float fSum = 0.0f;
			int i;
			for (i = 0; i < voice.Length; i++) {
				fSum += voice[i] * voice[i];
			}
			float fDev = Mathf.Sqrt(fSum / voice.Length);

			fVolume = 20 * Mathf.Log10( fDev / m_fReferance );
			if(fVolume < -160){
				fVolume = -160;
			}

			return true;
		}

		public float CalcReferance(float value, float from_1, float to_1, float from_2, float to_2)
		{
			// Maps value linearly from [from_1, to_1] onto [from_2, to_2] without clamping. For
			// example, 5 mapped from [0, 10] onto [−60, 0] gives 5/10 × 60 − 60 = −30.
			return (value - from_1) / (to_1 - from_1) * (to_2 - from_2) + from_2;
		}

		////////////////////////////////////////////////////////////////////////////
		// 送信ビットレートを取得する
		Coroutine m_CallVoiceDataBps;
		IEnumerator CallVoiceDataBps()
		{
			while(true){
				yield return new WaitForSeconds( 1.0f );
				// After reporting, the count is reset to zero, so each report covers about one
				// second of sent data.
				if(m_microphone != null){
					OnBps(m_microphone.VoiceDataBps);
					m_microphone.VoiceDataBps = 0;
				}
			}
		}
		
		////////////////////////////////////////////////////////////////////////////
		// 録音に使用しているAudioClip取得
		public AudioClip GetAudioClip()
		{
			if(m_microphone == null){
				return null;
			}
			return m_microphone.GetAudioClip();
		}
		public int GetCaptureSamplingRate()
		{
			if(m_microphone == null){
				return 0;
			}
			return m_microphone.GetCaptureSamplingRate();
		}
		public int GetCaptureBufferSize()
		{
			if(m_microphone == null){
				return 0;
			}
			return m_microphone.GetCaptureBufferSize();
		}

		////////////////////////////////////////////////////////////////////////////
		// internal
		public virtual void Awake()
		{
			InternalBuffer.Initialize();
			
			m_opusApi = new OpusApi();
			if(m_opusApi == null){
				Debug.LogError(Private.PrivateClass.GetString31());
				return;
			}

			// Awake stops at the first missing component. The codec is then left unconfigured, and
			// later calls that check for a missing microphone or player do nothing.
			m_microphone = GetComponent<NormerelMicrophone>();
			if(m_microphone == null){
				Debug.LogError(Private.PrivateClass.GetString32());
				return;
			}

			m_player = GetComponent<NormerelStreamingPlayer>();
			if(m_player == null){
				Debug.LogError(Private.PrivateClass.GetString33());
				return;
			}

			// Opus Codecプロパティの設定
			m_opusCodec.Application = m_Application;
			m_opusCodec.OpusSignal = m_OpusSignal;
			m_opusCodec.EncodeMode = m_EncodeMode;
			m_opusCodec.CompressedBitRate = m_nCompressedBitRate;
			m_opusCodec.BandWidth = m_bandWidth;
			m_opusCodec.SamplingRateInfo = 
				new SamplingRateInfo{encodeSamplingRate = m_encodeSamplingRate, decodeSamplingRate = m_decodeSamplingRatePreset};
			m_opusCodec.Complexity = m_complexity;
			m_opusCodec.FrameSizeMs = m_FrameSizeMs;
			m_microphone.OpusCodecProp = m_opusCodec;
			m_player.OpusCodecProp = m_opusCodec;

			// UDPエンジン側にデータを送るコールバック関数を設定
			m_microphone.onSendRPC += OnSendVoice;

			// 非同期通信の帯域制限のコールバック
			m_opusCodec.onChangeBandWidth += m_microphone.OnChangeBandWidth;
			m_opusCodec.onChangeBandWidth += m_player.OnChangeBandWidth;

			/////////////////////
			// Set components
			/////////////////////

			// VoiceCaptureの初期設定
			m_microphone.enabled = true;
			m_microphone.Version = version;
			m_microphone.FrameSizeMsProp = m_FrameSizeMs;
			m_microphone.VoiceActivityDetectorProp = m_VoiceActivityDetector;
			m_microphone.TalkingThreshold = m_TalkingThreshold;
			m_microphone.DebugModeProp = m_DebugMode;
			m_microphone.SetVADLatitude(m_VADLatitude);
			m_microphone.ShowVoiceDataBps = m_ShowVoiceDataBps;
			m_microphone.VoiceDataBps = 0;
			m_microphone.OpusEnabled = OpusEnabled;

			// VoicePlayerの初期設定
			m_player.enabled = true;
			m_player.Surround3D = m_Surround3D;
			m_player.FrameSizeMsProp = m_FrameSizeMs;
			m_player.DebugModeProp = m_DebugMode;
			m_player.OpusEnabled = OpusEnabled;
		}

		public virtual void Start()
		{
			ArrayConverter.Initialize();

			// The rate coroutine starts only if ShowVoiceDataBps is already set at Start; setting
			// it later has no effect until the next Start.
			if(m_ShowVoiceDataBps){
				m_CallVoiceDataBps = StartCoroutine(CallVoiceDataBps());
			}
		}

		public virtual void Update()
		{
		}

		public virtual void OnDestroy()
		{
			// Cleanup runs only for a local player and reverses the local branch of
			// UpdateChatState: the handlers are removed and capture is stopped.
			if(isLocalPlayer && m_microphone != null){
				if(m_ShowVoiceDataBps){
					StopCoroutine(m_CallVoiceDataBps);
				}
				m_microphone.onBeginEncode -= OnBeginEncode;
				m_microphone.onPreEncode -= OnPreEncode;
				m_microphone.onEndEncode -= OnEndEncode;
				m_microphone.StopCapture();
			}
		}
	}
}

/*
 * Captures microphone audio through Unity's looping Microphone clip, cuts it into encoder-sized
 * frames, optionally gates them with a level-based voice detector, and hands each frame to
 * onSendRPC with a sequence header, either Opus-encoded or as raw floats. StartCapture reads the
 * format from OpusCodecProp, sets up the encoder, ring buffers and a 5-second clip, and registers
 * the instance in a static list. Update must then run each frame to poll the record position and
 * feed DoProcessed. The device name is static and shared, and changing it restarts every
 * registered instance, while StopCapture tears the capture down and marks the instance stopped.
 */
using Audio;
using PelnoTia.VoiceChat.Codec.Opus;
using Private;
using System;
using System.Collections.Generic;
using UnityEngine;
using Application = PelnoTia.VoiceChat.Codec.Opus.Application;

namespace PelnoTia.VoiceChat
{
    public sealed class NormerelMicrophone : VoiceBehaviour
    {
        private const string m_defDeviceName = null;
        private OpusEncoder m_encoder;
        /// <summary>
        /// Instances whose StartCapture succeeded; the static device-name setter restarts each of
        /// them. Created lazily on the first add.
        /// </summary>
        private static List<NormerelMicrophone> m_recordingMicrophones;
        /// <summary>
        /// One device name shared by all instances; StartCapture, StopCapture and Update all
        /// address the device through it.
        /// </summary>
        private static string m_deviceName;
        private AudioClipWrapper m_audioClip;
        /// <summary>
        /// Supplies the arrays Update reads clip frames into, sized from the encoder's capture
        /// frame length.
        /// </summary>
        private RingBuffer<float> m_RingBuf;
        /// <summary>
        /// Created only when the encode rate differs from the capture rate; supplies the output
        /// arrays for resampling in DoProcessed.
        /// </summary>
        private RingBuffer<float> m_ConvertRingBuf;
        private int m_minFreq;
        private int m_maxFreq;
        /// <summary>
        /// Rate the microphone actually records at: the encode rate clamped into the device's
        /// reported range, so it can differ from SamplingRate.
        /// </summary>
        private int m_captureSamplingRate;
        private int m_captureFrameSizeWithChannel;
        /// <summary>
        /// Step of the read cursor per frame, taken from the encoder's capture frame size.
        /// </summary>
        private int m_frameSize;
        /// <summary>
        /// Read cursor in clip samples; it trails Microphone.GetPosition and wraps to 0 at the
        /// clip's sample count.
        /// </summary>
        private int m_oldOffsetPos;
        /// <summary>
        /// Incremented before each send, so the first packet after construction carries 1;
        /// StartCapture does not reset it.
        /// </summary>
        private uint m_indexOfSequence;
        /// <summary>
        /// Voice-detector hangover: m_detectCount counts consecutive quiet frames, and
        /// m_isVoiceDetected stays true until that count exceeds m_detectCountMax.
        /// </summary>
        private int m_detectCountMax;
        private int m_detectCount;
        private bool m_isVoiceDetected;
        /// <summary>
        /// The begin and pre-encode handlers can veto a frame by returning false, and a true result
        /// from onMicrophoneError makes Update stop capture after a failed read.
        /// </summary>
        public NormerelMicrophone.BeginEncodeHandler onBeginEncode;
        public NormerelMicrophone.PreEncodeHandler onPreEncode;
        public NormerelMicrophone.EndEncodeHandler onEndEncode;
        public NormerelMicrophone.SendRpcHandler onSendRPC;
        public NormerelMicrophone.MicrophoneErrorHandler onMicrophoneError;
        public NormerelMicrophone.MicrophoneRestartHandler onMicrophoneRestart;
        /// <summary>
        /// m_bStopCapture is set only by StopCapture and cleared by StartCapture; while it is set,
        /// IsCapture no longer caches the recording state.
        /// </summary>
        private bool m_bStopCapture;
        private bool m_bIsCapture;
        /// <summary>
        /// Device count seen on the previous Update, compared to detect plugged or removed devices.
        /// </summary>
        private int m_prevMicrophoneDevicesLength;
        public ushort Version
        {
            get;
            set;
        }
        public bool IsLocalPlayer
        {
            get;
            set;
        }
        /// <summary>
        /// Always false for non-local players. Once a query has seen recording, true is cached in
        /// m_bIsCapture until StopCapture or StartCapture clears it; after StopCapture the device
        /// is queried on every call without caching.
        /// </summary>
        public bool IsCapture
        {
            get
            {
                if (!this.IsLocalPlayer)
                {
                    return false;
                }
                if (!this.m_bIsCapture)
                {
                    if (!this.m_bStopCapture)
                    {
                        this.m_bIsCapture = Microphone.IsRecording(m_deviceName);
                        return this.m_bIsCapture;
                    }
                    return Microphone.IsRecording(m_deviceName);
                }
                return true;
            }
        }
        public OpusCodec OpusCodecProp
        {
            get;
            set;
        }
        public FrameSizeMs FrameSizeMsProp
        {
            get;
            set;
        }
        public bool VoiceActivityDetectorProp
        {
            get;
            set;
        }
        public int TalkingThreshold
        {
            get;
            set;
        }
        public bool DebugModeProp
        {
            get;
            set;
        }
        public Application Application
        {
            get;
            set;
        }
        public OpusSignal OpusSignal
        {
            get;
            set;
        }
        public EncodeMode EncodeMode
        {
            get;
            set;
        }
        public int Complexity
        {
            get;
            set;
        }
        public bool ShowVoiceDataBps
        {
            get;
            set;
        }
        /// <summary>
        /// Grows by the encoded bits of each packet while ShowVoiceDataBps is set; nothing in this
        /// class resets it.
        /// </summary>
        public int VoiceDataBps
        {
            get;
            set;
        }
        /// <summary>
        /// Chooses in DoProcessed between Opus encoding and sending the raw float samples.
        /// </summary>
        public bool OpusEnabled
        {
            get;
            set;
        }
        public static string MicrophoneDeviceName
        {
            get
            {
                return NormerelMicrophone.m_deviceName;
            }
            // Restarts each registered instance on the new device before storing the name. A copy
            // of the list is iterated because ChangeInputDeviceName removes the instance from the
            // list and adds it again, which would break a live enumeration.
            set
            {
                if (NormerelMicrophone.m_recordingMicrophones != null)
                {
                    foreach (NormerelMicrophone current in NormerelMicrophone.m_recordingMicrophones.ToArray())
                    {
                        current.ChangeInputDeviceName(value);
                    }
                }
                NormerelMicrophone.m_deviceName = value;
            }
        }
        /// <summary>
        /// Installs pass-through handlers so every callback can be invoked without null checks; by
        /// default no frame is vetoed and a microphone error stops capture.
        /// </summary>
        public NormerelMicrophone()
        {
            this.onBeginEncode = (int c, int s) => true;
            this.onPreEncode = (float[] v, int c, int s) => true;
            this.onEndEncode = delegate
            {
            };
            this.onSendRPC = delegate
            {
            };
            this.onMicrophoneError = () => true;
            this.onMicrophoneRestart = delegate
            {
            };
        }
        /// <summary>
        /// Appends without a duplicate check; RemoveRecordingMicrophone removes every entry for the
        /// instance, so repeated adds are cleaned up together.
        /// </summary>
        private static void AddRecordingMicrophone(NormerelMicrophone microphone)
        {
            if (NormerelMicrophone.m_recordingMicrophones == null)
            {
                NormerelMicrophone.m_recordingMicrophones = new List<NormerelMicrophone>();
            }
            NormerelMicrophone.m_recordingMicrophones.Add(microphone);
        }
        private static void RemoveRecordingMicrophone(NormerelMicrophone microphone)
        {
            if (NormerelMicrophone.m_recordingMicrophones != null)
            {
                NormerelMicrophone.m_recordingMicrophones.RemoveAll((NormerelMicrophone c) => c == microphone);
            }
        }
        /// <summary>
        /// StopCapture must end recording under the old name before the shared name is replaced and
        /// capture is started again.
        /// </summary>
        public void ChangeInputDeviceName(string name)
        {
            this.StopCapture();
            NormerelMicrophone.m_deviceName = name;
            this.StartCapture();
        }
        /// <summary>
        /// Returns false when no device exists, the encoder fails to initialize or Unity cannot
        /// start recording. OpusCodecProp must be set, since its fields are read unconditionally.
        /// Only a true result registers the instance.
        /// </summary>
        public bool StartCapture()
        {
            if (!this.isDeviceExist())
            {
                return false;
            }
            this.Channels = this.OpusCodecProp.Channels;
            this.SamplingRate = this.OpusCodecProp.SamplingRateInfo.encodeSamplingRate;
            this.BitsPerSample = this.OpusCodecProp.BitsPerSample;
            this.BitRate = this.OpusCodecProp.CompressedBitRate;
            this.m_captureSamplingRate = this.SamplingRate;
            this.Application = this.OpusCodecProp.Application;
            this.OpusSignal = this.OpusCodecProp.OpusSignal;
            this.EncodeMode = this.OpusCodecProp.EncodeMode;
            this.Complexity = this.OpusCodecProp.Complexity;
            this.m_bIsCapture = false;
            this.m_bStopCapture = false;
            int num = (int)this.OpusCodecProp.BandWidth;
            Microphone.GetDeviceCaps(NormerelMicrophone.m_deviceName, out this.m_minFreq, out this.m_maxFreq);
            // Both bounds being 0 means the device accepts any rate, so clamping is skipped; for
            // example an encode rate of 48000 with caps of 8000 to 44100 records at 44100 and is
            // resampled later.
            if (this.m_minFreq != 0 || this.m_maxFreq != 0)
            {
                this.m_captureSamplingRate = Mathf.Clamp(this.m_captureSamplingRate, this.m_minFreq, this.m_maxFreq);
            }
            this.m_encoder = new OpusEncoder();
            bool flag = this.m_encoder.Initialize(this.Channels, this.SamplingRate, this.BitsPerSample, this.BitRate, num, (int)this.FrameSizeMsProp, this.m_captureSamplingRate, this.Application, this.OpusSignal, this.EncodeMode, this.Complexity);
            if (!flag)
            {
                Debug.LogError(PrivateClass.GetString2());
                return false;
            }
            // Buffer sizes come from the initialized encoder, so they follow the chosen frame
            // duration and channel count.
            int size = this.m_encoder.GetCaptureFrameLength();
            this.m_RingBuf = new RingBuffer<float>(size, 10);
            if (this.SamplingRate != this.m_captureSamplingRate)
            {
                int size2 = this.m_encoder.GetEncodeFrameLength();
                this.m_ConvertRingBuf = new RingBuffer<float>(size2, 10);
            }
            this.m_frameSize = this.m_encoder.GetCaptureFrameSize();
            this.m_oldOffsetPos = 0;
            this.m_audioClip = new AudioClipWrapper();
            try
            {
                // Looping 5-second clip at the capture rate, which Update reads as a circular
                // buffer; an ArgumentException from Unity is reported as false.
                this.m_audioClip.Clip = Microphone.Start(NormerelMicrophone.m_deviceName, true, 5, this.m_captureSamplingRate);
                if (this.m_audioClip.Clip == null)
                {
                    return false;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            // The clip can carry a different channel count than requested, so recording is ended
            // and the encoder, ring buffer and frame size are rebuilt for the clip's channels
            // before recording starts again.
            if (this.Channels != this.m_audioClip.Channels)
            {
                Debug.Log(PrivateClass.GetString4());
                Microphone.End(NormerelMicrophone.m_deviceName);
                this.Channels = this.m_audioClip.Channels;
                this.m_encoder.Reset();
                this.m_RingBuf.Dispose();
                flag = this.m_encoder.Initialize(this.Channels, this.SamplingRate, this.BitsPerSample, this.BitRate, num, (int)this.FrameSizeMsProp, this.m_captureSamplingRate, this.Application, this.OpusSignal, this.EncodeMode, this.Complexity);
                if (!flag)
                {
                    Debug.LogError(PrivateClass.GetString2());
                    return false;
                }
                size = this.m_encoder.GetCaptureFrameLength();
                this.m_RingBuf = new RingBuffer<float>(size, 10);
                if (this.SamplingRate != this.m_captureSamplingRate)
                {
                    int size3 = this.m_encoder.GetEncodeFrameLength();
                    this.m_ConvertRingBuf = new RingBuffer<float>(size3, 10);
                }
                this.m_frameSize = this.m_encoder.GetCaptureFrameSize();
                this.m_audioClip.Clip = Microphone.Start(NormerelMicrophone.m_deviceName, true, 5, this.m_captureSamplingRate);
                if (this.m_audioClip.Clip == null)
                {
                    Debug.LogError(PrivateClass.GetString5());
                    return false;
                }
                AddRecordingMicrophone(this);
                return true;
            }
            else
            {
                Debug.Log(PrivateClass.GetString6());
                AddRecordingMicrophone(this);
            }
            return true;
        }
        /// <summary>
        /// Unregisters first, ends recording only while it runs, releases the clip reference, ring
        /// buffer and encoder, and sets m_bStopCapture so that IsCapture stops caching and Update
        /// skips its stop path.
        /// </summary>
        public void StopCapture()
        {
            RemoveRecordingMicrophone(this);
            if (this.IsCapture)
            {
                Microphone.End(NormerelMicrophone.m_deviceName);
            }
            if (this.m_audioClip != null)
            {
                this.m_audioClip.Dispose();
            }
            if (this.m_RingBuf != null)
            {
                this.m_RingBuf.Dispose();
            }
            if (this.m_encoder != null)
            {
                this.m_encoder.Reset();
            }
            this.m_RingBuf = null;
            this.m_audioClip = null;
            this.m_encoder = null;
            this.m_bIsCapture = false;
            this.m_bStopCapture = true;
            Debug.Log(PrivateClass.GetString7());
        }
        /// <summary>
        /// Only checks that some device is connected, not that the shared device name matches one.
        /// </summary>
        private bool isDeviceExist()
        {
            return Microphone.devices.Length > 0;
        }
        /// <summary>
        /// Handles one frame: returns false on an empty frame, after StopCapture, on a callback
        /// veto or on an empty encode result, and true once onSendRPC has been called.
        /// </summary>
        private bool DoProcessed(float[] voice)
        {
            if (voice.Length == 0 || this.m_encoder == null || this.m_audioClip == null)
            {
                Debug.LogError(PrivateClass.GetString8());
                return false;
            }
            if (!this.onBeginEncode(this.Channels, this.SamplingRate))
            {
                return false;
            }
            if (this.OpusEnabled)
            {
                // When recording runs at a clamped rate, the frame is resampled to the encode rate
                // into a conversion buffer slot; a null result leaves the original frame to be
                // encoded.
                if (this.SamplingRate != this.m_captureSamplingRate)
                {
                    float[] buffer = this.m_ConvertRingBuf.WriteStart();
                    float[] array = NormerelAudioConverter.Resample(voice, this.m_captureSamplingRate, buffer, this.SamplingRate);
                    if (array != null)
                    {
                        voice = array;
                    }
                }
                if (!this.onPreEncode(voice, this.Channels, this.SamplingRate))
                {
                    return false;
                }
                int num = 0;
                byte[] array2 = this.m_encoder.Encode(voice, out num);
                if (array2 == null || num == 0)
                {
                    return false;
                }
                if (this.ShowVoiceDataBps)
                {
                    // num counts bytes, so a 60-byte packet adds 480 bits.
                    this.VoiceDataBps += num * 8;
                }
                this.onEndEncode();
                // onSendRPC receives this shared buffer together with the valid length num, not an
                // array sized to the packet.
                byte[] internalBuffer = InternalBuffer.Buffer;
                System.Buffer.BlockCopy(array2, 0, internalBuffer, 0, num);
                this.m_indexOfSequence += 1u;
                // Header: version, sequence number, encode sampling rate and the channel count cut
                // to its low byte.
                object[] h = new object[]
                {
                    this.Version,
                    this.m_indexOfSequence,
                    this.SamplingRate,
                    (byte)(this.Channels & 255)
                };
                this.onSendRPC(this.DebugModeProp, h, internalBuffer, num);
            }
            else
            {
                if (!this.onPreEncode(voice, this.Channels, this.SamplingRate))
                {
                    return false;
                }
                this.onEndEncode();
                // The raw path does no resampling, so its header carries the capture rate instead
                // of the encode rate.
                byte[] array3 = ArrayConverter.FloatArrayToByteArray(voice, voice.Length);
                this.m_indexOfSequence += 1u;
                object[] h2 = new object[]
                {
                    this.Version,
                    this.m_indexOfSequence,
                    this.m_captureSamplingRate,
                    (byte)(this.Channels & 255)
                };
                this.onSendRPC(this.DebugModeProp, h2, array3, array3.Length);
            }
            return true;
        }
        public void OnChangeBandWidth(OpusBandwidth bw)
        {
        }
        public void Awake()
        {
        }
        public void Start()
        {
            // Seeds the device count so that the first Update does not treat it as a change.
            this.m_prevMicrophoneDevicesLength = Microphone.devices.Length;
        }
        /// <summary>
        /// Polls once per frame: reacts to device-count changes, then reads every complete frame
        /// between the read cursor and the microphone's write position, with one branch for a
        /// cursor behind the position and one for a position that has wrapped past the clip end.
        /// </summary>
        public void Update()
        {
            int num = Microphone.devices.Length;
            // With no devices left, capture is stopped once; m_bStopCapture prevents repeated
            // StopCapture calls while IsCapture still reports recording.
            if (num == 0 && this.IsCapture)
            {
                if (!this.m_bStopCapture)
                {
                    this.StopCapture();
                }
                this.m_prevMicrophoneDevicesLength = 0;
                return;
            }
            // Any change to a non-zero device count fires onMicrophoneRestart, and the handler
            // decides what to do.
            if (0 < num && this.m_prevMicrophoneDevicesLength != num)
            {
                this.onMicrophoneRestart();
            }
            this.m_prevMicrophoneDevicesLength = num;
            if (!this.IsCapture || this.m_encoder == null || this.m_audioClip == null)
            {
                return;
            }
            // Rebuilds the ring buffer if it is missing while the encoder and clip still exist.
            if (this.m_RingBuf == null)
            {
                int size = this.m_encoder.GetCaptureFrameLength();
                this.m_RingBuf = new RingBuffer<float>(size, 10);
            }
            int position = Microphone.GetPosition(NormerelMicrophone.m_deviceName);
            // With frame size 960, cursor 0 and position 2000, frames at 0 and 960 are read and
            // the cursor ends at 1920, leaving 80 samples for the next Update. Frames rejected by
            // the voice detector still advance the cursor.
            if (position >= this.m_oldOffsetPos + this.m_frameSize)
            {
                while (position >= this.m_oldOffsetPos + this.m_frameSize)
                {
                    float[] value = this.m_RingBuf.WriteStart();
                    if (this.m_audioClip.ReadData(value, this.m_oldOffsetPos))
                    {
                        if (this.VoiceActivityDetectorProp)
                        {
                            if (this.VAD(value))
                            {
                                this.DoProcessed(value);
                            }
                        }
                        else
                        {
                            this.DoProcessed(value);
                        }
                    }
                    else
                    {
                        // A failed read leaves the cursor unchanged; capture is stopped only when
                        // the handler returns true.
                        if (this.onMicrophoneError())
                        {
                            this.StopCapture();
                        }
                        return;
                    }
                    this.m_oldOffsetPos += this.m_frameSize;
                }
                return;
            }
            // Position has wrapped: the samples available are the tail after the cursor plus the
            // head before the position.
            if (this.m_oldOffsetPos > position)
            {
                int samples = this.m_audioClip.SampleCount;
                // With 240000 clip samples, frame size 960, cursor 239040 and position 500, 1460
                // samples are available; one frame is read at 239040, the cursor reaches 240000
                // and wraps to 0, and the remaining 500 end the loop.
                int num2 = samples - this.m_oldOffsetPos + position;
                while (num2 >= this.m_frameSize)
                {
                    float[] value2 = this.m_RingBuf.WriteStart();
                    if (this.m_audioClip.ReadData(value2, this.m_oldOffsetPos))
                    {
                        int num3 = this.m_oldOffsetPos + this.m_frameSize;
                        if (num3 >= samples)
                        {
                            num3 -= samples;
                        }
                        int num4 = position - num3;
                        if (this.VoiceActivityDetectorProp)
                        {
                            if (this.VAD(value2))
                            {
                                this.DoProcessed(value2);
                            }
                        }
                        else
                        {
                            this.DoProcessed(value2);
                        }
                        this.m_oldOffsetPos = num3;
                        num2 = num4;
                    }
                    else
                    {
                        // A failed read here skips the frame by advancing and wrapping the cursor,
                        // without calling onMicrophoneError.
                        this.m_oldOffsetPos += this.m_frameSize;
                        if (this.m_oldOffsetPos >= samples)
                        {
                            this.m_oldOffsetPos -= samples;
                        }
                        num2 = position - this.m_oldOffsetPos;
                    }
                }
            }
        }
        /// <summary>
        /// Only unregisters, so later device-name changes no longer restart this instance;
        /// recording is not ended here.
        /// </summary>
        public void OnDestroy()
        {
            RemoveRecordingMicrophone(this);
        }
        /// <summary>
        /// Takes the frame's RMS level in dB relative to 0.01 (RMS 0.1 gives 20 dB, RMS 0.001 gives
        /// -20 dB) and compares it with TalkingThreshold. A loud frame resets the quiet count, and
        /// voice stays detected until more than m_detectCountMax consecutive quiet frames have
        /// passed; with a maximum of 3, the fourth quiet frame returns false. All-zero frames give
        /// negative infinity and count as quiet.
        /// </summary>
        private bool VAD(float[] voice)
        {
            float num = 0f;
            for (int i = 0; i < voice.Length; i++)
            {
                num += voice[i] * voice[i];
            }
            float num2 = Mathf.Sqrt(num / (float)voice.Length);
            float num3 = 20f * Mathf.Log10(num2 / 0.01f);
            if (num3 > (float)this.TalkingThreshold)
            {
                this.m_detectCount = 0;
                this.m_isVoiceDetected = true;
            }
            else
            {
                this.m_detectCount++;
            }
            if (this.m_detectCount > this.m_detectCountMax)
            {
                this.m_isVoiceDetected = false;
            }
            return this.m_isVoiceDetected;
        }
        /// <summary>
        /// Sets the hangover length in frames used by VAD; 0 ends detection on the first quiet
        /// frame.
        /// </summary>
        public void SetVADLatitude(int latitude)
        {
            this.m_detectCountMax = latitude;
        }
        public AudioClip GetAudioClip()
        {
            if (this.m_audioClip == null)
            {
                return null;
            }
            return this.m_audioClip.Clip;
        }
        /// <summary>
        /// Length of the 5-second clip from StartCapture in samples, for example 220500 at 44100
        /// Hz.
        /// </summary>
        public int GetCaptureBufferSize()
        {
            return this.m_captureSamplingRate * 5;
        }
        public int GetCaptureSamplingRate()
        {
            return this.m_captureSamplingRate;
        }
        public delegate bool PreEncodeHandler(float[] voice, int channels, int samplingRate);
        public delegate void SendRpcHandler(bool debugMode, object[] header, byte[] data, int length);
        public delegate void MicrophoneRestartHandler();
        public delegate bool BeginEncodeHandler(int channels, int samplingRate);
        public delegate void EndEncodeHandler();
        public delegate bool MicrophoneErrorHandler();
    }
}

/*
 * Encodes frames from a texture into video and hands the encoded bytes to an MMVVEngine for
 * casting. A caller runs Initialize to set the mode, voice sync, viewing size and bitrate and to
 * create the native encoder. It then sets encodeEnabled, supplies a texture through SetTexture and
 * UpdateTexture, and calls Encode for each frame. Destroy releases the texture data and the
 * encoder. Every method that touches the encoder or the texture takes the public locker, so these
 * calls share one encoder handle and one TextureInfo without interleaving.
 */
using System;
using UnityEngine;
using Delta.Network.Container;
using Delta.Avatar;
using Delta.Core.Utility;

using cyvevik;

namespace ImageDistribution
{
    public class CastController {
        /// <summary>
        /// Chooses which bitrate Encode falls back to when no explicit bitrate was given: Chat uses
        /// eventTicketInfo_.cameraBitrate and Share uses eventTicketInfo_.panelBitrate.
        /// </summary>
        public enum UseMode
        {
            Chat,
            Share,
        }
        private UseMode useMode_ = UseMode.Chat;
        public UseMode useMode
        {
            get
            {
                return useMode_;
            }
        }

        /// <summary>
        /// When true and mmvvEngineForVC is set, each cast carries a value taken from the voice
        /// engine's sent count.
        /// </summary>
        private bool syncVoice_ = true;
        public bool syncVoice
        {
            get
            {
                return syncVoice_;
            }
        }

        /// <summary>
        /// Size the viewer shows. When both sides are positive, Encode scales from this size
        /// instead of the texture's own size, so zero means use the texture size.
        /// </summary>
        private Vector2Int viewingTextureSize_ = Vector2Int.zero;
        public Vector2Int viewingTextureSize
        {
            get
            {
                return viewingTextureSize_;
            }
            set
            {
                viewingTextureSize_ = value;
            }
        }

        /// <summary>
        /// Set by Initialize, where zero means take the bitrate from eventTicketInfo_.
        /// currentBitrate_ records what the last permitted Encode resolved, including zero.
        /// </summary>
        private int bitrate_;
        private int currentBitrate_;
        public int currentBitrate
        {
            get
            {
                return currentBitrate_;
            }
        }
        private EventTicketInfo eventTicketInfo_ = null;

        /// <summary>
        /// Public so callers can hold it across several calls. The setters take it so a write never
        /// lands in the middle of Encode.
        /// </summary>
        public object locker = new object();

        private bool encodeEnabled_ = false;
        public bool encodeEnabled
        {
            get
            {
                return encodeEnabled_;
            }
            set
            {
                lock (locker) {
                    encodeEnabled_ = value;
                }
            }
        }

        private bool encodePause_ = false;
        public bool encodePause
        {
            get
            {
                return encodePause_;
            }
            set
            {
                lock (locker) {
                    encodePause_ = value;
                }
            }
        }
        /// <summary>
        /// Timing statistics of the native encode call in seconds, filled by Encode and reset by
        /// Initialize. elapsedTimes is a ten-slot ring indexed by elapsedTimeIndex modulo its
        /// length.
        /// </summary>
        public int elapsedTimeIndex = 0;
        public float[] elapsedTimes = new float[10];
        public float elapsedTime = 0f;
        public float elapsedTimeAve = 0f;
        public float elapsedTimeMax = 0f;

        // 最大値の違うエンコーダーを用意しておくと再生成しないで済むかも
        // 再生成ではなくAPIで最大値を再設定できれば良いのだが
        private int encodeLimitSizeIndex_ = 0;
        /// <summary>
        /// The long-side limits that NextEncodeLimitSize cycles through. The starting value 1280
        /// equals the last entry while the index starts at 0, so the first step goes to 1600 rather
        /// than 1920.
        /// </summary>
        private int[] encodeLimitSizes_ = { 1920, 1600, 1400, 1280 };
        private int encodeLimitSize_ = 1280;
        public int encodeLimitSize
        {
            get
            {
                return encodeLimitSize_;
            }
            set
            {
                lock (locker) {
                    encodeLimitSize_ = value;
                }
            }
        }
        /// <summary>
        /// From the initial state, successive calls give 1600, 1400, 1280, 1920, then 1600 again.
        /// The new limit only changes the target size Encode computes.
        /// </summary>
        public void NextEncodeLimitSize()
        {
            encodeLimitSizeIndex_ = (encodeLimitSizeIndex_ + 1) % encodeLimitSizes_.Length;
            encodeLimitSize = encodeLimitSizes_[encodeLimitSizeIndex_];
            // The encoder is rebuilt after every limit change, under locker.
            RecreateEncoder();
        }

        /// <summary>
        /// Native encoder handle. Zero means none exists, and Encode does nothing while it is Zero.
        /// </summary>
        private System.IntPtr encoder_ = System.IntPtr.Zero;
        TextureInfo textureInfo_ = new TextureInfo();
        public TextureInfo textureInfo
        {
            get
            {
                return textureInfo_;
            }
        }

        private MMVVEngine mmvvEngine_;
        public MMVVEngine mmvvEngine
        {
            get
            {
                return mmvvEngine_;
            }
            set
            {
                lock (locker) {
                    mmvvEngine_ = value;
                }
            }
        }

        private MMVVEngine mmvvEngineForVC_;
        public MMVVEngine mmvvEngineForVC
        {
            get
            {
                return mmvvEngineForVC_;
            }
            set
            {
                lock (locker) {
                    mmvvEngineForVC_ = value;
                }
            }
        }

        /// <summary>
        /// Largest encoded output in bytes. encoderCounter counts native encodes, and castCounter
        /// counts those that produced bytes and were sent.
        /// </summary>
        public int encodedSizeMax;

        public int encoderCounter;
        public int castCounter;

        /// <summary>
        /// Resets mode, counters and statistics for a new session. An existing encoder is kept
        /// rather than rebuilt, and encoding stays off until encodeEnabled is set. The bitrate
        /// settings from UserInfoManager are captured once here, so later changes there are not
        /// seen until the next Initialize.
        /// </summary>
        public void Initialize(UseMode useMode, bool syncVoice, Vector2Int viewingTextureSize, int bitrate = 0)
        {
            lock (locker) {
                useMode_ = useMode;
                syncVoice_ = syncVoice;
                this.viewingTextureSize = viewingTextureSize;
                bitrate_ = bitrate;
                encodeEnabled_ = false;
                encodePause_ = false;
                if (encoder_ == System.IntPtr.Zero) {
                    encoder_ = FFmpeg.CreateEncoder();
                }
                encodedSizeMax = 0;
                encoderCounter = 0;
                castCounter = 0;

                eventTicketInfo_ = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;

                elapsedTimeIndex = 0;
                elapsedTimes = new float[10];
                elapsedTime = 0f;
                elapsedTimeAve = 0f;
                elapsedTimeMax = 0f;
            }
        }

        /// <summary>
        /// Stops encoding and frees the texture data and the native encoder. encoder_ returns to
        /// Zero, which blocks Encode until Initialize or RecreateEncoder creates a new encoder.
        /// </summary>
        public void Destroy()
        {
            lock (locker) {
                encodeEnabled_ = false;
                encodePause_ = false;

                if (textureInfo_ != null) {
                    textureInfo_.Destroy();
                }
                if (encoder_ != System.IntPtr.Zero) {
                    FFmpeg.DeleteEncoder(encoder_);
                    encoder_ = System.IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// After the first block encoder_ is always Zero, so a new encoder is always created, even
        /// if none existed before.
        /// </summary>
        public void RecreateEncoder()
        {
            lock (locker) {
                if (encoder_ != System.IntPtr.Zero) {
                    FFmpeg.DeleteEncoder(encoder_);
                    encoder_ = System.IntPtr.Zero;
                }
                if (encoder_ == System.IntPtr.Zero) {
                    encoder_ = FFmpeg.CreateEncoder();
                }
            }
        }

        public void SetTexture(Texture2D texture)
        {
            lock (locker) {
                if (textureInfo_ != null) {
                    textureInfo_.SetTexture(texture);
                }
            }
        }

        public void UpdateTexture()
        {
            lock (locker) {
                if (textureInfo_ != null) {
                    textureInfo_.UpdateTexture();
                }
            }
        }

        /// <summary>
        /// Runs one encode-and-cast step only when encoding is enabled and not paused, the texture
        /// data is usable, the encoder exists and the engine is in JOIN_SUCCESS. Otherwise it
        /// returns with nothing changed.
        /// </summary>
        public void Encode()
        {
            lock (locker) {
                //render and convert to ffmpeg texture.
                if (encodeEnabled_ && !encodePause_ && textureInfo_ != null && textureInfo_.IsEnabled() && encoder_ != System.IntPtr.Zero
                && mmvvEngine_ != null && mmvvEngine_.CompareState(MMVVEngine.State.JOIN_SUCCESS)) {
                    int castFps = 25;
                    int videoFps = 30;
                    int castBitrate = bitrate_;
                    // A nonzero bitrate_ wins. Zero falls back to the bitrate for the current mode
                    // from eventTicketInfo_, and stays zero if that is missing.
                    if (castBitrate == 0 && eventTicketInfo_ != null) {
                        if (useMode == UseMode.Chat) {
                            castBitrate = eventTicketInfo_.cameraBitrate;
                        }
                        else if (useMode == UseMode.Share) {
                            castBitrate = eventTicketInfo_.panelBitrate;
                        }
                    }
                    currentBitrate_ = castBitrate;

                    if (castBitrate > 0) { //使って無いレンダーテクスチャとかはエンコードしない様に
                        ushort encoderSrcWidth;
                        ushort encoderSrcHeight;

                        // Fits the long side into encodeLimitSize and keeps the aspect ratio.
                        // 2560x1440 with limit 1280 gives ratio 0.5 and 1280x720, 1080x1920 gives
                        // ratio 0.667 and 720x1280, and 1280x720 passes through unchanged.
                        if (viewingTextureSize_.x > 0 && viewingTextureSize_.y > 0) {
                            if (viewingTextureSize_.x >= viewingTextureSize_.y && viewingTextureSize_.x > encodeLimitSize) {
                                float ratio = ((float)encodeLimitSize) / ((float)viewingTextureSize_.x);
                                encoderSrcWidth = (ushort)encodeLimitSize;
                                encoderSrcHeight = (ushort)((float)viewingTextureSize_.y * ratio);
                            }
                            else if (viewingTextureSize_.y > viewingTextureSize_.x && viewingTextureSize_.y > encodeLimitSize) {
                                float ratio = ((float)encodeLimitSize) / ((float)viewingTextureSize_.y);
                                encoderSrcWidth = (ushort)((float)viewingTextureSize_.x * ratio);
                                encoderSrcHeight = (ushort)encodeLimitSize;
                            }
                            else {
                                encoderSrcWidth = (ushort)viewingTextureSize_.x;
                                encoderSrcHeight = (ushort)viewingTextureSize_.y;
                            }
                        }
                        else {
                            // Without a viewing size, the texture's own dimensions are used and
                            // are not limited.
                            encoderSrcWidth = (ushort)textureInfo_.textureWidth;
                            encoderSrcHeight = (ushort)textureInfo_.textureHeight;
                        }

                        System.DateTime t1 = System.DateTime.Now;

                        //エンコード
                        FFmpeg.Encode(encoder_, castBitrate, 15, castFps, videoFps, FFmpegUtils.threadCount, (int)FFmpegUtils.presetRate, textureInfo_.textureWidth, textureInfo_.textureHeight, textureInfo_.colorPtr, encoderSrcWidth, encoderSrcHeight);

                        System.TimeSpan diff = System.DateTime.Now - t1;
                        elapsedTime = (float)diff.Milliseconds / 1000f;
                        if (elapsedTimeMax < elapsedTime) {
                            elapsedTimeMax = elapsedTime;
                        }
                        // The index is advanced before the write, and the average is taken over at
                        // most the ten ring slots.
                        elapsedTimes[((++elapsedTimeIndex) % elapsedTimes.Length)] = elapsedTime;
                        elapsedTimeAve = 0f;
                        int e = elapsedTimeIndex < elapsedTimes.Length ? elapsedTimeIndex : elapsedTimes.Length;
                        for (int i = 0; i < e; i++) {
                            elapsedTimeAve += elapsedTimes[i];
                        }
                        elapsedTimeAve /= e;

                        //エンコードによるドルフィ付加対策
                        ushort castWidth = (ushort)(encoderSrcWidth & 0xFFFE);
                        // Clearing the low bit rounds each cast dimension down to even, so 721
                        // becomes 720, while the encoder was given the unrounded size.
                        ushort castHeight = (ushort)(encoderSrcHeight & 0xFFFE);

                        encoderCounter++;
                        System.IntPtr encoderPtr = FFmpeg.GetEncodedBytes(encoder_);
                        int encoderSize = FFmpeg.GetEncodedSize(encoder_);
                        if (encodedSizeMax < encoderSize) {
                            encodedSizeMax = encoderSize;
                        }
                        if (encoderSize > 0) {
                            // Copies the native output into a new managed array that is handed to
                            // the engine.
                            byte[] buffer = new byte[encoderSize];
                            System.Runtime.InteropServices.Marshal.Copy(encoderPtr, buffer, 0, encoderSize);
                            // With voice sync on and a voice engine set, the low 16 bits of its
                            // totalCastSent tag this frame, so 70000 becomes 4464. Otherwise the
                            // tag is 0.
                            ushort offsetVoice = (syncVoice_ && mmvvEngineForVC_ != null) ? (ushort)(mmvvEngineForVC_.totalCastSent & 0xFFFF) : (ushort)0;
                            mmvvEngine_.CastBytesWithLock(buffer, offsetVoice, castWidth, castHeight);
                            castCounter++;
                        }
                    }
                }
            }
        }
    }
}

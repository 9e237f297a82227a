/*
 * Picks an FFmpeg encoder thread count by timing it, and keeps a capped count of live native
 * decoders. FFmpegUtils is static shared state: CreateDecoder and DeleteDecoder move decoderNum
 * against decoderMax, while threadCount and presetRate hold encoder settings. Setup adds a
 * FFmpegBenchmarkTest component, whose Start builds an encoder and three generated textures. Each
 * Update then times one batch of encodes at the current thread count. After six frames per count
 * it moves from 1 to 4 to 8 threads, keeps the count with the lowest average, writes it into
 * FFmpegUtils.threadCount and frees the encoder, the textures and the component itself.
 */
using System;
using Delta.Core.Utility;
using UnityEngine;

namespace ImageDistribution
{
    public static class FFmpegUtils
    {
        public static void Initialize()
        {
            // ウェブカメラを利用する場合のみデコーダの生成を試す
            if (AppConfig.WebCameraForChatEnabled || AppConfig.WebCameraForShareEnabled)
            {
                // The trial create and delete only exercise the native decoder. The count is reset
                // to zero below either way, so later callers start from the same state whether or
                // not creation happened.
                DeleteDecoder(CreateDecoder());
            }

            // FFMpegのデコーダ生成状態のリセット
            decoderMax = DefaultDecoderMax;
            decoderNum = 0;
        }

        public static readonly int DefaultDecoderMax = 20;
        public static int decoderMax = DefaultDecoderMax;
        public static int decoderNum = 0;
        public static int threadCount = 1;
        public static FFmpeg.PresetRate presetRate = FFmpeg.PresetRate.SLOW;

        /// <summary>
        /// With the default cap of 20, decoderNum values 0 to 19 still allow one more decoder, so
        /// at most 20 are counted at once.
        /// </summary>
        public static bool IsCanCreateDecoder
        {
            get
            {
                return (decoderNum < decoderMax);
            }
        }

        /// <summary>
        /// Once decoderNum has reached decoderMax this returns IntPtr.Zero without calling the
        /// native library. Otherwise the count rises by one for the returned handle, so callers
        /// must check for zero before using it.
        /// </summary>
        public static IntPtr CreateDecoder()
        {
            IntPtr ret = IntPtr.Zero;

            if (IsCanCreateDecoder)
            {
                ret = FFmpeg.CreateDecoder();
                decoderNum++;
            }

            return ret;
        }

        /// <summary>
        /// Lowers decoderNum by one on every call, as the counterpart of the increment in
        /// CreateDecoder, and always returns true.
        /// </summary>
        public static bool DeleteDecoder(IntPtr decoder)
        {
            FFmpeg.DeleteDecoder(decoder);
            decoderNum--;
            return true;
        }
    }

    // ----------
    public class FFmpegBenchmarkTest : MonoBehaviour
    {
        public enum Phase
        {
            None = 0,
            Measurement,
            End
        }

        /// <summary>
        /// Static, so the phase can be read through FFmpegBenchmarkTest.phase without a reference
        /// to the component.
        /// </summary>
        static Phase phase_ = Phase.None;

        public static Phase phase
        {
            get { return phase_; }
            private set { phase_ = value; }
        }

        /// <summary>
        /// Best result so far. Because the kept average starts at float.MaxValue, the first
        /// finished thread count always wins the first comparison.
        /// </summary>
        private int threadCountKeep_ = 1;
        private float elapsedTimeAveKeep_ = float.MaxValue;

        private int threadCount_ = 1;
        private int gop_size_ = 25;
        private int gop_bframe_ = 30;
        private int bitrate_ = 40000;

        private IntPtr encoder_ = IntPtr.Zero;

        private TextureInfo textureInfo_ = new TextureInfo();

        private int elapsedTimeIndex_ = 0;
        private float[] elapsedTimes_;
        private float elapsedTime_ = 0.0f;
        private float elapsedTimeAve_ = 0.0f;
        private float elapsedTimeMax_ = 0.0f;

        private Texture2D[] textures_;

        private int seed = 0;

        private const int MeasurementCounterMax = 5;
        private int measurementCounter_ = 0;

        // Use this for initialization
        void Start()
        {
            StartMeasurement();
        }

        /// <summary>
        /// The encoder and textures are built only when absent, so a repeat call reuses them. The
        /// measurement restarts at one thread with no kept best, and phase stays None until
        /// StartMeasurement sets it.
        /// </summary>
        public void Initialize()
        {
            if (encoder_ == IntPtr.Zero)
            {
                // エンコーダ生成
                encoder_ = FFmpeg.CreateEncoder();
            }

            if (textures_ == null)
            {
                textures_ = new Texture2D[3];
                int w = 512;
                int h = 512;

                for (int i = 0; i < textures_.Length; i++)
                {
                    textures_[i] = new Texture2D(w, h, TextureFormat.ARGB32, false);
                    MakeTexture(textures_[i]);
                }

                textureInfo_.SetTexture(textures_[0]);
            }

            ResetMeasurement(1);

            threadCountKeep_ = 1;
            elapsedTimeAveKeep_ = float.MaxValue;

            phase = Phase.None;
        }

        public void Destroy()
        {
            if (textureInfo_ != null)
            {
                textureInfo_.Destroy();
            }

            if (encoder_ != IntPtr.Zero)
            {
                // エンコーダ破棄
                FFmpeg.DeleteEncoder(encoder_);
                encoder_ = IntPtr.Zero;
            }

            for (int i = 0; i < textures_.Length; i++)
            {
                GameObject.Destroy(textures_[i]);
                textures_[i] = null;
            }
            textures_ = null;

            phase = Phase.None;
        }

        public void StartMeasurement()
        {
            Initialize();
            phase = Phase.Measurement;
        }

        private void ResetMeasurement(int threadCount)
        {
            threadCount_ = threadCount;

            elapsedTimeIndex_ = 0;
            // Ten slots is more than the six batches run per thread count, so the ring buffer does
            // not wrap during a run.
            elapsedTimes_ = new float[10];
            elapsedTime_ = 0.0f;
            elapsedTimeAve_ = 0.0f;
            elapsedTimeMax_ = 0.0f;
            measurementCounter_ = 0;
        }

        // Update is called once per frame
        void Update()
        {
            if (phase != Phase.Measurement)
            {
                return;
            }

            textureInfo_.SetTexture(textures_[(measurementCounter_ % textures_.Length)]);

            // 測定
            UpdateMeasurement();

            measurementCounter_++;

            // measurementCounter_ reaches 6 on the sixth frame, so each thread count gets six
            // timed batches of five encodes before its average is judged.
            if (measurementCounter_ > MeasurementCounterMax)
            {
                // log出力
                DebugLogOut();

                // Strict less-than keeps the earlier, smaller thread count on a tie.
                if (elapsedTimeAve_ < elapsedTimeAveKeep_)
                {
                    threadCountKeep_ = threadCount_;
                    elapsedTimeAveKeep_ = elapsedTimeAve_;
                }

                // Thread counts go 1, then 4, then 8. Any other value ends the run and publishes
                // the kept best.
                if (threadCount_ == 1)
                {
                    ResetMeasurement(4);
                }
                else if (threadCount_ == 4)
                {
                    ResetMeasurement(8);
                }
                else
                {
                    FFmpegUtils.threadCount = threadCountKeep_;
                    Debug.Log(String.Format("Result FFmpegUtils.threadCount={0}", FFmpegUtils.threadCount));

                    phase = Phase.End;
                    Destroy();
                    // The parameterless call is this class's cleanup of encoder and textures. The
                    // one-argument call is Unity's Object.Destroy, which removes this component.
                    Destroy(this);
                }
            }
        }

        public void MakeTexture(Texture2D texture)
        {
            if (texture != null)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    for (int y = 0; y < texture.height; y++)
                    {
                        // Each channel is a diagonal ramp that wraps every 256 steps. For seed 0
                        // at x 3, y 1, red is (2048 + 3 + 1) % 256 = 4, giving 4/256.
                        texture.SetPixel(x, y, new Color(((1024 * 2) + seed + x + y) % 256 / 256.0f, ((1024 * 2) + seed + x - y) % 256 / 256.0f, ((1024 * 2) + seed - x - y) % 256 / 256.0f));
                    }
                }

                texture.Apply();

                // Shifting seed by 10 per call gives the three textures different patterns. If
                // seed wraps to a negative value, it restarts at 0.
                seed += 10;
                if (seed < 0)
                {
                    seed = 0;
                }
            }
        }

        public void UpdateMeasurement()
        {
            // One sample is the wall-clock time of five back-to-back encodes at threadCount_
            // threads, cycling through the three textures.
            DateTime now = DateTime.Now;
            for (int i = 0; i < MeasurementCounterMax; i++)
            {
                textureInfo_.SetTexture(textures_[(i % textures_.Length)]);

                // エンコード
                FFmpeg.Encode(
                    encoder_, bitrate_, 15, gop_size_, gop_bframe_, threadCount_, (int)FFmpegUtils.presetRate,
                    textureInfo_.textureWidth, textureInfo_.textureHeight, textureInfo_.colorPtr,
                    textureInfo_.textureWidth, textureInfo_.textureHeight
                );
            }
            TimeSpan timeSpan = DateTime.Now - now;
            // Stored in seconds, so 250 ms of encoding gives 0.25.
            elapsedTime_ = (float)timeSpan.TotalMilliseconds / 1000.0f;

            if (elapsedTimeMax_ < elapsedTime_)
            {
                elapsedTimeMax_ = elapsedTime_;
            }

            elapsedTimes_[(elapsedTimeIndex_++ % elapsedTimes_.Length)] = elapsedTime_;

            elapsedTimeAve_ = 0.0f;

            // Averages only the filled slots. After three batches count is 3, so the mean covers
            // three samples rather than being diluted by seven zeros.
            int count = elapsedTimeIndex_ < elapsedTimes_.Length ? elapsedTimeIndex_ : elapsedTimes_.Length;
            for (int i = 0; i < count; i++)
            {
                elapsedTimeAve_ += elapsedTimes_[i];
            }
            elapsedTimeAve_ /= count;
        }

        private void DebugLogOut()
        {
            // log出力
            Debug.Log(String.Format("threadCount={0} : elapsedTimeAve={1} : elapsedTimeMax={2}", threadCount_, elapsedTimeAve_, elapsedTimeMax_));
        }

        /// <summary>
        /// Returns true once the component is attached. Its Start then begins the measurement.
        /// </summary>
        static public bool Setup()
        {
            GameObject go = new GameObject("FFmpegBenchmarkTest");
            if (go != null)
            {
                FFmpegBenchmarkTest ftb = go.AddComponent<FFmpegBenchmarkTest>();

                return true;
            }

            return false;
        }
    }
}

/*
 * Measures frame timings while a benchmark runs and turns them into an avatar limit. A stopwatch
 * runs from the end of one Update to the next. LateUpdate marks the update share, the camera pre-
 * and post-render callbacks mark the render share, and the remainder counts as other. Each
 * finished frame goes into a circular buffer that is averaged every frame, and the averaged
 * duration of a fixed arithmetic loop scales a per-device reference avatar count. Nothing is
 * measured before StartBenchmark, and once StopBenchmark sets isEnd, Update does no further work.
 */
using Delta.Core.Utility;
using Delta.Device;
using Sample;
using SRDebugger;
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;

/**
* description:用於效能測試
* */

namespace Delta.Avatar.Benchmark
{
    /// <summary>
    /// Awake reads this listener from the same GameObject, and the attribute ensures it exists
    /// there.
    /// </summary>
    [RequireComponent(typeof(BenchmarkLateUpdateListener))]
    public class BenchmarkAvatar : SingletonMonoBehaviour<BenchmarkAvatar>
    {
        #region

        //平均幀時間(1000毫秒/平均幀率)。等於總耗時/總幀率
        public double averageFrameTime { get; private set; }

        //平均update時間
        public double averageUpdateTime { get; private set; }

        //平均render時間
        public double averageRenderTime { get; private set; }

        //平均其他時間
        public double averageOtherTime { get; private set; }

        //平均跑分時間
        public double averageBenchmarkTime { get; private set; }
        #endregion

        private float fps_;
        private float averageFPS_;
        private int fpsCounter_;

        public void StartBenchmark()
        {
            isStart = true;
            fps_ = 0;
            averageFPS_ = 0;
            fpsCounter_ = 0;

            UnityEngine.Debug.Log("Start Benchmark!");
        }

        public void StopBenchmark()
        {
            isEnd = true;
            UnityEngine.Debug.Log("Stop Benchmark!");
        }

        /// <summary>
        /// Reference figures per device class: a device whose averaged benchmark time equals
        /// benchmarkTime milliseconds is allowed validAvatarNum avatars.
        /// </summary>
        private struct AvatarLimitData
        {
            public double renderTime;
            public double benchmarkTime;
            public int validAvatarNum;
        }

        struct BenchmarkData
        {
            public double frameTime;
            public double updateTime;
            public double renderTime;
            public double otherTime;
            public double benchmarkTime;
        }

        private AvatarLimitData pc_fps60 = new AvatarLimitData
        {
            renderTime = 0.1,
            benchmarkTime = 0.675,
            validAvatarNum = 100
        };

        private AvatarLimitData smartPhone_fps30 = new AvatarLimitData
        {
            renderTime = 0.1,
            benchmarkTime = 0.115,
            validAvatarNum = 80
        };

        private const int bufferSize = 300;

        /// <summary>
        /// Filled in piece by piece during a frame by Update, OnLateUpdate and the camera
        /// callbacks, then copied into the buffer by EndFrame.
        /// </summary>
        private BenchmarkAvatar.BenchmarkData lastBenchmarkData;

        private CircularBuffer<BenchmarkAvatar.BenchmarkData> benchmarkDataBuffer = new CircularBuffer<BenchmarkAvatar.BenchmarkData>(300);

        private double renderStartTime;

        private StringBuilder strBenchmark = new StringBuilder();

        private bool isStart;

        private bool isEnd;

        //測試用的Stopwatch
        private readonly Stopwatch benchmarkStopwatch = new Stopwatch();

        /// <summary>
        /// The callbacks are combined into Unity's static Camera delegates, so they fire for every
        /// camera that renders, whether or not a benchmark is running.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();                                                                                   //SingletonMonoBehavior Awake Function
            BenchmarkLateUpdateListener componentInScene = GetComponent<BenchmarkLateUpdateListener>();    

            //將LateUpdate的委派設為OnLateUpdate，用來記錄update時間
            componentInScene.OnLateUpdate = OnLateUpdate;


            //在畫面預渲染前進行的委派，設置為OnCameraPreRender
            Camera.onPreRender = (Camera.CameraCallback)Delegate.Combine(Camera.onPreRender, new Camera.CameraCallback(OnCameraPreRender));
            //在畫面渲染後進行的委派，設置為OnCameraPostRender
            Camera.onPostRender = (Camera.CameraCallback)Delegate.Combine(Camera.onPostRender, new Camera.CameraCallback(OnCameraPostRender));
        }

        public void Update()
        {
            //如果沒有測試或結束測試则停止Update
            if (!isStart || isEnd)
            {
                return;
            }

            //fps_ = 1秒(framTime)/deltaTime 等於幀數

            fps_ += 1f / Time.deltaTime;

            //如果fpsCounter_小於10000，則將fpsCounter加1並計算平均fps
            if (fpsCounter_ < 10000)
            {
                // The counter stops at 10000; after that fps_ still grows, but averageFPS_ is no
                // longer recomputed and keeps its last value.
                fpsCounter_++;
                averageFPS_ = fps_ / fpsCounter_;

            }
            //結束上一幀的測量
            EndFrame();

            //如果benchmarkDataBuffer有數據則計算各項平均時間
            if (benchmarkDataBuffer.Count > 0)
            {
                double frameTime = 0;
                double updateTime = 0;
                double renderTime = 0;
                double otherTime = 0;
                double benchmarkTime = 0;

                // The averages cover every entry the buffer currently holds; the buffer is
                // constructed with 300.
                int count = benchmarkDataBuffer.Count;

                for (int i = 0; i < count; i++)
                {
                    frameTime += benchmarkDataBuffer[i].frameTime;
                    updateTime += benchmarkDataBuffer[i].updateTime;
                    renderTime += benchmarkDataBuffer[i].renderTime;
                    otherTime += benchmarkDataBuffer[i].otherTime;
                    benchmarkTime += benchmarkDataBuffer[i].benchmarkTime;
                }

                averageFrameTime = frameTime / count;                           //平均總耗時 = 所有總耗時/所有幀數
                averageUpdateTime = updateTime / count;                         //平均Update時間 = 所有Update總數/所有幀數
                averageRenderTime = renderTime / count;                         //平均Render時間 = 所有Render總數/所有幀數
                averageOtherTime = otherTime / count;                           //平均其他時間 = 所有其他總數/所有幀數
                averageBenchmarkTime = benchmarkTime / count;                   //平均跑分時間 = 所有跑分總數/所有幀數

                int limitPlayerNum = -1;                                        //limit人數

                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
                {
                    // Example: a reference of 0.115 ms for 80 avatars and a measured 0.23 ms give
                    // 0.5 × 80 = 40, while a faster 0.05 ms gives 184, which is clamped to 80. The
                    // clamp never goes below 1.
                    limitPlayerNum = (int)((smartPhone_fps30.benchmarkTime / averageBenchmarkTime) * smartPhone_fps30.validAvatarNum);
                    limitPlayerNum = Mathf.Clamp(limitPlayerNum, 1, smartPhone_fps30.validAvatarNum);
                }
                else
                {
                    // Same scaling against the PC reference: a measured 1.35 ms gives 0.675 / 1.35
                    // × 100 = 50.
                    limitPlayerNum = (int)((pc_fps60.benchmarkTime / averageBenchmarkTime) * pc_fps60.validAvatarNum);
                    limitPlayerNum = Mathf.Clamp(limitPlayerNum, 1, pc_fps60.validAvatarNum);
                }

                SingletonMonoBehaviour<BenchmarkAvatarLimit>.Instance.avatarLimit = limitPlayerNum;
            }


            SingletonMonoBehaviour<BenchmarkAvatarLimit>.Instance.averageFPS = averageFPS_;
            // EndFrame has just reset the stopwatch, so timing for the next frame starts from zero
            // here.
            benchmarkStopwatch.Start();

            //誤差timer用來確保數據可以完整得到，最後會與benchmarkStopwatch算出最終真正執行的時間
            double errorTimer = benchmarkStopwatch.Elapsed.TotalMilliseconds;

            //跑分用的計算結果
            float num = 0f;

            //該次數用來製作計算avargeBenchmark用到的跑分時間，可透過降低此次數降低跑分所需耗時
            for (int i = 0; i < 5000; i++)
            {
                // A fixed 5000-term floating-point series whose duration alone is recorded. It
                // runs inside the frame being timed, so it also adds to that frame's update time.
                num += 1f / Mathf.Pow(16f, (float)i) * (4f / (float)(8 * i + 1) - 2f / (float)(8 * i + 4) - 1f / (float)(8 * i + 5) - 1f / (float)(8 * i + 6));
            }

            //lastBenchmarkData是struct中定義的計算時間，用來返回結束數值
            lastBenchmarkData.benchmarkTime = benchmarkStopwatch.Elapsed.TotalMilliseconds - errorTimer;
        }

        /// <summary>
        /// Closes the frame whose timing began at the end of the previous Update. On the first call
        /// the stopwatch is not running, so nothing is recorded. Setting renderStartTime to -1 lets
        /// the next frame's first pre-render capture its start.
        /// </summary>
        private void EndFrame()
        {
            //如果計時器正在執行，則結束該Frame並記錄數值
            if (benchmarkStopwatch.IsRunning)
            {
                lastBenchmarkData.frameTime = Time.unscaledDeltaTime * 1000f;
                // Example: 16 ms elapsed, 5 ms update and 8 ms render leave 3 ms other.
                lastBenchmarkData.otherTime = benchmarkStopwatch.Elapsed.TotalMilliseconds - lastBenchmarkData.updateTime - lastBenchmarkData.renderTime;
                benchmarkDataBuffer.PushBack(lastBenchmarkData);
                benchmarkStopwatch.Reset();
                renderStartTime = -1;
            }
        }

        private void OnLateUpdate()
        {
            //返回所有update需要耗費的時間
            lastBenchmarkData.updateTime = benchmarkStopwatch.Elapsed.TotalMilliseconds;
        }

        private void OnCameraPreRender(Camera cam)
        {
            //如果尚未記錄渲染開始時間(-1)則記錄目前時間
            if (renderStartTime == -1d)
            {
                // Only the first camera of a frame sets the start, while each post-render
                // overwrites renderTime. With several cameras, the render share therefore spans
                // from the first pre-render to the last post-render.
                renderStartTime = benchmarkStopwatch.Elapsed.TotalMilliseconds;
            }
        }

        private void OnCameraPostRender(Camera cam)
        {
            //畫面渲染時間 = 實際執行總時間 - 執行時間
            lastBenchmarkData.renderTime = benchmarkStopwatch.Elapsed.TotalMilliseconds - renderStartTime;
        }
    }
}

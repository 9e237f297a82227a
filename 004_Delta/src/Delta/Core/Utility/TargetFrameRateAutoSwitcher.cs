/*
 * Picks an automatic target frame rate from measured performance. While status is Run and
 * AppConfig's autoFrameRateEnabled is on, each frame's instantaneous FPS is counted into one of
 * three buckets. About every 5 seconds, the bucket counts choose 15, 30 or 60 FPS, which is
 * written to AppConfig.autoFrameRate and applied. Setup creates a scene-persistent instance if
 * none exists. Start forces Stop, so Run only takes effect when called after Start.
 */
using Delta.Device;
using UnityEngine;

namespace Delta.Core.Utility
{
    public class TargetFrameRateAutoSwitcher : SingletonMonoBehaviour<TargetFrameRateAutoSwitcher>
    {
        public enum Status
        {
            Stop,
            Run
        }

        private Status status_ = Status.Stop;

        public Status status
        {
            get
            {
                return status_;
            }
        }

        private int fps15Counter_ = 0;
        private int fps30Counter_ = 0;
        private int fps60Counter_ = 0;
        private const float FpsCounterUpdateTime = 5f;
        private float fpsCounterUpdateTimer_ = 0f;
        private int debugLoadLevel_ = 0;

        public void Run()
        {
            status_ = Status.Run;
        }

        public void Stop()
        {
            status_ = Status.Stop;
        }

        private void Start()
        {
            Stop();
        }

        private void Update()
        {
            if (status_ == Status.Run && AppConfig.Instance.autoFrameRateEnabled)
            {
                // Uses only the last frame's duration; for example, a deltaTime of 0.05 gives 20
                // fps, which falls in the 30 bucket.
                var fps = 1.0f / Time.deltaTime;

                // Buckets are: below 14 for 15, 14 up to 29 for 30, and 29 up to 59 for 60; frames
                // at 59 fps or more are not counted at all.
                if (fps < 14) fps15Counter_++;
                else if (fps < 29) fps30Counter_++;
                else if (fps < 59) fps60Counter_++;

                fpsCounterUpdateTimer_ += Time.deltaTime;

                // Time is summed only while running; the decision fires once more than 5 seconds
                // of frame time has accumulated.
                if (fpsCounterUpdateTimer_ > FpsCounterUpdateTime)
                {
                    fpsCounterUpdateTimer_ = 0f;

                    if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone)
                    {
                        // On smartphones the 60 bucket is merged into 30, so FPS60 is chosen only
                        // when no frame in the window ran below 59 fps.
                        fps30Counter_ += fps60Counter_; fps60Counter_ = 0;
                    }

                    // With counts 15=10, 30=40, 60=100, the else branch gives FPS60. With 15=50,
                    // 30=20, 60=60, the 15 bucket beats 30 but not 60, so the result is still
                    // FPS60. Ties always fall to the faster rate.
                    if (fps15Counter_ > fps30Counter_)
                    {
                        if (fps15Counter_ > fps60Counter_) AppConfig.Instance.autoFrameRate = AppConfig.FrameRate.FPS15;
                        else AppConfig.Instance.autoFrameRate = AppConfig.FrameRate.FPS60;
                    }
                    else
                    {
                        if (fps30Counter_ > fps60Counter_) AppConfig.Instance.autoFrameRate = AppConfig.FrameRate.FPS30;
                        else AppConfig.Instance.autoFrameRate = AppConfig.FrameRate.FPS60;
                    }

                    // Applies the rate just stored in autoFrameRate.
                    AppConfig.Instance.UpdateFrameRate(false);

                    // カウンタをリセット
                    fps15Counter_ = 0;
                    fps30Counter_ = 0;
                    fps60Counter_ = 0;
                }
            }
        }

        /// <summary>
        /// Returns true only when it creates the object. The AddComponent call's Awake registers
        /// the instance, and DontDestroyOnLoad keeps it across scene loads.
        /// </summary>
        public static bool Setup()
        {
            if (!HasInstance)
            {
                var obj = new GameObject("TargetFrameRateAutoSwitcher");
                if (obj != null)
                {
                    obj.AddComponent<TargetFrameRateAutoSwitcher>();
                    DontDestroyOnLoad(obj);
                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Moves a float linearly toward a target over a given time. RateValueUnit holds the state and
 * advances whenever its Update is called with elapsed seconds. RateValueInterpolation is a
 * MonoBehaviour that feeds one unit Time.deltaTime each frame and exposes StartValue. It also
 * draws two OnGUI buttons that start runs to 17 and to 0 over five seconds.
 */
using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// Rate値を指定時間分、線形補間した値をもつ
    /// </summary>
    public class RateValueInterpolation : MonoBehaviour
    {
        private RateValueUnit unit_ = new RateValueUnit();

        private void Update()
        {
            unit_.Update(Time.deltaTime);
        }

        public void StartValue(float aim , float time)
        {
            unit_.Start(aim, time);
        }

        private void OnGUI()
        {
            if(GUI.Button(new Rect(300,0,100,100),"rate " + unit_.CurrentRate.ToString()))
            {
                unit_.Start(17.0f , 5.0f);
            }

            if(GUI.Button(new Rect(300,100,100,100),"val " + unit_.CurrentValue.ToString()))
            {
                unit_.Start(0.0f,5.0f);
            }
        }

    }

    /// <summary>
    /// Rate値を指定時間分、線形補間した値をもつユニットクラス
    /// </summary>
    public class RateValueUnit
    {
        /// <summary>
        /// Stateは、補間するかどうかを判定するステートです。
        /// </summary>
        public enum State
        {
            Fix,            // 完了・補間なし
            Increasing,     // 補間中
        }

        private float timer_;     // 経過時間
        private float maxTimer_;  // 最大時間
        private State state_;      // 補間状態

        private float aimValue_;        // 目指す値
        private float startValue_;      // 補間開始位置の値
        
        private float currentRate_;     // 現在の補間によるrate値

        /// <summary>
        /// 現在値
        /// </summary>
        public float CurrentRate
        {
            get { return currentRate_; }
        }

        public void Update(float delta)
        {
            if(state_ == State.Increasing)
            {
                timer_ += delta;

                if(timer_ >= maxTimer_)
                {
                    state_ = State.Fix;
                    currentRate_ = 1.0f;
                }
                else
                {
                    // The rate is elapsed time over total time, and it becomes exactly 1 once the
                    // timer passes maxTimer_; for example, 2 s into a 5 s run gives 0.4.
                    currentRate_ = (timer_ / maxTimer_);
                }
            }
        }

        public void Start(float aimValue , float time)
        {
            // Taking the start from CurrentValue lets a new Start interrupt a running one without
            // a jump; for example, halfway through a run from 0 to 17, the next run begins at 8.5.
            startValue_ = CurrentValue;
            aimValue_ = aimValue;
            timer_ = 0;

            if(time > 0)
            {
                maxTimer_ = time;
                currentRate_ = 0.0f;
                state_ = State.Increasing;
            }
            else
            {
                // A time of zero or less finishes at once, because state Fix makes CurrentValue
                // return aimValue_ immediately.
                maxTimer_ = 0;
                state_ = State.Fix;
            }
        }

        /// <summary>
        /// 値を返す
        /// </summary>
        public float CurrentValue
        {
            get
            {
                if(state_ == State.Fix)
                {
                    return aimValue_;
                }

                // Example: start 0, aim 17 and rate 0.4 give 0.4 × 17 + 0 = 6.8.
                float currentDistance = aimValue_ - startValue_;

                return (currentRate_ * currentDistance) + startValue_;
            }
        }
    }
}

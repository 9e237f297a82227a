/*
 * Interpolators driven by time for a float, a color and a transform. LerpTime keeps start, target
 * and current values plus an elapsed and a total time. Start sets them, Update advances by a
 * delta, and ManipulateTime jumps to an absolute time; both turn elapsed/total into a rate from 0
 * to 1. LerpColor and LerpTransform run the base from 0 to 1, so the value the base returns is a
 * rate, which they apply to their own start and target values. Until Start gives a duration,
 * maxTime_ stays -1 and time does not advance.
 */
using UnityEngine;

namespace IwSdk.Common
{
    /// <summary>
    /// floatでLerpする際、パラメータや単位で値を確認したいときにこのクラスからインスタンスをつくっときます。
    /// </summary>
    public class LerpTime
    {
        private float now_;
        private float aim_;
        private float start_;
        private float currentTime_;
        /// <summary>
        /// A value of -1 means not started: Update returns start_, Rate returns 0 and
        /// ManipulateTime does nothing until a Start call supplies a time of 0 or more.
        /// </summary>
        private float maxTime_ = -1;
        /// <summary>
        /// 初期化のみでデフォルトコンストラクタを使用する.
        /// </summary>
        public LerpTime()
        {

        }
        /// <summary>
        /// 初期化付きのデフォルトコンストラクタを使用する.
        /// </summary>
        /// <param name="init">初期値</param>
        public LerpTime(float init)
        {
            Init(init);
        }
        /// <summary>
        /// 使用する前にかならずInitを呼んでください。初期値一致で動く。
        /// </summary>
        /// <param name="init">初期値</param>
        public void Init(float init)
        {
            // Only the three values are reset, not maxTime_ or currentTime_. If a run has already
            // finished, the next Update therefore returns aim_, which is now the init value.
            now_ = start_ = aim_ = init;
        }

        /// <summary>
        /// Lerp開始
        /// </summary>
        /// <param name="from">Lerp開始時の数値</param>
        /// <param name="to">Lerp目標の数値</param>
        /// <param name="time">Lerp時間</param>
        public void Start(float from, float to, float time)
        {
            start_ = from;
            aim_ = to;
            now_ = from;
            maxTime_ = time;
            currentTime_ = 0;
        }
        /// <summary>
        /// Lerp開始、from指定なし、今の数値を開始に使用する
        /// </summary>
        /// <param name="to"></param>
        /// <param name="time"></param>
        public void Start(float to, float time)
        {
            // The run starts from wherever the last Update or ManipulateTime left now_, so
            // retargeting mid-run continues from the current value without a jump.
            start_ = now_;
            aim_ = to;
            maxTime_ = time;
            currentTime_ = 0;

        }
        /// <summary>
        /// 現在のタイマー進行状況に応じてタイムラインを操作
        /// </summary>
        /// <param name="time">秒数指定</param>
        public virtual void ManipulateTime(float time)
        {
            if (maxTime_ < 0)
            {
                return;
            }
            // Clamping to [0, maxTime_] means a time of 5 with maxTime_ 2 lands exactly on aim_,
            // and a negative time lands on start_.
            time = Mathf.Clamp(time, 0, maxTime_);
            currentTime_ = time;
            // A zero duration gives rate 1, which avoids dividing by zero and jumps straight to
            // aim_.
            var rate = maxTime_ == 0 ? 1 : currentTime_ / maxTime_;
            now_ = Mathf.Lerp(start_, aim_, rate);
        }
        /// <summary>
        /// タイムライン進行状況算出
        /// </summary>
        /// <returns>0-1</returns>
        public float Rate()
        {
            if (maxTime_ < 0)
            {
                return 0;
            }
            if (currentTime_ >= maxTime_)
            {
                return 1;
            }
            return maxTime_ == 0 ? 1 : currentTime_ / maxTime_;
        }
        /// <summary>
        /// Lerp進行、呼び出し毎に進めるdeltaとか
        /// </summary>
        /// <param name="delta">経過時間</param>
        /// <returns>Lerp結果</returns>
        public virtual float Update(float delta)
        {
            if (maxTime_ < 0)
            {
                return start_;
            }
            // After the end, now_ is set to aim_ and returned without touching the time.
            if (currentTime_ >= maxTime_)
            {
                // now_ is pinned to aim_ so Now() agrees with the return value even if Init or
                // Start(to, time) moved aim_ after the run ended.
                now_ = aim_;
                return aim_;
            }
            currentTime_ += delta;
            if (currentTime_ >= maxTime_)
            {
                // Example: maxTime_ 1, currentTime_ 0.9 and delta 0.3 give 1.2, which is clamped
                // to 1, so the rate is exactly 1 and the result does not overshoot aim_.
                currentTime_ = maxTime_;
            }
            var rate = maxTime_ == 0 ? 1 : currentTime_ / maxTime_;
            now_ = Mathf.Lerp(start_, aim_, rate);
            return now_;
        }
        /// <summary>
        /// 今のLerp値
        /// </summary>
        /// <returns></returns>
        public float Now()
        {
            return now_;
        }
    }
    /// <summary>
    /// Lerp対象がカラーの時はこのクラスを使用しなさいです。
    /// </summary>
    public class LerpColor : LerpTime
    {
        private Color nowColor_ = Color.black;
        private Color aimColor_ = Color.black;
        private Color startColor_ = Color.black;


        /// <summary>
        /// 初期化. 現在値・目標値・開始値をすべて指定色にする
        /// </summary>
        /// <param name="color">初期色</param>
        public new void Init(Color color)
        {
            // The base is parked at 0 so that the value it returns can later serve as the color
            // rate.
            base.Init(0);
            nowColor_ = aimColor_ = startColor_ = color;
        }
        public void Start(Color from, Color to, float time)
        {
            startColor_ = from;
            aimColor_ = to;
            nowColor_ = from;
            // Running the base from 0 to 1 makes Mathf.Lerp return the rate itself, which Update
            // then feeds to Color.Lerp.
            base.Start(0, 1, time);
        }
        /// <summary>
        /// 上書き前提Lerpスタート　aの値は、Updateを過ぎるか初期値乗っ取りが走らないと一致しない
        /// </summary>
        /// <param name="to"></param>
        /// <param name="time"></param>
        public void Start(Color to, float time)
        {
            // Continues from the color reached so far, while the base restarts from 0 whatever its
            // own now_ holds.
            startColor_ = nowColor_;
            aimColor_ = to;
            base.Start(0, 1, time);
        }

        /// <summary>
        /// Lerp進行　呼び出し毎に進める何か
        /// </summary>
        /// <param name="delta">事象経過した時間</param>
        /// <returns>Lerp進行度合</returns>
        public override float Update(float delta)
        {
            var rate = base.Update(delta);
            // The color overloads of Start pass 0 and 1, so the base result is the rate. Before
            // any Start, the base returns start_ (0), so the color stays at startColor_.
            nowColor_ = Color.Lerp(startColor_, aimColor_, rate);
            return rate;
        }

        /// <summary>
        /// Lerp値算出
        /// </summary>
        /// <returns></returns>
        public Color NowColor()
        {
            return nowColor_;
        }
        /// <summary>
        /// 引数無しは引数をtime=0のとき 再生する際は引数を再生時間として使用
        /// </summary>
        /// <param name="time">表示時間</param>
        public override void ManipulateTime(float time)
        {
            base.ManipulateTime(time);
            // Rate() is read after the base has clamped currentTime_, so the color matches the
            // moment the base was moved to.
            nowColor_ = Color.Lerp(startColor_, aimColor_, Rate());
        }

    }

    /// <summary>
    /// Lerp対象がtransform（Position,rotation,Scale）の時は、このクラスを使用しなさい.
    /// </summary>
    public class LerpTransform : LerpTime
    {
        private Vector3 nowPosition_ = Vector3.zero;
        private Vector3 aimPosition_ = Vector3.zero;
        private Vector3 startPosition_ = Vector3.zero;

        private Quaternion nowRotation_ = Quaternion.identity;
        private Quaternion aimRotation_ = Quaternion.identity;
        private Quaternion startRotation_ = Quaternion.identity;

        private Vector3 nowScale_ = Vector3.one;
        private Vector3 aimScale_ = Vector3.one;
        private Vector3 startScale_ = Vector3.one;

        /// <summary>
        /// Init(0) calls the inherited float overload, which parks the base at 0 the same way
        /// LerpColor does.
        /// </summary>
        new public void Init(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Init(0);
            nowPosition_ = aimPosition_ = startPosition_ = position;
            nowRotation_ = aimRotation_ = startRotation_ = rotation;
            nowScale_ = aimScale_ = startScale_ = scale;
        }

        public void Start(Vector3 fromPosition, Quaternion fromRotation, Vector3 fromScale,
                Vector3 toPosition, Quaternion toRotation, Vector3 toScale, float time)
        {
            startPosition_ = fromPosition;
            aimPosition_ = toPosition;
            nowPosition_ = fromPosition;
            startRotation_ = fromRotation;
            aimRotation_ = toRotation;
            nowRotation_ = fromRotation;
            startScale_ = fromScale;
            aimScale_ = toScale;
            nowScale_ = fromScale;
            // One base timeline from 0 to 1 drives position, rotation and scale together, so all
            // three finish at the same moment.
            base.Start(0, 1, time);
        }


        public void Start(Vector3 toPosition, Quaternion toRotation, Vector3 toScale, float time)
        {
            // fromの設定を今の値で塗り替える
            startPosition_ = nowPosition_;
            aimPosition_ = toPosition;

            startRotation_ = nowRotation_;
            aimRotation_ = toRotation;

            startScale_ = nowScale_;
            aimScale_ = toScale;

            // Like LerpColor.Start(to, time), this continues from the values reached so far and
            // restarts the base timeline at 0.
            base.Start(0, 1, time);
        }

        /// <summary>
        /// Update毎に呼び出し、値を返却する
        /// </summary>
        ///  <param name="delta">Lerp経過時間</param>
        /// <returns>Lerp進行度合</returns>
        public override float Update(float delta)
        {
            var rate = base.Update(delta);
            nowPosition_ = Vector3.Lerp(startPosition_, aimPosition_, rate);
            // Rotation is spherically interpolated between the two quaternions, while position and
            // scale are interpolated linearly using the same rate.
            nowRotation_ = Quaternion.Slerp(startRotation_, aimRotation_, rate);
            nowScale_ = Vector3.Lerp(startScale_, aimScale_, rate);
            return rate;
        }
        public Vector3 NowPosition()
        {
            return nowPosition_;
        }
        public Quaternion NowRotation()
        {
            return nowRotation_;
        }
        public Vector3 NowScale()
        {
            return nowScale_;
        }

        /// <summary>
        /// 引数無しは引数をtime=0の状態 再生する際は再生時間として利用される　
        /// </summary>
        /// <param name="time">manipuate指定時間</param>
        public override void ManipulateTime(float time)
        {
            base.ManipulateTime(time);
            // Rate() is called three times but returns the same value, because nothing changes
            // between the calls.
            nowPosition_ = Vector3.Lerp(startPosition_, aimPosition_, Rate());
            nowRotation_ = Quaternion.Slerp(startRotation_, aimRotation_, Rate());
            nowScale_ = Vector3.Lerp(startScale_, aimScale_, Rate());
        }
    }

}

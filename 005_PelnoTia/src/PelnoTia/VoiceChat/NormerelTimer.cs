using System;
using UnityEngine;

namespace PelnoTia.VoiceChat
{
  /// <summary>
  /// タイマークラス
  /// </summary>
  public class NormerelTimer
  {
    /// <summary> タイマー スタート地点</summary>
    private DateTime m_startTime;
    private readonly int m_nInterval;
    public delegate void TimerCallback(object p0);

    /// <summary> Invoke時のコールバック処理</summary>
    public NormerelTimer.TimerCallback onTimer = (object a) => { };

    /// <summary> コールバック関数の引数用パラメータ </summary>
    private object m_argParam;

    /// <summary> タイマー有効/無効</summary>
    private bool m_isEnable;

    /// <summary>
    /// タイマーの間隔
    /// </summary>
    public int Interval
    {
      get
      {
        return this.m_nInterval;
      }
    }

    /// <summary>
    /// タイマーの有効/無効
    /// </summary>
    public bool Enable
    {
      set
      {
        this.m_isEnable = value;
      }
      get
      {
        return this.m_isEnable;
      }
    }

    /// <summary>
    /// 開始時間セット
    /// </summary>
    /// <param name="startTime">開始時間</param>
    public void SetStartTime(DateTime startTime)
    {
      this.m_startTime = startTime;
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="startTime">開始時間</param>
    /// <param name="nInterval">時間間隔</param>
    public NormerelTimer(DateTime startTime, int nInterval, bool initEnable = false, object param = null)
    {
      this.m_startTime = startTime;
      this.m_nInterval = nInterval;
      this.m_isEnable = initEnable;
      this.m_argParam = param;
    }

    /// <summary>
    /// アップデート.<br/>
    /// </summary>
    public void Update()
    {
      if (this.m_isEnable)
      {
        // Fires on every Update once the interval has passed, until the start time is reset or the
        // timer is disabled.
        if ((DateTime.Now - this.m_startTime).TotalMilliseconds >= this.m_nInterval)
        {
          this.onTimer(this.m_argParam);
        }
      }
    }
  }
}

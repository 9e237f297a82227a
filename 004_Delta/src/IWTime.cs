/*
 * Keeps a clock synchronized with the server in static state. UpdateServerTime records the latest
 * server time together with the local realtime at which it arrived, and CurrentTime extrapolates
 * from that pair. A separate gimmick init time can be captured once from the server time, cleared
 * with its old value saved, and then restored from that saved value.
 */
using UnityEngine;

/// <summary>
/// IWサーバ側の時刻を取得するためのクラス。
/// スタティックメンバのみ実装
/// </summary>
public class IWTime
{
    public const float PING_PERIOD = 5f; // 最後に受け取ったサーバ時刻を起点とした、返すクライアント時刻の間隔補正上限

    private static float clientTime = 0f; // 最後にサーバから受け取った時刻を受け取った際のクライアント時刻

    private static double serverTime = 0d;	// 最後にサーバより受け取ったサーバ時刻

    private static double worldGimmickInitTime = -1d; // ワールド上のギミックを初期化した時刻

    private static double worldGimmickInitTimeTemp = -1d; // 一時退避用

    /// <summary>
	/// サーバと同期を取得したアプリ起動からの現在経過時間(sec)を返す
    /// </summary>
    public static double CurrentTime
    {
        get
        {
			float diff = Time.realtimeSinceStartup - clientTime;
            // Local extrapolation is capped at PING_PERIOD. Example: server time 100.0 received at
            // local time 20.0 returns 103.0 at local 23.0, but only 105.0 at local 30.0.
            if (diff > PING_PERIOD)
				diff = PING_PERIOD;
            return serverTime + diff;
        }
    }

    /// <summary>
    /// サーバ時刻をもらった時のみ現在の時刻を返す
    /// </summary>
    public static double GetCurrentTimeIfReceiveTime()
    {
        // A serverTime of 0 is taken to mean no server time has been received yet.
        if (serverTime == 0d)
        {
            return 0d;
        }
        return CurrentTime;
    }

    /// <summary>
    /// サーバから受け取った最近のサーバ時刻を返す
    /// </summary>
    public static double ServerTime
    {
        get
        {
            return serverTime;
        }
    }

    /// <summary>
    /// ワールド上のギミックを初期化しているか
    /// </summary>
    public static bool IsWorldGimmickInitTime
    {
        // Any positive value counts as set; -1 marks the unset state.
        get { return 0d < worldGimmickInitTime; }
    }

    /// <summary>
    /// サーバーから受け取った時刻情報を更新する
    /// </summary>
    /// <param name="time">Server time.</param>
    public static void UpdateServerTime(double time)
    {
        // serverTime only moves forward, but clientTime is refreshed on every call. An older
        // incoming time therefore keeps the stored value while restarting the extrapolation from
        // it.
        if (time > serverTime)
            serverTime = time;
        clientTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// ギミックの初期化時刻を変更する
    /// </summary>
    /// <remarks>一度設定されている場合は更新できません</remarks>
    /// <param name="isPrevTime">trueで一つ前の記録を戻す</param>
    public static void SetGimmickInitTime(bool isPrevTime = false)
    {
        // A restore copies the value saved by ResetGimmickInitTime. Otherwise the current server
        // time is captured only if nothing is set. The saved value is cleared in both cases, so a
        // second restore yields -1.
        if (isPrevTime)
        {
            worldGimmickInitTime = worldGimmickInitTimeTemp;
        }
        else if (!IsWorldGimmickInitTime)
        {
            worldGimmickInitTime = serverTime;
        }
        worldGimmickInitTimeTemp = -1d;
    }

    /// <summary>
    /// 時刻をリセットする
    /// </summary>
    public static void ResetGimmickInitTime()
    {
        // The current value is saved before clearing, so SetGimmickInitTime(true) can bring it
        // back.
        worldGimmickInitTimeTemp = worldGimmickInitTime;
        worldGimmickInitTime = -1d;
    }
}

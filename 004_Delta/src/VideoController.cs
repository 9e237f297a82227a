/*
 * Relays play, stop and pause requests to the handlers assigned to the matching Action fields. A
 * field left null turns the call into a no-op.
 */
using UnityEngine;
using Delta.Ui.World;

public class VideoController : MonoBehaviour
{
    public System.Action PlayAction;
    public System.Action StopAction;
    public System.Action PauseAction;

    /// <summary>
    /// 再生.
    /// </summary>
    public void OnPlay()
    {
        PlayAction?.Invoke();
    }

    /// <summary>
    /// 停止.
    /// </summary>
    public void OnStop()
    {
        StopAction?.Invoke();
    }

    /// <summary>
    /// 一時停止.
    /// </summary>
    public void OnPause()
    {
        PauseAction?.Invoke();
    }
}

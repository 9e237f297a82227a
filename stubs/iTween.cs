// Stands in for the iTween tweening library (the calls the code makes): ValueTo, MoveTo and RotateTo
// run on the frame loop as an iTween component on the target, call "onupdate" and "oncomplete" by
// name through SendMessage, and Stop removes them.
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only linear easing exists and no easetype argument is read; real iTween eases by default,
    /// with easeOutExpo.
    /// </summary>
    public enum EaseType { linear }
    public enum LoopType { none, loop, pingPong }

    private Hashtable args;
    private string kind;
    private object from, to;
    private Vector3[] points;
    private bool isLocal, reverse;
    private float elapsed, duration;
    private LoopType loopType;

    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value"); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move"); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate"); }

    public static void Stop(GameObject target)
    {
        foreach (var tween in target.GetComponents<iTween>()) Destroy(tween);
    }

    private static void Launch(GameObject target, Hashtable args, string kind)
    {
        // A new move or rotation replaces the one running on the same object.
        foreach (var old in target.GetComponents<iTween>()) if (kind != "value" && old.kind == kind) Destroy(old);
        var tween = target.AddComponent<iTween>();
        tween.args = args;
        tween.kind = kind;
        tween.Begin();
    }

    private T Arg<T>(string key, T fallback)
    {
        return args.ContainsKey(key) && args[key] is T value ? value : fallback;
    }

    /// <summary>
    /// Arguments such as delay are never read, so a tween starts at once; real iTween waits out a
    /// delay first.
    /// </summary>
    private void Begin()
    {
        isLocal = Arg("isLocal", false);
        loopType = Arg("loopType", LoopType.none);
        float distance;
        if (kind == "value")
        {
            from = args["from"];
            to = args["to"];
            distance = from is float f ? Mathf.Abs((float)to - f) : (ToVector(to) - ToVector(from)).magnitude;
        }
        else if (kind == "move")
        {
            var start = isLocal ? transform.localPosition : transform.position;
            points = new[] { start }.Concat(args["path"] is Vector3[] path ? path : new[] { Arg("position", start) }).ToArray();
            distance = Enumerable.Range(1, points.Length - 1).Sum(i => (points[i] - points[i - 1]).magnitude);
        }
        else
        {
            var start = isLocal ? transform.localEulerAngles : transform.eulerAngles;
            points = new[] { start, Arg("rotation", start) };
            distance = (points[1] - points[0]).magnitude;
        }
        duration = args.ContainsKey("speed") ? distance / System.Convert.ToSingle(args["speed"]) : args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
    }

    private static Vector3 ToVector(object value)
    {
        return value is Vector2 v2 ? (Vector3)v2 : (Vector3)value;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
        Apply(reverse ? 1f - t : t);
        if (t < 1f) return;
        if (loopType == LoopType.none)
        {
            if (args["oncomplete"] is string complete)
                Arg("oncompletetarget", gameObject).SendMessage(complete, SendMessageOptions.DontRequireReceiver);
            Destroy(this);
            return;
        }
        elapsed = 0f;
        if (loopType == LoopType.pingPong) reverse = !reverse;
    }

    /// <summary>
    /// onupdate is called only for value tweens here; real iTween calls it every frame for moves
    /// and rotations too.
    /// </summary>
    private void Apply(float t)
    {
        if (kind == "value")
        {
            object value = from is float f ? Mathf.Lerp(f, (float)to, t)
                : from is Vector2 v2 ? Vector2.Lerp(v2, (Vector2)to, t) : (object)Vector3.Lerp((Vector3)from, (Vector3)to, t);
            if (args["onupdate"] is string update)
                Arg("onupdatetarget", gameObject).SendMessage(update, value, SendMessageOptions.DontRequireReceiver);
        }
        else if (kind == "move")
        {
            var p = PointAlong(t);
            if (isLocal) transform.localPosition = p; else transform.position = p;
        }
        else
        {
            var e = new Vector3(Mathf.LerpAngle(points[0].x, points[1].x, t), Mathf.LerpAngle(points[0].y, points[1].y, t), Mathf.LerpAngle(points[0].z, points[1].z, t));
            if (isLocal) transform.localEulerAngles = e; else transform.eulerAngles = e;
        }
    }

    // The point a fraction t of the way along the path's length.
    private Vector3 PointAlong(float t)
    {
        float total = Enumerable.Range(1, points.Length - 1).Sum(i => (points[i] - points[i - 1]).magnitude);
        float left = t * total;
        for (int i = 1; i < points.Length; i++)
        {
            float segment = (points[i] - points[i - 1]).magnitude;
            if (left <= segment || i == points.Length - 1)
                return segment <= 0f ? points[i] : Vector3.Lerp(points[i - 1], points[i], Mathf.Clamp01(left / segment));
            left -= segment;
        }
        return points[points.Length - 1];
    }
}

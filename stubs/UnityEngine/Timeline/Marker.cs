// Stand-in for UnityEngine.Timeline.Marker and the notification interfaces of UnityEngine.Playables.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class Marker : ScriptableObject
    {
        public double time { get; set; }
        /// <summary>
        /// Settable here; in Unity it is read-only.
        /// </summary>
        public TrackAsset parent { get; set; }
    }
}

namespace UnityEngine.Playables
{
    public interface INotification
    {
        PropertyName id { get; }
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }
}

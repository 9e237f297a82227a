using UnityEngine;
using UnityEngine.SceneManagement;
using Delta.Core.Internet;
using Delta.Core.Utility;

namespace Delta.Core.PushNotification
{
    /// <summary>
    /// PushNotificationManager
    /// </summary>
    public class PushNotificationManager : SingletonMonoBehaviour<PushNotificationManager>
    {

    }

}

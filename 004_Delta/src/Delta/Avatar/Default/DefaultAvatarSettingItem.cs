/*
 * Turns a collider hit on this object into its inspector-configured UnityEvent: Awake initializes
 * the required UiColliderCallbacker and points its callback at unityEvent.Invoke.
 */
using UnityEngine;
using UnityEngine.Events;
using Delta.Ui.Common;
namespace Delta.Avatar.Default
{
    [System.Serializable]
    [RequireComponent(typeof(UiColliderCallbacker))]
    public class DefaultAvatarSettingItem : MonoBehaviour
    {

        private UiColliderCallbacker collider;
        public UnityEvent unityEvent;

        void Awake()
        {
            collider = GetComponent<UiColliderCallbacker>();
            collider.Initialize();
            collider.Callback = new UnityEngine.Events.UnityAction(unityEvent.Invoke);
        }
    }
}

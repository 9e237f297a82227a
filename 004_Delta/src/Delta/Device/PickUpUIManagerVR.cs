/*
 * Tracks which UI object each VR hand holds, in one scene-wide instance. PickedUpUI stores the UI
 * collider's or key's GameObject in that hand's slot. If the other hand held the same object, it
 * releases it there, then notifies any handle component. RemoveUI clears the hand's slot and
 * notifies the same way. The query methods read the slots to report whether a hand holds anything,
 * or holds a camera handle.
 */
using System.Linq;
using Delta.Ui.Common;
using UnityEngine;
using VRUIParts;

namespace Delta.Device
{
    public class PickUpUIManagerVR : MonoBehaviour
    {
        /// <summary>
        /// Slots are indexed by (int)HandType, and a null slot means that hand holds nothing.
        /// PickedUpUI and RemoveUI only ever write the L and R indices.
        /// </summary>
        public GameObject[] pickupObject_ = Enumerable.Repeat<GameObject>(null, 3).ToArray();

        public PickUpUIManagerVR() { }

        public static PickUpUIManagerVR Instance { get; private set; }

        private void Awake()
        {
            // The first instance claims Instance. A later duplicate destroys only this component,
            // not its GameObject.
            if (null == PickUpUIManagerVR.Instance)
            {
                PickUpUIManagerVR.Instance = this;
                return;
            }
            else if (PickUpUIManagerVR.Instance == this) { return; }

            Destroy(this);
        }

        public bool isUIPickedUp(HandControllerBase.HandType handType) {
            // The raw enum value is used as the index, so handType must fall within the three
            // slots.
            return null != pickupObject_[(int)handType];
        }
        public bool isCameraUIPickedUp(HandControllerBase.HandType handType) {
            if (pickupObject_[(int)handType] == null) { return false; }
            // The slot is null-checked first because GetComponent needs an existing object.
            return null != pickupObject_[(int)handType].GetComponent<UiColliderCameraHandle>();
        }

        /// <summary>
        /// When ui is present, only ui's GameObject is checked for a handle. vrKey is looked at
        /// only when ui is absent, so a ui without a handle returns false even if vrKey has one.
        /// </summary>
        public static bool CheckHitUIHandle(UiColliderBase ui, Key vrKey)
        {
            if(ui)
            {
                if (ui.gameObject.GetComponent<UiColliderHandle>()) { return true; }
            }
            else if(vrKey)
            {
                if (vrKey.gameObject.GetComponent<UiColliderHandle>()) { return true; }
            }

            return false;
        }

        public bool PickedUpUI(UiColliderBase ui, Key vrKey, HandControllerBase.HandType handType)
        {
            bool isSucceeded = false;
            // NONE has no slot, so nothing is stored and false is returned.
            if (handType == HandControllerBase.HandType.NONE) { return isSucceeded; }

            // Any non-NONE value other than L is treated as R. idx is this hand's slot and sub is
            // the other hand's slot.
            handType = handType == HandControllerBase.HandType.L ? HandControllerBase.HandType.L : HandControllerBase.HandType.R;
            int idx = (int)(handType == HandControllerBase.HandType.L ? HandControllerBase.HandType.L : HandControllerBase.HandType.R);
            int sub = (int)(handType == HandControllerBase.HandType.L ? HandControllerBase.HandType.R : HandControllerBase.HandType.L);

            if (ui || vrKey)
            {
                // When both ui and vrKey are given, ui takes precedence.
                if(ui) { pickupObject_[idx] = ui.gameObject; }
                else if(vrKey) { pickupObject_[idx] = vrKey.gameObject; }
                
                // If the other hand already holds this object, RemoveUI is called for the opposite
                // hand, so one object sits in one hand only. A handle then receives
                // ButtonAction_remove before the ButtonAction_pickedUp below.
                if(pickupObject_[idx] != null && pickupObject_[idx] == pickupObject_[sub])
                {
                    RemoveUI(ui, vrKey, handType == HandControllerBase.HandType.L ? HandControllerBase.HandType.R : HandControllerBase.HandType.L);
                }

                if (CheckHitUIHandle(ui, vrKey))
                {
                    if(ui)
                    {
                        ui.GetComponent<UiColliderHandle>().ButtonAction_pickedUp(handType);
                    }
                    else if(vrKey)
                    {
                        vrKey.HandleTriggerEnter();
                    }
                }
                // Success means an object was stored, whether or not it had a handle.
                isSucceeded = true;
            }

            return isSucceeded;
        }

        public bool RemoveUI(UiColliderBase ui, Key vrKey, HandControllerBase.HandType handType)
        {
            bool isSucceeded = false;
            if( handType == HandControllerBase.HandType.NONE ) { return isSucceeded; }

            int idx = (int)(handType == HandControllerBase.HandType.L ? HandControllerBase.HandType.L : HandControllerBase.HandType.R);
            if (ui || vrKey)
            {

                // The hand's slot is cleared without comparing its content to ui or vrKey.
                pickupObject_[idx] = null;
                if (ui)
                {
                    UiColliderHandle handle = ui.GetComponent<UiColliderHandle>();
                    if (handle) { handle.ButtonAction_remove(); }
                }
                else if (vrKey)
                {
                    // A key is notified with the same HandleTriggerEnter call on release as on
                    // pickup.
                    vrKey.HandleTriggerEnter();
                }
                isSucceeded = true;
            }

            return isSucceeded;
        }
    }
}

/*
 * Makes an object pickable. While GrabObject is set, LateUpdate moves the object each frame to the
 * grabbing transform plus the configured offset, keeps any axis its Rigidbody freezes and zeroes
 * its velocities. SetDirect instead pins it to a fixed pose that overrides grabbing. Assigning
 * GrabObject also switches the object's own colliders off while it is held. OnReset wires an
 * interact trigger to a Pickup action, and AddHolderSynchronize attaches a holder that syncs the
 * transform.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace IwSdk.Component.Gimmick
{
    public class IW_Pickup : IW_GimmickBase
    {
        [SerializeField]
        public PickState currentState { get; set; } = PickState.Unknown;

        [SerializeField]
        public float velocityPower_ = 1.0f;



        [SerializeField]
        public Vector3 offsetPosition = Vector3.zero;//掴む位置調整

        [SerializeField]
        public Quaternion offsetRotation = Quaternion.identity;//掴む場合の角度調整

        [SerializeField]
        public Vector3 offsetPositionFps = Vector3.zero;//掴む位置調整

        [SerializeField]
        public Quaternion offsetRotationFps = Quaternion.identity;//掴む場合の角度調整

        [SerializeField] private bool isSyncTransform_;

        /// <summary>
        /// The public field and IsCannotRelease read and write the same flag. Nothing in this class
        /// reads it.
        /// </summary>
        public bool isCannotRelease_ = false;

        public bool IsCannotRelease
        {
            get { return isCannotRelease_; }
            set { isCannotRelease_ = value; }
        }

        public bool IsSyncTransform
        {
            get { return isSyncTransform_; }
        }



        /// <summary>
        /// Written through GrabObject, so collider state stays tied to it.
        /// </summary>
        private Transform grabObject = null;


        /// <summary>
        /// When true, LateUpdate applies directPosition_ and directRotation_ and skips grab
        /// following.
        /// </summary>
        private bool isDirectPosition = false;
        private Vector3 directPosition_ = Vector3.zero;
        private Quaternion directRotation_ = Quaternion.identity;


        public Transform GrabObject
        {
            get
            {
                return grabObject;
            }
            set
            {
                // Colliders are enabled only when no grabber is set, so a held object has no
                // active colliders. Colliders on inactive children are not found and keep their
                // state.
                var cols = GetComponentsInChildren<Collider>();
                foreach (var col in cols)
                {
                    if (col)
                        col.enabled = value == null;
                }
                grabObject = value;
            }
        }

        /// <summary>
        /// SetDirect(false, ...) returns to grab following. The pose values are still stored.
        /// </summary>
        public void SetDirect(bool isDirect, Vector3 position, Quaternion rotate)
        {
            isDirectPosition = isDirect;
            directPosition_ = position;
            directRotation_ = rotate;
        }

        public void MeshRendererDisplay(bool isDisp)
        {
            // Passing true includes inactive children, so renderers under disabled objects are
            // switched too and keep that state when reactivated.
            MeshRenderer[] meshRenderer = GetComponentsInChildren<MeshRenderer>(true);
            foreach (var r in meshRenderer)
            {
                if (r)
                {
                    r.enabled = isDisp;
                }
            }
        }

        public enum PickState
        {
            Unknown,
            Not,
            Hide,
            Attach,
            // The same values under the names the app uses, then a further value (RIGOR).
            PLACED = Not, PICKUP_OTHER = Attach, PICKUP_OTHER_NONRENDER = Hide, RIGOR = Attach + 1,
        }


        protected override void OnReset()
        {
            base.OnReset();

            // Builds an OnInteract trigger cluster on the base, then gives the first trigger in
            // the list a Pickup action. This expects the list to be non-empty after the previous
            // call.
            base.MakeTriggerCluster(Common.Constant.IW_GimmickTriggerType.OnInteract, true);

            base.GetTriggerList()[0].GetComponent<IW_GimmickTriggerCluster>().MakeActionCluster(Common.Constant.IW_GimmickActionType.Pickup, true);
        }


        public override void AddHolderSynchronize(ref ulong current, ReceiverSizeList list = null)
        {
            base.AddHolderSynchronize(ref current, list);

            var gimmick = GetComponent<IW_GimmickSynchronize>();
            // The base call uses the shared counter first. This holder then takes the next value
            // and advances it; for example, current 10 gives this holder 10 and leaves 11.
            var holder = IW_HolderSynchronize.AddHolderSynchronize(gameObject);
            holder.UUID = current;
            current++;

            if (list != null)
            {
                // Recorded after the UUID is set, so the size entry carries it.
                list.ReceiverSize.Add(new ReceiverSize(
                    holder.UUID,
                    holder.TotalByte,
                    holder.gameObject.name,
                    holder.gameObject.tag,
                    holder.ActionTypes.ToArray(),
                    holder.EachByte.ToArray(),
                    holder.InitX,
                    holder.InitY,
                    holder.InitZ));
            }

            holder.Parent = gimmick;
            holder.EnableSyncTransform();
        }

        private void LateUpdate()
        {
            // The direct pose wins over any grabber and returns before the Rigidbody is touched.
            if (isDirectPosition)
            {
                transform.rotation = directRotation_;
                transform.position = directPosition_;
                return;
            }

            if (GrabObject)
            {
                var pos = GrabObject.transform.position;
                var rot = GrabObject.transform.eulerAngles;
                var rb = GetComponent<Rigidbody>();

                // Velocities are cleared so physics does not carry the object away from the pose
                // set below.
                if (rb)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;

                    // Each frozen axis keeps the object's current value instead of the grabber's.
                    // For example, FreezePositionY keeps the height while x and z follow.
                    if ((rb.constraints & RigidbodyConstraints.FreezePositionX) == RigidbodyConstraints.FreezePositionX)
                    {
                        pos.x = transform.position.x;
                    }
                    if ((rb.constraints & RigidbodyConstraints.FreezePositionY) == RigidbodyConstraints.FreezePositionY)
                    {
                        pos.y = transform.position.y;
                    }
                    if ((rb.constraints & RigidbodyConstraints.FreezePositionZ) == RigidbodyConstraints.FreezePositionZ)
                    {
                        pos.z = transform.position.z;
                    }


                    if ((rb.constraints & RigidbodyConstraints.FreezeRotationX) == RigidbodyConstraints.FreezeRotationX)
                    {
                        rot.x = transform.eulerAngles.x;
                    }
                    if ((rb.constraints & RigidbodyConstraints.FreezeRotationY) == RigidbodyConstraints.FreezeRotationY)
                    {
                        rot.y = transform.eulerAngles.y;
                    }
                    if ((rb.constraints & RigidbodyConstraints.FreezeRotationZ) == RigidbodyConstraints.FreezeRotationZ)
                    {
                        rot.z = transform.eulerAngles.z;
                    }
                }


                // Offsets are in the grabber's frame. With rot (0,90,0) and offsetPosition
                // (0,0,1), the object sits one unit along world +x from the grabber.
                this.transform.rotation = Quaternion.Euler(rot) * offsetRotation;
                this.transform.position = pos + Quaternion.Euler(rot) * offsetPosition;
            }
        }
    }
}

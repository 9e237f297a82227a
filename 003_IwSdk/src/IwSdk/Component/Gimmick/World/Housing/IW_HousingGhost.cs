/*
 * Plain data holder for a placed housing object, keeping its instance, master-record and parent
 * IDs, a facing vector, a target object, an author ID, and load and sync flags; it has only
 * getters and setters.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
{
    //! すでにハウジングされたオブジェクトら
    //! 参照用のゴーストそのもの　(位置は　静的オブジェ同期を利用)
    public class IW_HousingGhost : MonoBehaviour
    {
        /// <summary>
        /// Starts at 0 and is read-only from outside; it can be changed only through SetInstanceId.
        /// </summary>
        [SerializeField]
        private ulong instanceId_ = 0;

        // マスターデータのID
        [SerializeField]
        private int masterRecordId_ = 0;

        // 親のID
        [SerializeField]
        private ulong parentId_ = 0;

        /// <summary>
        /// Has no SerializeField, so Unity does not save it and it starts at Vector4.zero on each
        /// load.
        /// </summary>
        private Vector4 faceDir_ = Vector4.zero;

        // ターゲットにするRenderer(子要素にScaleTransformをもつ場合)
        [SerializeField]
        private GameObject targetObject_ = null;

        [SerializeField]
        private ulong autherCharacterId = 0;

        public ulong InstanceId { get { return instanceId_; } }

        /// <summary>
        /// IDを差し替える
        /// </summary>
        /// <param name="id">設置用オブジェクトID</param>
        public void SetInstanceId(ulong id)
        {
            instanceId_ = id;
        }

        public int MasterRecordId
        {
            get { return masterRecordId_; }
            set { masterRecordId_ = value; }
        }

        public ulong ParentId
        {
            get { return parentId_; }
            set { parentId_ = value; }
        }

        public Vector4 FaceDir
        {
            get { return faceDir_; }
            set { faceDir_ = value; }
        }

        public GameObject TargetInterior
        {
            get { return targetObject_;}
            set { targetObject_ = value;}
        }

        /// <summary>
        /// Not serialized either, so it is false again whenever the object is loaded.
        /// </summary>
        private bool loadRequested = false;
        public bool LoadRequested { get { return loadRequested; } set { loadRequested = value; } }

        public ulong Auther
        {
            get { return autherCharacterId; }
            set { autherCharacterId = value; }
        }

        /// <summary>
        /// The setter stores the value directly and has no side effects.
        /// </summary>
        private bool isGhostSync_ = false;
        public bool IsGhostSync
        {
            get { return isGhostSync_; }
            set 
            { 
                isGhostSync_ = value;
            }
        }

    }

}

/*
 * Represents one placeable housing interior piece on a Unity object: it stores placement rules as
 * bit flags in three slots, a list of collider groups whose list position fixes their role (body,
 * put surface, range), and links to the piece it sits on and to the pieces placed on it. A
 * placement check starts from a raycast hit, classifies the hit face by its normal against world
 * up, works out whether an enabled interior, a house part or another surface was hit, and then
 * compares this piece's flags with the target's. Awake has to run before most queries, because it
 * creates the child list and the flattened collider list and assigns each group its role.
 * SetPlaceInterior keeps the parent and child links in step on both sides, and RotatePlaceFaceDir
 * turns the piece against the stored contact normal.
 */
using System;
using System.Collections.Generic;
using IwSdk.Component.Housing;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World.Housing
{
    ///------------------------------------------------------------------
    /// <summary>
    ///    住宅アイテム基底
    ///    注意！ ユーザーが使用してはいけない
    ///    - 仕様 -
    ///    BODY：本体 衝突判定用(enableはtrueになっていること)
    ///    PUT ：物置き場コライダー
    ///    RANGE：判定範囲衝突用(enableはtrueになっていること)
    /// </summary>
    ///------------------------------------------------------------------
    public class IW_HousingInteriorBase : MonoBehaviour
    {
        /// <summary>
        /// Stored in gimmick_ and exposed through InteriorGimmick; Max follows the last kind.
        /// </summary>
        public enum Interior_Gimmick
        {
            None = 0,
            Chair,
            Door,
            Bed,
            Sound_Trigger,
            Sound_Collider,
            Animation_Trigger,
            Animation_Collider,
            Max
        }

        /// <summary>
        /// Values up to Num describe the piece itself (Normal, Hang). OtherFloor shares the value
        /// of Num, so a comparison with Num also matches OtherFloor, and OtherWall is Num + 1.
        /// GetOtherObjectType returns Num for an upward-facing surface, so Num means a floor-like
        /// surface that is not an interior.
        /// </summary>
        public enum Interior_Type
        {
            None = 0, // 置くやつ カベなど

            Normal, // そのまま置く
            Hang,   // 吊るす

            Num,
            OtherFloor = Num,   // 家具
            OtherWall,   // 家具
        }

        //  コライダーの種類
        public enum eColliderType
        {
            None = 0,
            Box,
            Sphere,
            Capsule,
        }

        /// <summary>
        /// Order matters here. Awake gives each entry of interiorCollisionList_ the role equal to
        /// its index, GetInteriorCollider indexes the list by this value, and
        /// GetCollisionPrefixName indexes CollisionPrefixNameList with it. Body must therefore be
        /// entry 0, PlaceToProtrude entry 1 and Range entry 2.
        /// </summary>
        public enum eInteriorCollType
        {
            Body = 0,
            PlaceToProtrude,
            Range,
            Num,
        }

        /// <summary>
        /// Indexes into InteriorPlaceData's flag array; Num is the array length and is rejected by
        /// IsPlaceFlag and SetPlaceFlag.
        /// </summary>
        public enum PlaceInteriorDataType
        {
            ToInterior        = 0, // 家具に置けるか
            ToOtherObject,         // オブジェクトに置けるか
            ToSelfTerrain,         // 地面に置けるか
            Num,
        }

        /// <summary>
        /// Bit flags, so one slot can hold several at once, e.g. Place_Floor | Place_Rack = 3.
        /// </summary>
        public enum InteriorPlaceFlag
        {
            None             = 0,      // なし
            Place_Floor      = 1 << 0, // 置く    
            Place_Rack       = 1 << 1, // 棚に置く
            Attach_Side      = 1 << 2, // 貼る
            Dangle_Hang      = 1 << 3, // 吊るす
            Join_EqualInterior   = 1 << 4, // 同じ配置かどうか
            Join_EqualType   = 1 << 5, // 同じインテリア種類かどうか
        }

        /// <summary>
        /// Floor, Wall and Ceiling have the same values as Up, Side and Down, so either name
        /// compares equal.
        /// </summary>
        public enum eInteriorFaceType
        {
            None = 0,
            Up   = 1,
            Side = 2,
            Down = 3,
            Floor = 1,
            Wall  = 2,
            Ceiling = 3,
        }

        /// <summary>
        /// Holds three flag sets, one per PlaceInteriorDataType. ToInterior holds what this piece
        /// may do on other interiors, plus its join rules. ToOtherObject holds what it may do on
        /// surfaces that are not interiors. ToSelfTerrain is read from the piece being placed onto
        /// by the static IsFaceDirToInteriorPlaceCheck, so it decides what other pieces may do on
        /// this one.
        /// </summary>
        [Serializable]
        public class InteriorPlaceData
        {
            //  家具と家具、家具とオブジェクトが置けるか
            [SerializeField] private InteriorPlaceFlag[] placeInteriorData_ = null;
            [SerializeField] private bool isContactAreaRot_;    //  接地面に対して回転させるかどうか

            public bool IsContactAreaRot
            {
                get => isContactAreaRot_;
                set => isContactAreaRot_ = value;
            }

            //  家具専用
            public InteriorPlaceFlag[] PlaceInteriorData
            {
                get => placeInteriorData_;
                set => placeInteriorData_ = value;
            }

            //  家具と家具
            public InteriorPlaceFlag PlaceToInterior
            {
                // The three slot properties index the array directly, so they assume it still has
                // PlaceInteriorDataType.Num entries after deserialization or after the
                // PlaceInteriorData setter replaces it.
                get => placeInteriorData_[(int)PlaceInteriorDataType.ToInterior];
                set => placeInteriorData_[(int)PlaceInteriorDataType.ToInterior] = value;
            }

            //  家具とオブジェクト
            public InteriorPlaceFlag PlaceToOtherObject
            {
                get => placeInteriorData_[(int)PlaceInteriorDataType.ToOtherObject];
                set => placeInteriorData_[(int)PlaceInteriorDataType.ToOtherObject] = value;
            }

            //  家具と地面
            public InteriorPlaceFlag PlaceToSelfTerrain
            {
                get => placeInteriorData_[(int)PlaceInteriorDataType.ToSelfTerrain];
                set => placeInteriorData_[(int)PlaceInteriorDataType.ToSelfTerrain] = value;
            }

            /// <summary>
            /// Starts every slot at None, so a fresh instance permits no placement until flags are
            /// set.
            /// </summary>
            public InteriorPlaceData()
            {
                placeInteriorData_ = new InteriorPlaceFlag[(int)PlaceInteriorDataType.Num];
                for (int i = 0; i < placeInteriorData_.Length; ++i)
                {
                    placeInteriorData_[i] = InteriorPlaceFlag.None;
                }
            }

            //  インテリアデータが存在するかどうか
            public bool IsInteriorFlag(InteriorPlaceFlag flag)
            {
                return IsPlaceFlag(PlaceInteriorDataType.ToInterior, flag);
            }

            public bool IsOtherObjectFlag(InteriorPlaceFlag flag)
            {
                return IsPlaceFlag(PlaceInteriorDataType.ToOtherObject, flag);
            }

            public bool IsSelfTerrainFlag(InteriorPlaceFlag flag)
            {
                return IsPlaceFlag(PlaceInteriorDataType.ToSelfTerrain, flag);
            }

            public void SetInteriorFlag(InteriorPlaceFlag flag)
            {
                SetPlaceFlag(PlaceInteriorDataType.ToInterior, flag);
            }

            public void SetOtherObjectFlag(InteriorPlaceFlag flag)
            {
                SetPlaceFlag(PlaceInteriorDataType.ToOtherObject, flag);
            }

            public void SetSelfTerrainFlag(InteriorPlaceFlag flag)
            {
                SetPlaceFlag(PlaceInteriorDataType.ToSelfTerrain, flag);
            }

            /// <summary>
            /// The three no-argument checks report whether a slot holds any flag at all; note that
            /// IsSelfTerrainFlag() and IsSelfTerrainFlag(flag) are overloads with different
            /// meanings.
            /// </summary>
            public bool IsInteriorPlaceFlag()
            {
                return placeInteriorData_[(int)PlaceInteriorDataType.ToInterior] != InteriorPlaceFlag.None;
            }

            public bool IsOtherObjectPlaceFlag()
            {
                return placeInteriorData_[(int)PlaceInteriorDataType.ToOtherObject] != InteriorPlaceFlag.None;
            }

            public bool IsSelfTerrainFlag()
            {
                return placeInteriorData_[(int)PlaceInteriorDataType.ToSelfTerrain] != InteriorPlaceFlag.None;
            }

            /// <summary>
            /// True when either join flag is in the ToInterior slot; IsInteriorPlaceEnable then
            /// compares the record id or the type of the hit piece.
            /// </summary>
            public bool IsInteriorJoin()
            {
                return IsInteriorFlag(InteriorPlaceFlag.Join_EqualInterior) || IsInteriorFlag(InteriorPlaceFlag.Join_EqualType);
            }

            /// <summary>
            /// True if any bit of flag is set in the slot, so a combined flag such as Place_Floor |
            /// Attach_Side tests "either", not "both"; passing None always gives false.
            /// </summary>
            public bool IsPlaceFlag(PlaceInteriorDataType type, InteriorPlaceFlag flag)
            {
                if (type == PlaceInteriorDataType.Num) return false;
                return ((placeInteriorData_[(int)type] & flag) > 0);
            }

            /// <summary>
            /// Only ORs bits in; to remove a flag, write the slot through one of the properties.
            /// </summary>
            public void SetPlaceFlag(PlaceInteriorDataType type, InteriorPlaceFlag flag)
            {
                if (type == PlaceInteriorDataType.Num) return;
                placeInteriorData_[(int)type] |= flag;
            }
        }


        //  コライダー情報
        [Serializable]
        public class InteriorCollisionData
        {
            /// <summary>
            /// Main collider of this group; SetupColliderdata derives the shape from it and puts it
            /// at the front of the sub list.
            /// </summary>
            [SerializeField] private Collider                collData_;
            [SerializeField] private List<Collider>          collSubDatasList_;
            /// <summary>
            /// Shape of the main collider, not serialized; it is computed in the constructors and
            /// by SetupColliderdata, and GetColliderPoint switches on it.
            /// </summary>
            private eColliderType           collType_;
            /// <summary>
            /// Role of this group, not serialized; Awake overwrites it with the group's index in
            /// interiorCollisionList_.
            /// </summary>
            private eInteriorCollType       collInterior_;

            public Collider InteriorCollider
            {
                get
                {
                    return collData_;
                }
            }

            public List<Collider> InteriorSubCollider
            {
                get
                {
                    return collSubDatasList_;
                }
            }

            public eInteriorCollType ColliderType
            {
                get => collInterior_;
                set => collInterior_ = value;
            }

            //  はいっているかどうか
            public bool IsCollider(Collider coll)
            {
                // Membership is tested only against the sub list, so the main collider matches
                // only once the constructor or SetupColliderdata has put it there; a null coll
                // never matches.
                if (collSubDatasList_ == null || collSubDatasList_.Count < 1) return false;
                return coll != null && collSubDatasList_.Find(e => coll == e) != null;
            }

            /// <summary>
            /// Serialization default: Body role, Box shape, an empty sub list and no main collider.
            /// </summary>
            public InteriorCollisionData()
            {
                collInterior_ = eInteriorCollType.Body;
                collData_ = null;
                collSubDatasList_ = new List<Collider>();
                collType_ = eColliderType.Box;
            }

            /// <summary>
            /// Shape starts as None and stays None if the collider is null or is not a box, sphere
            /// or capsule, and then GetColliderPoint returns null.
            /// </summary>
            public InteriorCollisionData(eInteriorCollType type, Collider collider, List<Collider> dats)
            {
                collInterior_ = type;
                collData_ = collider;
                collType_ = eColliderType.None;
                collSubDatasList_ = dats;
                // A missing or empty sub list is replaced by a new list holding only the main
                // collider, so IsCollider still matches it. A non-empty list passed in is kept as
                // given, without adding the main collider.
                if (collSubDatasList_ == null || collSubDatasList_.Count < 1)
                {
                    collSubDatasList_ = new List<Collider>();
                    if (collData_ != null)
                    {
                        collSubDatasList_.Add(collData_);
                    }
                }

                if (collData_ is BoxCollider)
                {
                    collType_ = eColliderType.Box;
                }
                else
                if(collData_ is SphereCollider)
                {
                    collType_ = eColliderType.Sphere;
                }
                else
                if(collData_ is CapsuleCollider)
                {
                    collType_ = eColliderType.Capsule;
                }
            }

            /// <summary>
            /// Called from Awake for each group; a null main collider leaves the shape and the list
            /// unchanged.
            /// </summary>
            public void SetupColliderdata()
            {
                if (collData_ != null)
                {
                    if (collData_ is BoxCollider)
                    {
                        collType_ = eColliderType.Box;
                    }
                    else
                    if (collData_ is SphereCollider)
                    {
                        collType_ = eColliderType.Sphere;
                    }
                    else
                    if (collData_ is CapsuleCollider)
                    {
                        collType_ = eColliderType.Capsule;
                    }

                    //  追加されてなかったら先頭に追加
                    if (collSubDatasList_.Find(e => collData_ == e) == null)
                    {
                        // Inserted at index 0 so the main collider comes first in the sub list and
                        // in the lists Awake builds from it.
                        collSubDatasList_.Insert(0, collData_);
                    }
                }
            }

            //  四角コライダーのときは四隅、
            //  球、カプセルの場合は中心点のみ
            //  インテリア配置した時だけ使用するよ
            public Vector3[] GetColliderPoint()
            {
                // Uses the collider's own transform position as the center together with
                // Interior_Type.None, so a box is always laid out on its forward and right axes
                // here.
                if (collData_ == null || collData_.transform == null) return null;
                return GetColliderPoint(collData_.transform.position, Interior_Type.None);
            }

            /// <summary>
            /// For a box, returns five points: the four corners of the footprint spanned by forward
            /// and right around p, plus the center. For a sphere or capsule it returns one point at
            /// the collider transform's position, ignoring p. For shape None it returns null.
            /// </summary>
            public Vector3[] GetColliderPoint(Vector3 p, Interior_Type interiorType)
            {
                Vector3[] ret = null;
                switch (collType_)
                {
                    case eColliderType.Box:
                        {
                            // Allocated before the cast, so if the main collider is not actually a
                            // BoxCollider the caller gets five zero vectors rather than null.
                            ret = new Vector3[]{
                                new Vector3(0, 0, 0),
                                new Vector3(0, 0, 0),
                                new Vector3(0, 0, 0),
                                new Vector3(0, 0, 0),
                                new Vector3(0, 0, 0),
                            };

                            BoxCollider col = collData_ as BoxCollider;
                            if (col == null) break;

                            // For a hanging piece the footprint lies in the up/right plane and
                            // uses the Y extent, since the piece attaches below a surface instead
                            // of standing on it.
                            bool isHang = (interiorType == Interior_Type.Hang);
                            Vector3 forward = (interiorType == Interior_Type.Hang) ? col.transform.up : col.transform.forward;
                            Vector3 right = col.transform.right;

                            // Extents are local scale times box size per axis, e.g. localScale
                            // (1,1,1) with size (2,1,4) gives (2,1,4); parent scale is not
                            // included.
                            Vector3 scale = new Vector3(col.transform.localScale.x * col.size.x,
                                                        col.transform.localScale.y * col.size.y,
                                                        col.transform.localScale.z * col.size.z);

                            // The box center is multiplied by the same scaled extents and added to
                            // p as an offset without the transform's rotation; with a zero center
                            // the points are centered on p.
                            Vector3 scaleAdd = new Vector3(col.center.x * scale.x,
                                                           col.center.y * scale.y,
                                                           col.center.z * scale.z);

                            Vector3 pos = p + scaleAdd;
                            float forwTmp = (isHang ? scale.y : scale.z);
                            float rightTmp = (scale.x);
                            // Corners lie at half extents along ±forward and ±right. With the
                            // extents (2,1,4) above, ret[0] and ret[1] are forward*2 ± right*1,
                            // ret[2] and ret[3] are -forward*2 ± right*1, and ret[4] is the
                            // center.
                            ret[0] = pos + (forward * forwTmp * 0.5f - right * rightTmp * 0.5f);
                            ret[1] = pos + (forward * forwTmp * 0.5f + right * rightTmp * 0.5f);
                            ret[2] = pos + (-forward * forwTmp * 0.5f - right * rightTmp * 0.5f);
                            ret[3] = pos + (-forward * forwTmp * 0.5f + right * rightTmp * 0.5f);
                            ret[4] = pos;

                        }
                        break;
                    case eColliderType.Sphere:
                    case eColliderType.Capsule:
                        {
                            ret = new Vector3[1] { collData_.transform.position, };
                        }
                        break;
                    default:
                        break;
                }

                return ret;
            }
        }
        //=============================================================================================//
        // テーブル
        //=============================================================================================//
        static readonly string[] CollisionPrefixNameList =
    {
        // 先に何か文字が入っていて、数字が入る前にスペース(_)をいれる
        "body",
        "put",
		"range",
    };

        //  コライダーの名前変更

        private const string PrefixInteriorCollision = "Coll_";

        /// <summary>
        /// Per-placement identity, compared by IsPutInteriorId, IsChildPlaceInterior and
        /// SetPlaceInterior; separate from masterRecordId, which the join rules compare.
        /// </summary>
        private ulong instanceId_;
        private int masterRecordId_;                       // マスターデータリストの先頭を0とした配置順
        [SerializeField] private Interior_Gimmick gimmick_;
        public int LocationType { get; set; }
        [SerializeField] private InteriorPlaceData placeInteriorData_ = new InteriorPlaceData();
        /// <summary>
        /// List order defines each group's role (see eInteriorCollType); Awake iterates this list
        /// and so expects it to be non-null.
        /// </summary>
        [SerializeField] private List<InteriorCollisionData> interiorCollisionList_ = new List<InteriorCollisionData>();
        /// <summary>
        /// Object whose renderers SetRangeMeshEnabled toggles; Awake hides them.
        /// </summary>
        [SerializeField] private GameObject rangeCollisionMeshObj;
        /// <summary>
        /// Not serialized, so it starts as None and IsEnable is false until InteriorType is set;
        /// IsInteriorObject ignores pieces in that state.
        /// </summary>
        private Interior_Type type_;

        /// <summary>
        /// Every sub collider of every group, flattened in Awake for IsInteriorColliderAll; it can
        /// hold duplicates when groups share colliders.
        /// </summary>
        private List<Collider> allcolliderList_;

        /// <summary>
        /// Reset to null in Awake and exposed read-only through ToAvatarCollisionCollider.
        /// </summary>
        private Collider toAvatarCollisionCollider_;

        private Vector3 spawnPosition = Vector3.zero;

        /// <summary>
        /// Last contact-surface normal used by RotatePlaceFaceDir; defaults to world up.
        /// </summary>
        private Vector3 locationFaceNormal_ = Vector3.up;
        public Vector3 LocationFaceNormal
        {
            get => locationFaceNormal_;
            set => locationFaceNormal_ = value;
        }

        /// <summary>
        /// When set, RotatePlaceFaceDir rotates this object instead of the component's own
        /// transform.
        /// </summary>
        private GameObject interiorTopObject_;
        /// <summary>
        /// The piece this one sits on, set and cleared by that piece's SetPlaceInterior.
        /// </summary>
        private IW_HousingInteriorBase placedInteriorParent_;
        /// <summary>
        /// Pieces placed on this one. The list is created in Awake, and the methods that read it
        /// assume Awake has run.
        /// </summary>
        private List<IW_HousingInteriorBase> placedInteriorChild_;
        /// <summary>
        /// Accumulated menu rotation in degrees around the face normal; Awake resets it and
        /// RotatePlaceFaceDir adds to it.
        /// </summary>
        public float MenuRotateValue { get; set; }

        public InteriorPlaceData PlaceInteriorData
        {
            get => placeInteriorData_;
            set => placeInteriorData_ = value;
        }

        public List<InteriorCollisionData> InteriorCollisionList
        {
            get => interiorCollisionList_;
            set => interiorCollisionList_ = value;
        }

        public Collider ToAvatarCollisionCollider
        {
            get
            {
                return toAvatarCollisionCollider_;
            }
        }

        public IW_HousingInteriorBase PlacedInteriorParent
        {
            get => placedInteriorParent_;
            set => placedInteriorParent_ = value;
        }

        public List<IW_HousingInteriorBase> PlacedInterior
        {
            get
            {
                return placedInteriorChild_;
            }
        }

        public GameObject InteriorTopObject
        {
            get => interiorTopObject_;
            set => interiorTopObject_ = value;
        }

        /// <summary>
        /// Earliest-added remaining child, or null when there are none.
        /// </summary>
        public IW_HousingInteriorBase GetFirstInterior
        {
            get
            {
                if (null != placedInteriorChild_ && 0 < placedInteriorChild_.Count)
                {
                    return placedInteriorChild_[0];
                }
                return null;
            }
        }

        public int masterRecordId
        {
            get { return masterRecordId_; }
            set { masterRecordId_ = value; }
        }

        public Interior_Type InteriorType
        {
            get { return type_; }
            set { type_ = value; }
        }

        public Interior_Gimmick InteriorGimmick
        {
            get { return gimmick_; }
            set { gimmick_ = value; }
        }

        public ulong InstanceId
        {
            get { return instanceId_; }
            set { instanceId_ = value; }
        }

        /// <summary>
        /// Any type other than None counts, including OtherFloor and OtherWall.
        /// </summary>
        public bool IsEnable
        {
            get { return type_ != 0; }
        }

        /// <summary>
        /// True only for Normal and Hang.
        /// </summary>
        public bool IsInteriorTypeHoldEnable
        {
            get { return 0 < type_ && type_ < Interior_Type.Num; }
        }

        /// <summary>
        /// Local-space mesh bounds filled by SetMeshBouns despite the collider name; stays an
        /// all-zero Bounds if no mesh is found.
        /// </summary>
        private Bounds mainColliderBouns_;
        public Bounds MainColliderBouns
        {
            get { return mainColliderBouns_; }
        }

        /// <summary>
        /// Builds a collider object name from the prefix, the role's table entry and a two-digit
        /// index, e.g. Range with idx 3 gives "Coll_range_03", while a negative idx gives only
        /// "Coll_range_".
        /// </summary>
        static string GetCollisionPrefixName(eInteriorCollType type, int idx)
        {
            // Num has no table entry and an index above 99 does not fit two digits, so both get a
            // fixed placeholder name.
            if ((type == eInteriorCollType.Num) || (99 < idx)) return "__collider_name_dummy__";
            string ret = PrefixInteriorCollision + CollisionPrefixNameList[(int)type] + "_";
            if (0 <= idx)
            {
                return ret + idx.ToString("D2");
            }

            return ret;
        }

        // 上面判定
        static public eInteriorFaceType GetNormalDir(Vector3 normal, Vector3 up)
        {
            // The threshold is cos 45°. Faces within 45 degrees of up are Up, faces within 45
            // degrees of down are Down, and the rest are Side; e.g. normal (0,1,0) gives dot 1 →
            // Up, and (1,0,0) gives 0 → Side.
            float dot = Vector3.Dot(up, normal);
            if (0.7071068f <= dot) return eInteriorFaceType.Up;
            if (-0.7071068f <= dot && dot < 0.7071068f) return eInteriorFaceType.Side;
            if (-1f <= dot && dot < -0.7071068f) return eInteriorFaceType.Down;
            // None is reached only when dot is below -1 (unnormalized inputs) or is NaN.
            return eInteriorFaceType.None;
        }

        static public Interior_Type GetNormalDirToInteriorType(Vector3 normal, Vector3 up, out eInteriorFaceType faceType)
        {
            faceType = GetNormalDir(normal, up);
            return GetOtherObjectType(faceType);
        }

        /// <summary>
        /// Classifies a surface that is not an interior. Up maps to Num (the OtherFloor value),
        /// Side to OtherWall, and Down or None to None, which the non-interior branch of the static
        /// check rejects.
        /// </summary>
        static public Interior_Type GetOtherObjectType(eInteriorFaceType faceType)
        {
            switch (faceType)
            {
                case eInteriorFaceType.Up:      return Interior_Type.Num;
                case eInteriorFaceType.Side:    return Interior_Type.OtherWall;
                default:
                case eInteriorFaceType.Down:    return Interior_Type.None;
            }
        }

        // 向き判定
        public bool IsFaceDirToInteriorPlaceCheck(IW_HousingInteriorBase interior, Vector3 faceDir, eInteriorCollType colliderType)
        {
            // The face is classified against world up, not against the piece's own up.
            eInteriorFaceType faceType = eInteriorFaceType.None;
            Interior_Type interiorType = GetNormalDirToInteriorType(faceDir, Vector3.up, out faceType);
            if (faceType == eInteriorFaceType.None) return false;
            // With no target interior, the surface type comes from the face. With a target, the
            // target's own type_ is passed, so a target typed OtherFloor or OtherWall is still
            // handled by the non-interior branch.
            return IsFaceDirToInteriorPlaceCheck(PlaceInteriorData, ((interior == null) ? null : interior.PlaceInteriorData), faceType, ((interior == null) ? interiorType : interior.type_), colliderType);
        }

        /// <summary>
        /// Unlike the overload above, the caller supplies the face and the type, and a null target
        /// gives false instead of falling back to the non-interior rule.
        /// </summary>
        public bool IsFaceDirToInteriorPlaceCheck(IW_HousingInteriorBase target, eInteriorFaceType faceType, Interior_Type interiorType, eInteriorCollType colliderType)
        {
            if (target == null) return false;
            return IsFaceDirToInteriorPlaceCheck(PlaceInteriorData, target.PlaceInteriorData, faceType, interiorType, colliderType);
        }

        /// <summary>
        /// Decides whether a piece with the selfTarget flags can go on a surface. A non-interior
        /// surface is judged by the ToOtherObject slot alone. An interior is judged by pairing this
        /// piece's ToInterior flags with the target's ToSelfTerrain flags for the given face type.
        /// </summary>
        static public bool IsFaceDirToInteriorPlaceCheck(InteriorPlaceData selfTarget, InteriorPlaceData targetFlags, eInteriorFaceType faceType, Interior_Type interiorType, eInteriorCollType colliderType)
        {
            if (selfTarget == null) return false;

            // Num equals OtherFloor, so floor-like and wall-like surfaces both land here. A floor
            // needs Place_Floor in ToOtherObject, a wall needs Attach_Side, and any other type
            // returns false.
            if (targetFlags == null || interiorType == Interior_Type.OtherWall || interiorType == Interior_Type.Num)
            {
                return selfTarget.IsOtherObjectPlaceFlag() && (
                   (interiorType == Interior_Type.Num    && selfTarget.IsOtherObjectFlag(InteriorPlaceFlag.Place_Floor)) ||
                   (interiorType == Interior_Type.OtherWall && selfTarget.IsOtherObjectFlag(InteriorPlaceFlag.Attach_Side))
                   );
            }

            // Requires at least one of the two self slots to be non-empty; the per-face checks
            // below read only ToInterior.
            if (!selfTarget.IsInteriorPlaceFlag() && !selfTarget.IsOtherObjectPlaceFlag()) return false;
            // A target that accepts nothing on itself rejects every placement.
            if (!targetFlags.IsSelfTerrainFlag()) return false;
            // The put collider only works on upward faces.
            if (colliderType == eInteriorCollType.PlaceToProtrude && faceType != eInteriorFaceType.Up) return false;

            switch (faceType)
            {
                case eInteriorFaceType.Down:
                    {
                        // A Down face (ceiling) requires Dangle_Hang on both sides, just as Side
                        // below requires Attach_Side on both.
                        if (!selfTarget.IsInteriorFlag(InteriorPlaceFlag.Dangle_Hang)) return false;
                        if (!targetFlags.IsSelfTerrainFlag(InteriorPlaceFlag.Dangle_Hang)) return false;
                    }
                    break;
                case eInteriorFaceType.Side:
                    {
                        if (!selfTarget.IsInteriorFlag(InteriorPlaceFlag.Attach_Side)) return false;
                        if (!targetFlags.IsSelfTerrainFlag(InteriorPlaceFlag.Attach_Side)) return false;
                    }
                    break;
                case eInteriorFaceType.Up:
                    {
                       // Shelf rule: with the put collider and Place_Rack on both sides, the Up
                       // case succeeds at once. Otherwise it falls back to Place_Floor on both
                       // sides; e.g. self ToInterior = Place_Floor and target ToSelfTerrain =
                       // Place_Floor | Place_Rack gives true for either collider.
                       if(colliderType == eInteriorCollType.PlaceToProtrude && selfTarget.IsInteriorFlag(InteriorPlaceFlag.Place_Rack) && targetFlags.IsSelfTerrainFlag(InteriorPlaceFlag.Place_Rack))
                       {
                            break;
                       }

                        if (!selfTarget.IsInteriorFlag(InteriorPlaceFlag.Place_Floor)) return false;
                        if (!targetFlags.IsSelfTerrainFlag(InteriorPlaceFlag.Place_Floor)) return false;
                    }
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the face type and fills the hit interior, if there is one and it is enabled. The
        /// surface type is derived from the hit normal only, even when an interior was hit. When
        /// nothing was hit it returns None with both outs cleared.
        /// </summary>
        public static eInteriorFaceType CheckHitObject(ref RaycastHit hit, out IW_HousingInteriorBase isInterior, out Interior_Type interiorType)
        {
            isInterior = null;
            interiorType = Interior_Type.None;
            if (hit.collider == null) return eInteriorFaceType.None;
            isInterior = IsInteriorObject(hit.transform.gameObject);
            eInteriorFaceType faceType = GetNormalDir(hit.normal, Vector3.up);
            interiorType = GetOtherObjectType(faceType);
            return faceType;
        }

        // 置くやつ判定
        public static IW_HousingInteriorBase IsInteriorObject(GameObject obj)
        {
            // GetComponentInChildren also checks obj itself and, with true, inactive children;
            // parents are searched only if nothing is found there.
            IW_HousingInteriorBase ret = ((obj == null) ? null : obj.GetComponentInChildren<IW_HousingInteriorBase>(true));
            if (ret == null)
            {
                ret = ((obj == null) ? null : obj.GetComponentInParent<IW_HousingInteriorBase>());
            }
            if (ret != null)
            {
                // A component whose type is None is treated as not an interior.
                return ret.IsEnable ? ret : null;
            }

            return null;
        }

        /// <summary>
        /// Builds a new list on each call: each group's sub colliders, followed by its main
        /// collider if not already gathered. Colliders shared between groups can appear more than
        /// once.
        /// </summary>
        public List<Collider> GetInteriorColliders()
        {
            List<Collider> ret = new List<Collider>();
            foreach (var dat in interiorCollisionList_)
            {
                ret.AddRange(dat.InteriorSubCollider);
                if (ret.Find(e => e == dat.InteriorCollider) == null)
                {
                    ret.Add(dat.InteriorCollider);
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends to the caller's list: first the Body group's main collider, then every collider
        /// on this object and its children, including inactive ones. The Body collider can
        /// therefore appear twice.
        /// </summary>
        public void GetInteriorColliders(List<Collider> dats, bool isBodyRemove = false)
        {
            dats.Add(GetInteriorCollider(eInteriorCollType.Body).InteriorCollider);   //  Body
            dats.AddRange(GetComponentsInChildren<Collider>(true)); //  それ以外のSubColliderは追加
            if (isBodyRemove && interiorCollisionList_ != null)
            {
                // Entry 0 is the Body group because of Awake's ordering; only the first match is
                // removed, which is the copy added at the start of this method.
                int findIndex = dats.FindIndex(0, e => e == interiorCollisionList_[0].InteriorCollider);
                if (0 <= findIndex)
                {
                    dats.RemoveAt(findIndex);
                }
            }
        }

        /// <summary>
        /// Reapplies the stored face normal, optionally with an extra rotation step.
        /// </summary>
        public void RotatePlaceFaceDir(float rotAdd = 0f)
        {
            RotatePlaceFaceDir(locationFaceNormal_, rotAdd);
        }

        public void RotatePlaceFaceDir(Vector3 faceDir, float rotAdd = 0f)
        {
            // Prefers InteriorTopObject so that the whole placed hierarchy turns together.
            Transform tgt = ((interiorTopObject_ == null) ? transform : interiorTopObject_.transform);
            locationFaceNormal_ = faceDir;
            MenuRotateValue += rotAdd;

            // Contact-area mode rebuilds the rotation from scratch. Forward is aimed along the
            // normal, then the accumulated MenuRotateValue is applied around it in world space, so
            // repeated calls do not drift; e.g. two +90 calls give LookRotation(faceDir) turned
            // 180 degrees.
            if (PlaceInteriorData.IsContactAreaRot)
            {
                tgt.rotation = Quaternion.LookRotation(faceDir);
                tgt.Rotate(faceDir, MenuRotateValue, Space.World);
            }
            else
            {
                // Otherwise only this call's increment is applied, around faceDir in the target's
                // local space, so the result builds on the current rotation.
                tgt.Rotate(faceDir, rotAdd);
            }
        }

        //  インテリアコライダーかどうか
        public bool IsInteriorColliderAll(Collider dat)
        {
            if (dat == null) return false;
            // Reads the list that Awake builds; before Awake it is null.
            foreach (var col in allcolliderList_)
            {
                if (col == null) continue;
                if (col == dat) return true;
            }

            return false;
        }

        //  インテリアコライダーかどうか
        public bool IsInteriorCollisionToChild(Collider dat)
        {
            if (dat == null) return false;
            // Body main collider plus the colliders on this object and its active children;
            // inactive children are left out here, unlike in GetInteriorColliders(List).
            List<Collider> colList = new List<Collider>()
            {
                GetInteriorCollider(eInteriorCollType.Body).InteriorCollider,
            };
            colList.AddRange(transform.GetComponentsInChildren<Collider>());
            foreach (var col in colList)
            {
                if (dat == col) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first group whose sub list contains dat, checked in role order Body, Put,
        /// Range, so a collider shared by several groups resolves to the earliest.
        /// </summary>
        public InteriorCollisionData IsInteriorCollider(Collider dat)
        {
            if (dat == null) return null;
            foreach (var col in interiorCollisionList_)
            {
                if (col == null) continue;
                if (col.IsCollider(dat)) return col;
            }

            return null;
        }

        public eInteriorCollType GetColliderType(Collider coll)
        {
            InteriorCollisionData dat = IsInteriorCollider(coll);
            // Num stands for "not a collider of this piece".
            if (dat == null) return eInteriorCollType.Num;
            return dat.ColliderType;
        }

        /// <summary>
        /// Also requires the matching group to have a main collider.
        /// </summary>
        public bool IsInteriorColliderCheck(Collider coll, eInteriorCollType type)
        {
            InteriorCollisionData dat = IsInteriorCollider(coll);
            return (
                dat != null
                && (dat.InteriorCollider != null)
                && (dat.ColliderType == type)
                );
        }

        // コライダーに紐づいてる判定データを返す
        public InteriorCollisionData GetInteriorCollider(eInteriorCollType type)
        {
            // The role is used as the list index, so a list shorter than the role yields null.
            // Callers that dereference the result need that entry to exist.
            if (interiorCollisionList_ == null || type >= (eInteriorCollType)interiorCollisionList_.Count) return null;
            return interiorCollisionList_[(int)type];
        }

        /// <summary>
        /// Any flag in the ToInterior slot permits placing on other interiors.
        /// </summary>
        public bool IsPlaceableInterior()
        {
            return placeInteriorData_.IsInteriorPlaceFlag();
        }

        /// <summary>
        /// Decides whether this piece can be placed at a raycast hit. isHierarchyChange reports
        /// whether it would become a child of the hit piece, which can only happen when an interior
        /// was hit.
        /// </summary>
        public bool IsInteriorPlaceEnable(RaycastHit hit, out bool isHierarchyChange, eInteriorCollType colliderType)
        {
            isHierarchyChange = false;

            if (hit.collider == null) return false;
            IW_HousingInteriorBase hitInterior = null;
            Interior_Type interiorType = Interior_Type.None;
            // floorType comes from the hit normal, and so does interiorType unless it is refined
            // below.
            eInteriorFaceType floorType = CheckHitObject(ref hit, out hitInterior, out interiorType);
            if (hitInterior == null)
            {
                // For a house part, the part kind overrides the face-derived type: Floor parts
                // count as OtherFloor and CeilingToWall parts as OtherWall, while other parts keep
                // the face-derived type.
                IW_HouseParts hitPartsWall = IW_HousingHouse.IsHousePartsObject(hit.transform.gameObject);
                if (hitPartsWall != null)
                {
                    switch (hitPartsWall.PartsType)
                    {
                        case IW_HouseParts.eHousePartsType.Floor:
                            interiorType = Interior_Type.OtherFloor;
                            break;
                        case IW_HouseParts.eHousePartsType.CeilingToWall:
                            interiorType = Interior_Type.OtherWall;
                            break;
                    }
                }

                // Null target flags route this through the non-interior branch, so only the
                // ToOtherObject slot matters and isHierarchyChange stays false.
                return IsFaceDirToInteriorPlaceCheck(PlaceInteriorData, null, floorType, interiorType, colliderType);
            }

            // Stacking on another interior needs at least one flag in ToInterior.
            if (!IsPlaceableInterior()) return false;
            // Uses the hit piece's own type and ToSelfTerrain flags, with the face taken from the
            // hit normal.
            bool isPlaceable = IsFaceDirToInteriorPlaceCheck(hitInterior, hit.normal, colliderType);
            if (isPlaceable)
            {
                isHierarchyChange = true;
            }

            // Join rules apply only to the body collider and can make placement succeed even when
            // the face check failed.
            if (colliderType == eInteriorCollType.Body)
            {
                // 同じ家具かどうか
                if (PlaceInteriorData.IsInteriorJoin())
                {
                    // E.g. dropping a piece onto another with the same masterRecordId succeeds
                    // when Join_EqualInterior is set.
                    if (hitInterior.masterRecordId == masterRecordId && PlaceInteriorData.IsInteriorFlag(InteriorPlaceFlag.Join_EqualInterior))
                    {
                        isPlaceable = true;
                        isHierarchyChange = true;
                    }

                    // 同じ家具のカテゴリかどうか
                    if (hitInterior.InteriorType == InteriorType && PlaceInteriorData.IsInteriorFlag(InteriorPlaceFlag.Join_EqualType))
                    {
                        // A hit piece of the same InteriorType also succeeds when Join_EqualType
                        // is set.
                        isPlaceable = true;
                        isHierarchyChange = true;
                    }
                }

            }

            return isPlaceable;
        }

        public bool IsPlaceInterior()
        {
            return placedInteriorParent_ != null;
        }

        /// <summary>
        /// Reads the child list that Awake creates.
        /// </summary>
        public bool IsPutInterior()
        {
            return 0 < placedInteriorChild_.Count;
        }

        public bool IsPutInteriorId(IW_HousingInteriorBase interior)
        {
            return (interior == null) ? false : IsPutInteriorId(interior.instanceId_);
        }

        /// <summary>
        /// True when uuid belongs to this piece's parent or to one of its children, i.e. the two
        /// are directly linked in either direction.
        /// </summary>
        public bool IsPutInteriorId(ulong uuid)
        {
            if ((placedInteriorParent_ != null && placedInteriorParent_.InstanceId == uuid) || IsChildPlaceInterior(uuid) == true)
            {
                return true;
            }

            return false;
        }

        public bool IsChildPlaceInterior(IW_HousingInteriorBase interior)
        {
            return (interior == null) ? false : IsChildPlaceInterior(interior.instanceId_);
        }

        /// <summary>
        /// Null entries are skipped.
        /// </summary>
        public bool IsChildPlaceInterior(ulong uuid)
        {
            foreach (var work in placedInteriorChild_)
            {
                if (work != null && work.InstanceId == uuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds or removes place as a child and sets or clears its parent link in the same step.
        /// Children are matched by instance id, so adding a piece whose id is already present is
        /// ignored, and removing an absent one does nothing.
        /// </summary>
        public void SetPlaceInterior(IW_HousingInteriorBase place, bool isAdd)
        {
            if (place == null)
            {
                return;
            }
            // Compares instanceId_, not references.
            int findWork = placedInteriorChild_.FindIndex(e => e.instanceId_ == place.InstanceId);
            if (isAdd)
            {
                if (findWork < 0)
                {
                    placedInteriorChild_.Add(place);
                    place.PlacedInteriorParent = this;
                    Debug.Log(">. add interior child ...");
                }
            }
            else
            {
                if (0 <= findWork)
                {
                    placedInteriorChild_.RemoveAt(findWork);
                    place.PlacedInteriorParent = null;
                    Debug.Log(">. remove interior child ...");
                }
            }
        }

        /// <summary>
        /// Must run before the placement and child queries, because it builds the child list and
        /// the flattened collider list and fixes each group's role.
        /// </summary>
        void Awake()
        {
            placedInteriorChild_ = new List<IW_HousingInteriorBase>();
            MenuRotateValue = 0;
            toAvatarCollisionCollider_ = null;
            placedInteriorParent_ = null;
            allcolliderList_ = new List<Collider>();

            for (int i = 0; i < interiorCollisionList_.Count; ++i)
            {
                // The role equals the list index and overwrites any earlier value (see
                // eInteriorCollType).
                interiorCollisionList_[i].ColliderType = (eInteriorCollType)i;
                // Runs before the aggregation so that each group's main collider is included in
                // allcolliderList_.
                interiorCollisionList_[i].SetupColliderdata();
                allcolliderList_.AddRange(interiorCollisionList_[i].InteriorSubCollider);
            }

            // メッシュのバウンズ 
            SetMeshBouns();
            
            // The range visual starts hidden.
            SetRangeMeshEnabled(false);
        }

        public void SetMeshBouns()
        {
            // Takes the first MeshFilter on this object or an active child; the bounds are in that
            // mesh's local space.
            MeshFilter meshFilter = GetComponentInChildren<MeshFilter>();
            if ((null != meshFilter) && (null != meshFilter.mesh))
            {
                mainColliderBouns_ = meshFilter.mesh.bounds;
            }
        }

        /// <summary>
        /// Shows or hides the renderers under rangeCollisionMeshObj, leaving its colliders alone;
        /// renderers on inactive children are not touched, and nothing happens when the object is
        /// unset.
        /// </summary>
        public void SetRangeMeshEnabled(bool isEnable)
        {
            if (null != rangeCollisionMeshObj)
            {
                Renderer[] renders = rangeCollisionMeshObj.GetComponentsInChildren<Renderer>();
                foreach (var element in renders)
                {
                    element.enabled = (isEnable);
                }
            }
        }
    }
}

/*
 * Holds world-level settings kept in the scene. These cover binary code and SDK version strings,
 * user check entries, a title and description, the nearcast range, crypt and LZ4 flags,
 * per-platform build stamps and a render pipeline asset. They also cover a camera pose, layer
 * names, and lists of clone actions, sync registrations and stored component references.
 * StoreSettings, WriteCameraSetting, SetMakeDate and AddCloneActionLast write them. The static
 * version helpers read a cached instance that FindWorldParameter must set first; until then they
 * report fixed fallback numbers.
 */
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using System.Collections.Generic;
using System.Linq;
using IwSdk.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace IwSdk.Component.Gimmick.Gadget 
{
    using Component = UnityEngine.Component;
    [ExecuteInEditMode]
    public class IW_WorldParameter : MonoBehaviour
    {
        /// <summary>
        /// 各SDKで接続するためのコード
        /// これはSDK外部から追加します
        /// 例えばMR等
        /// </summary>
        [SerializeField] private string binaryCode_ = "";

        /// <summary>
        /// SDKのバージョン
        /// これもSDK外部から設定
        /// </summary>
        [SerializeField] private string sdkVersion_ = "";

        /// <summary>
        /// ユーザー権限確認用コンポーネントパラメータ
        /// </summary>
        [System.Serializable]
        public class UserCheckerParam
        {
            public bool isIgnore_;
            public GameObject checker_;
            public string componentName_ = "";
            public string functionName_ = "";
        }
        
        [SerializeField] private List<UserCheckerParam> userCheckParameters_ = new List<UserCheckerParam>();

        [SerializeField]
        [HideInInspector]
        private string title_ = "";
        [SerializeField]
        [HideInInspector]
        private string explain_ = "";

        [HideInInspector][SerializeField]
        private string thumbnailPath_ = "";

        /// <summary>
        /// GetWorldSDKVersion reads these three numbers; nothing in this class writes them, so they
        /// come from the inspector.
        /// </summary>
        [SerializeField]
        private int sdkVersionMajor_;
        [SerializeField]
        private int sdkVersionMinor_;
        [SerializeField]
        private int sdkVersionRevision_;
        /// <summary>
        /// Defaults to 1; StoreSettings accepts only values from 1 to 5.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private int nearcastRange_ = 1;


        [SerializeField] 
        [HideInInspector]
        private bool useCrypt_ = false;
        [SerializeField]
        [HideInInspector]
        private bool useChunkedLZ4_ = false;

        /// <summary>
        /// Has one slot per PlatformId value below Last. The getter and setter resize it when a
        /// saved array has a different length.
        /// </summary>
        [SerializeField] 
        private string[] makeDate = new string[(int)PlatformId.Last];
        
        public string BinaryCode
        {
            get
            {
                return binaryCode_;
            }
            set
            {
                binaryCode_ = value;
            }
        }

        public string SDKVersion
        {
            get
            {
                return sdkVersion_;
            }
            set
            {
                sdkVersion_ = value;
            }
        }

        public List<UserCheckerParam> UserCheckParameters
        {
            get
            {
                return userCheckParameters_;
            }
        }

        public string Title
        {
            get
            {
                return title_;
            }
        }

        public string Explain
        {
            get
            {
                return explain_;
            }
        }

        public bool UseCrypt
        {
            get
            {
                return useCrypt_;
            }
        }

        public bool UseChunkedLZ4
        {
            get
            {
                return useChunkedLZ4_;
            }
        }

        public int NearcastRange
        {
            get
            {
                return nearcastRange_;
            }
        }


        [HideInInspector] 
        [SerializeField]
        private RenderPipelineAsset renderPipelineAsset_;

        public RenderPipelineAsset RenderPipelineAsset
        {
            get
            {
                return renderPipelineAsset_;
            }
        }

        /// <summary>
        /// Returns empty for ids at or below PlatformBegin or at or above Last. Otherwise it
        /// returns the stored stamp, which is null for a slot just added by the resize.
        /// </summary>
        public string GetMakeDate(PlatformId platform)
        {
            if (platform <= PlatformId.PlatformBegin || PlatformId.Last <= platform)
            {
                return "";
            }

            if (makeDate.Length != (int)PlatformId.Last)
            {
                // Array.Resize keeps the existing entries and pads new ones with null, or drops
                // entries past the new length.
                System.Array.Resize(ref makeDate, (int)PlatformId.Last);
            }

            return makeDate[(int)platform];
        }

        public void SetMakeDate(PlatformId platform, string memo)
        {
            // Uses the same range check as GetMakeDate, so an invalid id is ignored and nothing is
            // written.
            if (platform <= PlatformId.PlatformBegin || PlatformId.Last <= platform)
            {
                return;
            }

            if (makeDate.Length != (int)PlatformId.Last)
            {
                System.Array.Resize(ref makeDate, (int)PlatformId.Last);
            }
            // The stamp joins local time in the current culture's format, the current SDK version
            // and the platform name with " - ". Unless the memo is empty, " | " and the memo
            // follow, so a memo of "test" ends the stamp with " | test".
            var now = System.DateTime.Now.ToString();
            makeDate[(int)platform] = now + " - " +
                                      IW_BinaryConstant.MakeCurrentVersion() + " - " +
                                      platform.ToString() + (memo == "" ? "" : " | " + memo);
        }

        /// <summary>
        /// SDK内で作成するもふぃー
        /// </summary>
        public string ThumbnailPath
        {
            get
            {
                return thumbnailPath_;
            }
            set
            {
                thumbnailPath_ = value;
            }
        }


        /// <summary>
        /// Returns the first active IW_WorldParameter that FindObjectsOfType reports, or null when
        /// there is none.
        /// </summary>
        public static IW_WorldParameter GetWorldParameter()
        {
            // とりあえずiw_worldにあるのを返す
            var iw_gimmicks = FindObjectsOfType(typeof(IW_WorldParameter)) as IW_WorldParameter[];
            if (iw_gimmicks.Length == 0)
            {
                return null;
            }

            return iw_gimmicks[0];
        }
        
        // もらう値はオーサリングツール主導で
        public void StoreSettings(string title, string explain, int nearcast_range, bool useCrypt, bool useLZ4)
        {
            // An out-of-range value such as 0 or 6 is logged and rejects the whole call, so the
            // title, description and flags also stay unchanged.
            if (nearcast_range < 1 || nearcast_range > 5)
            {
                IWLog.Log($"Out of nearcast range {nearcast_range}", LogPriority.High);
                return;
            }
            title_ = title;
            explain_ = explain;
            nearcastRange_ = nearcast_range;
            useCrypt_ = useCrypt;

            useChunkedLZ4_ = useLZ4;
        }

        /// <summary>
        /// The camera defaults match IW_AvatarParameter: 1 up, 5 along z, yawed 180 degrees to face
        /// the origin.
        /// </summary>
        [HideInInspector] [SerializeField]
        public Vector3 position_ = new Vector3(0, 1, 5);
        [HideInInspector] [SerializeField]
        public Quaternion rotate_ = Quaternion.Euler(0, 180, 0);
        [HideInInspector] [SerializeField]
        public float orthoSize_ = 0.5f;// デフォルト半分サイズ
        [HideInInspector] [SerializeField]
        public float perspectFov_ = 60.0f;// デフォルトFov60
        [SerializeField]
        [HideInInspector]
        public bool isOrtho_;

        /// <summary>
        /// Overwrites all five camera values, with persSize going to perspectFov_. Unlike the
        /// avatar version, no set flag is recorded.
        /// </summary>
        public void WriteCameraSetting(bool isOrtho, Vector3 pos, Quaternion rot, float orthoSize, float persSize)
        {
            isOrtho_ = isOrtho;
            position_ = pos;
            rotate_ = rot;
            orthoSize_ = orthoSize;
            perspectFov_ = persSize;
        }
        
        /// <summary>
        /// Holds one name slot for each of Unity's 32 layers, indexes 0 to 31.
        /// </summary>
        [HideInInspector]
        public string[] layerList_ = new string[32];

        /// <summary>
        /// Filled by AddCloneActionLast; its indexes are the values that method returns.
        /// </summary>
        [HideInInspector]
        public List<GameObject> createActionList = new List<GameObject>();

        /// <summary>
        /// Creates a new scene object named "action clone" with an IW_GimmickAction_ObjectCreate
        /// whose createObject_ is the given object, createTransform_ null and isSyncPosition_
        /// false. It appends that object and returns its index: 0 on an empty list, 3 after three
        /// entries.
        /// </summary>
        public int AddCloneActionLast(GameObject create)
        {
            var pa = new GameObject();
            pa.name = "action clone";
            var sa = pa.AddComponent<IW_GimmickAction_ObjectCreate>();
            sa.createObject_ = create;
            sa.createTransform_ = null;
            sa.isSyncPosition_ = false;
            createActionList.Add(pa);
            return createActionList.Count - 1;
        }

        void Update()
        {

        }

        //----------------------------------------

        [System.Serializable]
        public class RegistedSyncAction
        {
            public IW_GimmickActionType type_;
            public int size_;

            public RegistedSyncAction(IW_GimmickActionType tp, int sz)
            {
                type_ = tp;
                size_ = sz;
            }
        }

        [System.Serializable]
        public class RegistedSyncObject
        {
            public GameObject targetObject_;
            public ulong uuid_;
            public ulong holderUuid_;
            
            /// <summary>
            /// Starts empty rather than null, so a fresh entry can be iterated without a null
            /// check.
            /// </summary>
            public RegistedSyncAction[] actions_ = new RegistedSyncAction[0];
        }

        [SerializeField]
        public List<RegistedSyncObject> registedSyncAction_ = new List<RegistedSyncObject>();

        //----------------------------------------

        [System.Serializable]
        public class StoredElement
        {
            public GameObject gameObject_;
            public Component component_;
            public string typeString_ = "";

            /// <summary>
            /// All arrays start empty rather than null, and each constructor fills only one of the
            /// two serial arrays.
            /// </summary>
            public Object[] targetObject_ = new Object[0];
            // シリアルはlongでくる場合とulongでくる場合がある
            public long[] serialS_ = new long[0];
            public ulong[] serialU_ = new ulong[0];
            public string[] strings_ = new string[0];
            public float[] floats_ = new float[0];
            public Vector4[] vector_ = new Vector4[0];

            /// <summary>
            /// Leaves every field at its initializer value.
            /// </summary>
            public StoredElement()
            {

            }
            /// <summary>
            /// comp must not be null because its object and type are read, and typeString_ receives
            /// the namespace-qualified type name. A null obj leaves targetObject_ empty; the long
            /// serial goes to serialS_ while serialU_ stays empty.
            /// </summary>
            public StoredElement(Component comp, Object obj, long sI)
            {
                gameObject_ = comp.gameObject;
                component_ = comp;
                typeString_ = comp.GetType().ToString();
                if (obj != null)
                {
                    targetObject_ = new Object[] { obj };
                }
                serialS_ = new long[] { sI };
            }
            /// <summary>
            /// Works like the long overload, except the serial goes to serialU_ and serialS_ stays
            /// empty.
            /// </summary>
            public StoredElement(Component comp, Object obj, ulong sU)
            {
                gameObject_ = comp.gameObject;
                component_ = comp;
                typeString_ = comp.GetType().ToString();
                if (obj != null)
                {
                    targetObject_ = new Object[] { obj };
                }
                serialU_ = new ulong[] { sU };
            }
        }

        [System.Serializable]
        public class StoredInformationObject
        {
            public string title_ = "";
            public List<StoredElement> storedElementList_ = new List<StoredElement>();
        }

        [SerializeField]
        public List<StoredInformationObject> storedInformation_ = new List<StoredInformationObject>();

        // SDKバージョンを取得する
        // gameObjになければ既定の値を返す
        static IW_WorldParameter worldParameter_;

        /// <summary>
        /// With no cached instance, reports the fixed numbers below and the current SDK version
        /// string. Otherwise it returns the cached object's three inspector numbers and its
        /// SDKVersion string. The string and the numbers come from separate fields, so nothing here
        /// makes them agree.
        /// </summary>
        public static string GetWorldSDKVersion(out int major, out int minor, out int rev)
        {
            major = minor = rev = 0;

            // Unity's overloaded null check also treats a destroyed cached object as missing,
            // which leads to the fallback.
            if (worldParameter_ == null)
            {
                major = 0;
                minor = 3;
                rev = 1;
                return IW_BinaryConstant.MakeCurrentVersion();
            }

            major = worldParameter_.sdkVersionMajor_;
            minor = worldParameter_.sdkVersionMinor_;
            rev = worldParameter_.sdkVersionRevision_;

            return worldParameter_.SDKVersion;
        }

        /// <summary>
        /// Caches the result of GetWorldParameter for the static version helpers. Call it once the
        /// world object exists, and again if that object is replaced, or the helpers fall back to
        /// fixed numbers.
        /// </summary>
        public static void FindWorldParameter()
        {
            worldParameter_ = GetWorldParameter();
        }

        // SDKのバージョンチェック
        // -1 現在のSDKのバージョンより小さい
        //  0 同じ
        //  1 現在のSDKのバージョンより新しい
        public static int CompareSDKVersion(int cmpMajor, int cmpMinor, int cmpRev)
        {
            // Compares major, then minor, then revision, each only when the earlier parts are
            // equal. Against world version 1.2.3, asking about 1.3.0 gives 1, 1.1.9 gives -1
            // because minor decides first, and 1.2.3 gives 0.
            GetWorldSDKVersion(out var major, out var minor, out var rev);
            if (cmpMajor > major)
            {
                return 1;
            }
            else if(cmpMajor < major)
            {
                return -1;
            }
            else
            {
                if(cmpMinor > minor)
                {
                    return 1;
                }
                else if(cmpMinor < minor)
                {
                    return -1;
                }
                else
                {
                    if(cmpRev > rev)
                    {
                        return 1;
                    }
                    else if(cmpRev < rev)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        //----------------------------------------
    }
}

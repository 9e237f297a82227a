/*
 * Holds per-avatar settings kept in the scene: a binary code, a motion gender, a customize flag, a
 * name and description, crypt and chunked LZ4 flags, and camera pose and projection values.
 * StoreSetting and WriteCameraSetting are the methods here that write the hidden fields, and
 * writing the camera values also marks IsSet.
 */
using IwSdk.Common;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Avatar
{
    public class IW_AvatarParameter : MonoBehaviour
    {
        /// <summary>
        /// The upper-case names share the values of Male and Female, so a value stored under either
        /// spelling compares equal.
        /// </summary>
        public enum MotionGenderType
        {
            Male,
            Female,
            // The same values under the names the app uses.
            MALE = Male, FEMALE = Female,
        }

        /// <summary>
        /// 各SDKで接続するためのコード
        /// これはSDK外部から追加します
        /// </summary>
        [SerializeField] private string binaryCode_ = "";

        [SerializeField] private MotionGenderType motionGender_;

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

        public MotionGenderType MotionGender
        {
            get
            {
                return motionGender_;
            }

            set
            {
                motionGender_ = value;
            }
        }

        /// <summary>
        /// This flag is set only in the inspector; CustomModel exposes it read-only.
        /// </summary>
        [SerializeField] private bool isCustomizeModel_;

        public bool CustomModel
        {
            get
            {
                return isCustomizeModel_;
            }
        }

        /// <summary>
        /// The field is private and not marked SerializeField, so Unity does not save it, and it
        /// holds a value only while the object stays loaded.
        /// </summary>
        private AnimatorOverrideController oldAnimator_;

        public AnimatorOverrideController OldAnimator
        {
            get
            {
                return oldAnimator_;
            }

            set
            {
                oldAnimator_ = value;
            }
        }

        [SerializeField]
        [HideInInspector]
        private string avatarName_ = "";
        [SerializeField]
        [HideInInspector]
        private string explain_ = "";

        public string AvatarName
        {
            get
            {
                return avatarName_;
            }
        }

        public string Explain
        {
            get
            {
                return explain_;
            }
        }


        /// <summary>
        /// The default camera sits 1 up and 5 along z, turned 180 degrees about y, so it faces back
        /// toward the origin.
        /// </summary>
        [HideInInspector] [SerializeField]
        public Vector3 position_ = new Vector3(0, 1, 5);
        [HideInInspector] [SerializeField]
        public Quaternion rotate_ = Quaternion.Euler(0, 180, 0);
        [HideInInspector] [SerializeField]
        public float orthoSize_ = 0.5f;
        [HideInInspector] [SerializeField]
        public float perspectFov_ = 60.0f;
        [SerializeField]
        [HideInInspector]
        public bool isOrtho_ = false; // ここに今は入れる
        [SerializeField]
        [HideInInspector]
        private bool useCrypt_ = false;
        [SerializeField]
        [HideInInspector]
        private bool useChunkedLZ4_ = false;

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

        /// <summary>
        /// Overwrites the name, the description and both flags at once, with no validation.
        /// </summary>
        public void StoreSetting(string title, string explain, bool useCrypt, bool useLZ4)
        {
            avatarName_ = title;
            explain_ = explain;
            useCrypt_ = useCrypt;

            useChunkedLZ4_ = useLZ4;
        }

        /// <summary>
        /// persSize is stored as perspectFov_, and the call also records that camera values were
        /// written.
        /// </summary>
        public void WriteCameraSetting(bool isOrtho, Vector3 pos, Quaternion rot, float orthoSize, float persSize)
        {
            isOrtho_ = isOrtho;
            position_ = pos;
            rotate_ = rot;
            orthoSize_ = orthoSize;
            perspectFov_ = persSize;
            // セットされたのだ…
            isSet_ = true;
        }

        /// <summary>
        /// Stays false until WriteCameraSetting runs, so IsSet tells whether that method has ever
        /// written this object's saved data.
        /// </summary>
        [SerializeField]
        [HideInInspector] 
        private bool isSet_ = false;
        public bool IsSet
        {
            get
            {
                return isSet_;
            }
        }
    }
}

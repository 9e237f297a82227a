/*
 * Describes one piece of a house: a part type, a list of objects and colliders that PartsView and
 * SetCollider switch together, and a camera position and look-at point for viewing it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Housing
{
    public class IW_HouseParts : MonoBehaviour
    {
        /// <summary>
        /// Num doubles as None, so a new component starts with no type.
        /// </summary>
        [SerializeField] private eHousePartsType datPartsType_ = eHousePartsType.Num;
        [SerializeField] private List<PartsData> datPartsList_ = new List<PartsData>();

        [System.Serializable]
        public class PartsData
        {
            /// <summary>
            /// Either entry may be left empty; both toggles skip nulls.
            /// </summary>
            [SerializeField] private GameObject datObject;
            [SerializeField] private Collider datCollider;

            public GameObject DatObject { get { return datObject; } }
            public Collider DatCollider { get { return datCollider; } }
        }

        [SerializeField] private Vector3 cameraPos_;
        [SerializeField] private GameObject cameraLookAtPos_;

        public Vector3 cameraPos { get { return cameraPos_; } }
        /// <summary>
        /// Zero when no look-at object is set.
        /// </summary>
        public Vector3 cameraLookAtPos { get { return cameraLookAtPos_ != null ? cameraLookAtPos_.transform.position : Vector3.zero; } }

        public enum eCeilingToWallDataType
        {
            WallForward = 0,    // 前
            WallLeft,           // 左
            WallBack,           // 奥
            WallRight,          // 右
            WallMax,            // 壁基本要素最大数
            /// <summary>
            /// Ceiling shares WallMax's value, 4, so walls are 0 to 3 and Num is 5.
            /// </summary>
            Ceiling = WallMax,  // 天井
            Num                 // 要素最大数
        }

        public enum eHousePartsType
        {
            Floor = 0,          // 床
            CeilingToWall,
            Light,              // 照明
            Num,                // 最大要素
            /// <summary>
            /// None equals Num, 3, the value IW_HousingHouse treats as having no slot.
            /// </summary>
            None = Num          // none
        };



        public eHousePartsType PartsType 
        { get { return datPartsType_; } set { datPartsType_ = value; } }

        public List<PartsData> PartsList
        {
            get { return datPartsList_; } set { datPartsList_ = value; }
        }

        public void PartsView(bool isOn)
        {
            foreach (var val in datPartsList_)
            {
                if(val.DatObject != null)
                {
                    // Sets activeSelf only; children keep their own flags.
                    val.DatObject.SetActive(isOn);
                }
            }
        }

        public void SetCollider(bool isOn)
        {
            foreach (var val in datPartsList_)
            {
                if (val.DatCollider != null)
                {
                    val.DatCollider.enabled = isOn;
                }
            }
        }
    }
}

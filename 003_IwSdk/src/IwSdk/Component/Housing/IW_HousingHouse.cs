/*
 * Holds one IW_HouseParts per part type, indexed by eHousePartsType, and forwards view, collider
 * and grid toggles to them. Every instance announces itself on Awake through one static delegate
 * shared by all houses.
 */
using System.Collections.Generic;

using UnityEngine;

namespace IwSdk.Component.Housing
{
    public class IW_HousingHouse : MonoBehaviour
    {
        [SerializeField] private List<IW_HouseParts> houseInteriorAll_ = new List<IW_HouseParts>();

        [SerializeField] private GameObject houseObj_;
        [SerializeField] private GameObject gridObj_;

        public delegate void MyRoomHouseActive(IW_HousingHouse house);
        /// <summary>
        /// Static, so one handler receives every house. It must be assigned before a house awakes
        /// to see that house.
        /// </summary>
        public static MyRoomHouseActive myRoomHouseStart_;

        public List<IW_HouseParts> HouseInteriorAll { get { return houseInteriorAll_; } set { houseInteriorAll_ = value; } }

        private void Awake()
        {
            if(myRoomHouseStart_ != null)
            {
                myRoomHouseStart_(this);
            }
        }

        private void Reset()
        {
            // Runs when the component is reset in the editor. The list is rebuilt with Num (3)
            // null slots, one per part type, so indexing by type works. Slots stay null until
            // SwapHouseParts fills them.
            Remove();

            houseObj_ = gameObject;
            houseInteriorAll_ = new List<IW_HouseParts>();
            houseInteriorAll_.AddRange(new IW_HouseParts[((int)IW_HouseParts.eHousePartsType.Num)]);
        }

        public void Remove()
        {
            houseObj_ = null;
        }

        public void SwapHouseParts(GameObject obj, IW_HouseParts.eHousePartsType swapType)
        {
            if (swapType != IW_HouseParts.eHousePartsType.Num)
            {
                // Replaces the slot for that type with the component found on obj or its children,
                // or null if there is none. Num is skipped because it is one past the last slot.
                houseInteriorAll_[(int)swapType] = obj.GetComponentInChildren<IW_HouseParts>();
            }
        }

        public void SetPartsView(bool isOn, IW_HouseParts.eHousePartsType type)
        {
            if (type != IW_HouseParts.eHousePartsType.Num)
            {
                // Calls into the stored parts directly, so the slot must already be filled.
                houseInteriorAll_[(int)type].PartsView(isOn);
            }
        }

        public void SetColliderEnable(bool isOn, IW_HouseParts.eHousePartsType type)
        {
            if (type != IW_HouseParts.eHousePartsType.Num)
            {
                houseInteriorAll_[(int)type].SetCollider(isOn);
            }
        }

        public static IW_HouseParts IsHousePartsObject(GameObject obj)
        {
            // Checks obj and its children first, then its parents, so a child mesh still finds the
            // part above it. A null obj returns null.
            IW_HouseParts houseParts = (obj == null) ? null : obj.GetComponentInChildren<IW_HouseParts>();
            if (houseParts == null)
            {
                houseParts = (obj == null) ? null : obj.GetComponentInParent<IW_HouseParts>();
            }
            return houseParts;
        }

        public void SetGridEnabled(bool isEnable)
        {
            if (gridObj_ != null)
            {
                // Only renderers are switched; the grid objects stay active.
                var renderers = gridObj_.GetComponentsInChildren<Renderer>();
                foreach (var val in renderers)
                {
                    val.enabled = isEnable;
                }
            }
        }
    }
}

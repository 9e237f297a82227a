/*
 * A ScriptableObject asset that Unity's Create menu can make. It holds one inventory list
 * response, which starts empty rather than null.
 */
using UnityEngine;
using Delta.Network.Container;

namespace Delta.Network.Inventory
{
    [CreateAssetMenu(fileName = "InventoryData", menuName = "ScriptableObject/InventoryData")]
    public class InventoryScriptableCode : ScriptableObject
    {
        public InventoryContainer.InventoryListResponse response = new InventoryContainer.InventoryListResponse();
    }
}

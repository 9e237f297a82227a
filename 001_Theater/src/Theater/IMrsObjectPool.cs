/*
 * Contract for spawning a named prefab from Resources or an asset bundle at a given pose, and for
 * destroying GameObjects.
 */
using UnityEngine;

namespace Theater
{
	public enum InstantiateType
	{
		Resources,
		Assetbundle,
	}
    public interface IMrsObjectPool
	{
        GameObject Instantiate(InstantiateType type, string prefabName, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }
}

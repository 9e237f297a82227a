/*
 * Creates and destroys networked prefab instances through the MrsClient set by Initialize; most
 * methods read s_client without a null check, so Initialize must run first. Instantiate sends a
 * request tagged with a local wait ID and returns a pending handle. When the server answers,
 * OnInstantiate spawns the object through ObjectPool, gives its MrsIdentity components IDs derived
 * from the server ID, and records it in PlayerObjects by owner and server ID. It then completes
 * the matching handle. Destroy removes an object owned by the local player and tells the server,
 * while OnDestroy handles destroy results for any player. Remove drops one owner's objects, and
 * clears all state when that owner is the local player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Theater.Networking.Internal
{
    /// <summary>
    /// インポート機能対象.
    /// Mrsコンポーネントを持つPrefabのInstantiate、Destroyを制御する.<br />
    /// </summary>
    public static class MrsPrefabGenerator
    {
        public static IMrsObjectPool DefaultObjectPool { get; private set; } = new MrsPrefabPool();
        /// <summary>
        /// Public and replaceable; every spawn and destroy goes through whatever pool this field
        /// holds at the time of the call.
        /// </summary>
        public static IMrsObjectPool ObjectPool = DefaultObjectPool;

        private static MrsClient s_client = null;

        public static void Initialize(MrsClient client)
        {
            // A null client is ignored, and the previously set client stays in use.
            if (client == null) return;
            s_client = client;
        }

        /// <summary>
        /// Instantiate識別IDのアロケータ
        /// </summary>
        private static uint IDCounter = 0;

        /// <summary>
        /// Owner ID mapped to a table of server-side instantiate ID to spawned GameObject; filled
        /// in InstantiatedCompletion and emptied by Destroy, OnDestroy and Remove.
        /// </summary>
        private static Dictionary<uint, Dictionary<uint, GameObject>> PlayerObjects = new Dictionary<uint, Dictionary<uint, GameObject>>();

        public static void Remove(uint ownerID)
        {
            if (PlayerObjects.ContainsKey(ownerID))
            {
                foreach (var o in PlayerObjects[ownerID])
                {
                    if (o.Value != null)
                    {
                        ObjectPool.Destroy(o.Value);
                    }
                }
            }
            // Dictionary.Remove on an absent key returns false without throwing, so an unknown
            // owner is harmless here.
            PlayerObjects.Remove(ownerID);

            // When the local player is the one removed, every remaining owner's objects are
            // destroyed too, the wait ID counter restarts, and pending handles are dropped from
            // the table.
            if (ownerID == s_client.Player.ID)
            {
                IDCounter = 0;
                foreach (var ownerObjects in PlayerObjects)
                {
                    foreach (var obj in ownerObjects.Value)
                    {
                        if (obj.Value != null)
                        {
                            ObjectPool.Destroy(obj.Value);
                        }
                    }
                }
                PlayerObjects.Clear();
                WaitInstantiateObjects.Clear();
            }
        }

        

        /// <summary>
        /// Prefabの複製を行う.
        /// </summary>
        /// <param name="type">Prefabの種類</param>
        /// <param name="prefabName">生成するPrefab名</param>
        /// <param name="position">生成座標</param>
        /// <param name="rotation">生成角度</param>
        /// <param name="data">個別データ</param>
        /// <param name="isDontDestroyOnLoad">シーン変更によって削除の有無</param>
        /// <returns></returns>
        public static MrsInstantiatePrefab Instantiate(InstantiateType type, string prefabName, Vector3 position, Quaternion rotation, object[] data, bool isDontDestroyOnLoad)
        {
            // The handle receives a delegate that deletes its own entry from the pending table by
            // wait ID.
            MrsInternalInstantiatePrefab instantiatePrefab = new MrsInternalInstantiatePrefab((uint targetId) =>
            {
                return WaitInstantiateObjects.Remove(targetId);
            });

            uint id = 0;
            if (!SendInstantiate(type, prefabName, position, rotation, data, isDontDestroyOnLoad, ref id))
            {
                // On a send failure id stays 0, and the handle is not added to the pending table.
                instantiatePrefab.SetResult(MrsInstantiatePrefab.State.FAILD);
            }
            instantiatePrefab.InstantiateId = id;
            // Only requests that were actually sent get a pending entry keyed by their wait ID.
            if (id != 0)
            {
                WaitInstantiateObjects.Add(id, instantiatePrefab);
            }
            return instantiatePrefab;
        }

        /// <summary>
        /// A null Player is logged as no session, and a Player.ID of 0 as not in a room; in both
        /// cases nothing is sent and instatiateId is left unchanged.
        /// </summary>
        private static bool SendInstantiate(InstantiateType type, string prefabName, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, object[] data, bool isDontDestroyOnLoad, ref uint instatiateId)
        {
            if (s_client.Player == null)
            {
                Mrs.MRS_LOG_ERR("Mrs Instantiate Fail. No Session.");
                return false;
            }

            if (s_client.Player.ID == 0)
            {
                Mrs.MRS_LOG_ERR("Mrs Instantiate Fail. Not in Room.");
                return false;
            }

            IDCounter++;
            instatiateId = IDCounter;
            Hashtable table = ConvertPrefabParameter.ConvertToHashTable(type, position, rotation, data, isDontDestroyOnLoad);
            // The wait ID travels inside the parameter table so the server's reply can be matched
            // back to the pending handle in OnInstantiate.
            table[InstantiateCode.WaitInstantiateId] = instatiateId;
            s_client.SendInstantiate(prefabName, table);
            return true;
        }
        private static Dictionary<uint, MrsInternalInstantiatePrefab> WaitInstantiateObjects = new Dictionary<uint, MrsInternalInstantiatePrefab>();

        public static GameObject OnInstantiate(bool serverResult, string prefabName, uint ownerID, uint id, Hashtable table)
        {
            if (serverResult)
            {
                // The table is expected to hold the type as a byte, plus Vector3, Quaternion, bool
                // and object[] entries; a missing or differently typed value makes these casts
                // throw.
                byte t = (byte)table[InstantiateCode.InstantiateType];
                Vector3 pos = (Vector3)table[InstantiateCode.Position];
                Quaternion qua = (Quaternion)table[InstantiateCode.Rotation];
                GameObject respawntPrefab = ObjectPool.Instantiate((InstantiateType)t, prefabName, pos, qua);

                if (respawntPrefab != null)
                {
                    MrsIdentity[] mrsIdentities = respawntPrefab.GetComponentsInChildren<MrsIdentity>(true);
                    // A prefab with no MrsIdentity anywhere gets one added to its root, so every
                    // spawned object has at least one identity.
                    if (mrsIdentities.Length == 0)
                    {
                        System.Array.Resize(ref mrsIdentities, 1);
                        mrsIdentities[0] = respawntPrefab.AddComponent<MrsIdentity>();
                    }
                    uint[] ids = new uint[mrsIdentities.Length];
                    for (uint identity = 0, identityLen = (uint)ids.Length; identity < identityLen; identity++)
                    {
                        // Each identity ID packs the server ID in the upper bits and the child
                        // index in the low 16 bits. For example, server ID 3 with three identities
                        // gives 0x30000, 0x30001 and 0x30002. The IDs stay distinct only while the
                        // index is below 65536, and server ID bits above 16 are shifted out.
                        ids[identity] = (id << 16) | identity;
                    }

                    if (mrsIdentities.Length == ids.Length)
                    {
                        bool isDontDestroyOnLoad = (bool)table[InstantiateCode.IsDontDestroyOnLoad];
                        object[] data = (object[])table[InstantiateCode.Data];
                        SetMrsIdentity(respawntPrefab, data, isDontDestroyOnLoad, ownerID, ids);
                        InstantiatedCompletion(ownerID, respawntPrefab, id);
                        if (table.ContainsKey(InstantiateCode.WaitInstantiateId))
                        {
                            uint waitInstantiateId = (uint)table[InstantiateCode.WaitInstantiateId];
                            // Only the owner's client holds a pending handle for this wait ID, so
                            // other clients skip the lookup.
                            if (s_client.Player.ID == ownerID)
                            {
                                if (WaitInstantiateObjects.ContainsKey(waitInstantiateId))
                                {
                                    WaitInstantiateObjects[waitInstantiateId].SetInstantiateObject(respawntPrefab);
                                }
                            }
                        }
                        return respawntPrefab;
                    }
                }
            }
            // Reached when the server reported failure or the pool returned no object; the owner's
            // pending handle is marked as failed.
            if (table.ContainsKey(InstantiateCode.WaitInstantiateId))
            {
                uint waitInstantiateId = (uint)table[InstantiateCode.WaitInstantiateId];
                if (s_client.Player.ID == ownerID)
                {
                    if (WaitInstantiateObjects.ContainsKey(waitInstantiateId))
                    {
                        WaitInstantiateObjects[waitInstantiateId].SetResult(MrsInstantiatePrefab.State.FAILD);
                    }
                }
            }
            // The owner also sends a destroy for the server ID.
            if (s_client.Player.ID == ownerID)
            {
                s_client.SendDestroy(id);
            }
            return null;
        }

        private static bool GenerateMrsIdentityID(uint ownerID, GameObject obj, out uint[] ids)
        {
            MrsIdentity[] identities = obj.GetComponentsInChildren<MrsIdentity>(true);
            ids = new uint[identities.Length];
            for (int i = 0; i < identities.Length; i++)
            {
                ids[i] = MrsNetworkCore.GenerateMrsIdentityID(ownerID);
                if (!MrsNetworkCore.CheckMrsIdentityInvalidID(ownerID, ids[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Identities and IDs are paired by the order GetComponentsInChildren returns.
        /// OnInstantiate built the IDs from the same call on the same object, so index i gets the
        /// low bits i. A count mismatch changes nothing and returns false.
        /// </summary>
        private static bool SetMrsIdentity(GameObject obj, object[] data, bool isDontDestroyOnLoad, uint ownerID, uint[] ids)
        {
            if (obj == null)
            {
                return false;
            }
            MrsIdentity[] identities = obj.GetComponentsInChildren<MrsIdentity>(true);
            if (identities.Length != ids.Length)
            {
                return false;
            }
            for (int i = 0; i < identities.Length; i++)
            {
                identities[i].ChangeID(ownerID, ids[i]);
                identities[i].SetInstantiateData(data);
            }

            if (isDontDestroyOnLoad)
            {
                // Applied to the root object passed in, so the whole hierarchy survives scene
                // loads.
                Object.DontDestroyOnLoad(obj);
            }
            return true;
        }

        private static void InstantiatedCompletion(uint ownerID, GameObject obj, uint id)
        {
            if (!PlayerObjects.ContainsKey(ownerID))
            {
                PlayerObjects.Add(ownerID, new Dictionary<uint, GameObject>());
            }
            // Dictionary.Add throws ArgumentException if this owner already has an object recorded
            // under the same server ID.
            PlayerObjects[ownerID].Add(id, obj);

            // Only MrsBehaviour components on the root receive OnInstantiate; children are not
            // searched.
            obj.GetComponents<MrsBehaviour>().ToList().ForEach(b =>
            {
                b.OnInstantiate();
            });
        }

        /// <summary>
        /// GameObjectの削除を行います.<br />
        /// Instantiateで発行したGameObjectのみ<br />
        /// </summary>
        /// <param name="obj">削除対象のGameObject</param>
        public static bool Destroy(GameObject obj)
        {
            if (s_client.Player == null)
            {
                Mrs.MRS_LOG_ERR("Mrs Destroy Fail. No Session.");
                return false;
            }
            if (s_client.Player.ID == 0)
            {
                Mrs.MRS_LOG_ERR("Mrs Destroy Fail. Not in Room.");
                return false;
            }
            if (obj == null)
            {
                Mrs.MRS_LOG_ERR("Mrs Destroy Fail. target GameObject is null.");
                return false;
            }
            // The owner is read from the first MrsIdentity on the root or its children.
            if (s_client.Player.ID != obj.GetComponentInChildren<MrsIdentity>(true).OwnerID)
            {
                Mrs.MRS_LOG_ERR("Mrs Destroy Fail. Not Owner.");
                return false;
            }

            if (!PlayerObjects.ContainsKey(s_client.Player.ID))
            {
                return false;
            }

            bool isFind = false;
            uint id = 0;
            // Linear scan by object reference to recover the server ID under which the object was
            // recorded.
            foreach (var o in PlayerObjects[s_client.Player.ID])
            {
                if (o.Value == obj)
                {
                    id = o.Key;
                    isFind = true;
                    break;
                }
            }

            if (!isFind)
            {
                return false;
            }
            // The server is told first, then the object is destroyed locally and its entry
            // removed. If a destroy result for this ID arrives later, OnDestroy finds no entry and
            // returns false.
            s_client.SendDestroy(id);
            ObjectPool.Destroy(obj);
            PlayerObjects[s_client.Player.ID].Remove(id);
            return true;
        }

        /// <summary>
        /// Returns false without any change when the server reported failure or the owner and ID
        /// pair is unknown.
        /// </summary>
        public static bool OnDestroy(uint player, uint id, bool serverResult)
        {
            if (!serverResult)
            {
                return false;
            }

            if (!PlayerObjects.ContainsKey(player))
            {
                return false;
            }
            if (!PlayerObjects[player].ContainsKey(id))
            {
                return false;
            }

            UnityEngine.GameObject obj = PlayerObjects[player][id];

            MrsIdentity[] identities = obj.GetComponentsInChildren<MrsIdentity>(true);

            // Each identity in the hierarchy, including inactive children, is removed from
            // MrsNetworkCore's managed list before the object goes back to the pool.
            foreach (MrsIdentity identity in identities)
            {
                MrsNetworkCore.RemoveManageList(identity);
            }

            ObjectPool.Destroy(obj);

            PlayerObjects[player].Remove(id);
            return true;
        }


    }
}

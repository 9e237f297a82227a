/*
 * Holds per-scene world settings: the spawn point objects, bit flags for world attributes, a
 * stored collider bounding box, and a comma-separated string of spawn point names. The spawn
 * lookups skip null entries and compare names without regard to case, after trimming each
 * requested name. Results always follow the order of the spawn point list, not the order of the
 * requested names. GetWorld returns whichever IW_World FindObjectsOfType lists first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Provider;

namespace IwSdk.Component.Gimmick.World
{
    public class IW_World : MonoBehaviour
    {
        [SerializeField]
        List<GameObject> spawnPoint = new List<GameObject>();

        /// <summary>
        /// Each IW_WorldAttributeFlag value selects one bit of this integer, which is read by
        /// GetAttributeFlag.
        /// </summary>
        [SerializeField]
        int attributeFlag_ = (0);

        /// <summary>
        /// Comma-separated spawn point names read by GetDirectSawnPoint.
        /// </summary>
        [SerializeField]
        string directSawnPoint = "";

        /// <summary>
        /// Bounds are set through SetColliderAABB and compared in IsColliderDifferent.
        /// </summary>
        [SerializeField, HideInInspector]
        Vector3 LColliderMin_ = Vector3.zero;

        [SerializeField, HideInInspector]
        Vector3 RColliderMax_ = Vector3.zero;

        public Vector3 GetColliderMin()
        {
            return LColliderMin_;
        }
        public Vector3 GetColliderMax()
        {
            return RColliderMax_;
        }

        public string DirectSawnPoint
        {
            get
            {
                return directSawnPoint;
            }
            set
            {
                this.directSawnPoint = value;
            }
        }

        /// <summary>
        /// Vector3 != in Unity treats nearly equal vectors as equal, so tiny floating-point
        /// differences do not count as a change.
        /// </summary>
        public bool IsColliderDifferent(Vector3 lmin, Vector3 rmax)
        {
            if(lmin != LColliderMin_)
            {
                return true;
            }
            if(rmax != RColliderMax_)
            {
                return true;
            }
            return false;
        }


        public void SetColliderAABB(Vector3 lmin, Vector3 rmax)
        {
            LColliderMin_ = lmin;
            RColliderMax_ = rmax;
        }
        public Transform[] GetSpawnPoint()
        {
            List<Transform> transList = new List<Transform>();
            // A warning is logged for each null entry, so the returned array can be shorter than
            // the list.
            foreach (var point in spawnPoint)
            {
                if (point != null && point.transform != null)
                {
                    transList.Add(point.transform);
                }
                else
                {
                    IWLog.Warning("Null spawn point detect.", 1UL);
                }
            }

            return transList.ToArray();
        }


        private bool CompareSpawnPointName(string baseName, List<string> comp)
        {
            bool bRet = false;
            foreach(var name in comp)
            {
                // Only the requested name is trimmed, not the object's name: " spawn_a" matches an
                // object named "Spawn_A", but not one named "Spawn_A ".
                if (string.Compare(name.Trim(), baseName, true) == 0)
                {
                    // 大小文字関係なく比較し、一緒なら
                    Debug.Log("find Spawnpoint " + name);
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }
        /// <summary>
        /// A null name returns an empty array. "A, B" splits into "A" and " B", and the second is
        /// trimmed when compared; each list entry is added at most once, however many names match
        /// it.
        /// </summary>
        public Transform[] GetSpawnPoint(string targetName)
        {

            List<Transform> transList = new List<Transform>();

            if (targetName != null)
            {
                List<string> targetNameList = new List<string>();

                if (targetName.Contains(","))
                {
                    string[] k = targetName.Split(',');
                    targetNameList.AddRange(k);
                }
                else
                {
                    targetNameList.Add(targetName);
                }

                for (int i=0;i< spawnPoint.Count;i++)
                {
                    if (spawnPoint[i] != null && spawnPoint[i].transform != null)
                    {
                        if (CompareSpawnPointName(spawnPoint[i].name, targetNameList))
                        {
                            transList.Add(spawnPoint[i].transform);
                        }
                    }
                }
            }

            return transList.ToArray();
        }

        /// <summary>
        /// Same search as GetSpawnPoint(string), but driven by directSawnPoint; a null or empty
        /// value returns an empty array.
        /// </summary>
        public Transform[] GetDirectSawnPoint()
        {

            List<Transform> transList = new List<Transform>();

            if (directSawnPoint != null && directSawnPoint != "")
            {
                List<string> targetNameList = new List<string>();

                if (directSawnPoint.Contains(","))
                {
                    string[] k = directSawnPoint.Split(',');
                    targetNameList.AddRange(k);
                }
                else
                {
                    targetNameList.Add(directSawnPoint);
                }

                for (int i = 0; i < spawnPoint.Count; i++)
                {
                    if (spawnPoint[i] != null && spawnPoint[i].transform != null)
                    {
                        if (CompareSpawnPointName(spawnPoint[i].name, targetNameList))
                        {
                            transList.Add(spawnPoint[i].transform);
                        }
                    }
                }
            }

            return transList.ToArray();
        }


        /// <summary>
        /// Compares object references only, not names; null list entries never match.
        /// </summary>
        public bool IsSpawnPoint(GameObject obj_)
        {
            foreach (var point in spawnPoint)
            {
                if (point != null && point.transform != null && (obj_ == point))
                {
                    return true;
                }
            }

            return false;
        }


        public static IW_World GetWorld()
        {
            // FindObjectsOfType skips inactive objects and gives no set order, so with several
            // worlds the one returned is not fixed.
            var objs = (IW_World[])FindObjectsOfType(typeof(IW_World));
            if(objs.Length > 0)
            {
                return objs[0];
            }
            return null;
        }

        public bool GetAttributeFlag(IW_WorldAttributeFlag attribute)
        {
            return GetAttributeFlag(attributeFlag_, attribute);
        }

        public static bool GetAttributeFlag(int flag, IW_WorldAttributeFlag attribute)
        {
            // Example: for an attribute whose value is 3 the mask is 1 << 3 = 8, and a flag of 10
            // (binary 1010) gives 10 & 8 = 8, so the result is true.
            return ((flag & (1 << (int)attribute)) != 0 ?  true : false);
        }
    }
};

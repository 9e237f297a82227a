/*
 * Keeps a list of log objects, each tagged with a ushort log type, and switches them on or off:
 * all of them, those whose type is in a given set, or those of a single type. Every pass also
 * drops entries whose object has been destroyed, using Unity's null comparison.
 */
namespace Delta.Ui.GameMenu
{
    using System.Collections.Generic;
    using UnityEngine;

    [System.Serializable]
    public class PrefabData
    {
        public ushort logDataType;
        public GameObject activeObj;
    }

    public class PrefabLogListData : MonoBehaviour
    {
        /// <summary>
        /// Grows only through AddSetData and shrinks only when a pass finds a destroyed object.
        /// </summary>
        private List<PrefabData> prefabList = new List<PrefabData>();
        /// <summary>
        /// A null entry is skipped. An entry whose object was destroyed is removed, and the index
        /// steps back so the entry after it is still visited on that pass.
        /// </summary>
        public void ListAllActiveON()
        {
            for (int i = 0; i < prefabList.Count; ++i)
            {
                PrefabData data = prefabList[i];
                if (data == null)
                {
                    continue;
                }
                if (null == data.activeObj)
                {
                    prefabList.RemoveAt(i--);
                    continue;
                }
                data.activeObj.SetActive(true);
            }
        }

        /// <summary>
        /// Shows entries whose type appears in typList and hides the rest. For example, typList {1,
        /// 3} shows types 1 and 3 and hides type 2, and an empty array hides every entry.
        /// </summary>
        public void ListActiveONLogType(ushort[] typList)
        {
            for (int i = 0; i < prefabList.Count; ++i)
            {
                PrefabData data = prefabList[i];
                if (data == null)
                {
                    continue;
                }
                if (null == data.activeObj)
                {
                    prefabList.RemoveAt(i--);
                    continue;
                }
                if (0 <= System.Array.IndexOf(typList, data.logDataType))
                {
                    data.activeObj.SetActive(true);
                    continue;
                }
                data.activeObj.SetActive(false);
            }
        }

        /// <summary>
        /// Sets only entries of the given type to _enable and leaves the others as they are.
        /// </summary>
        public void FindNodeSetActive(ushort _nodeType, bool _enable)
        {
            for (int i = 0; i < prefabList.Count; ++i)
            {
                PrefabData data = prefabList[i];
                if (data == null)
                {
                    continue;
                }
                if (null == data.activeObj)
                {
                    prefabList.RemoveAt(i--);
                    continue;
                }
                if (data.logDataType != _nodeType)
                {
                    continue;
                }
                data.activeObj.SetActive(_enable);
            }
        }

        /// <summary>
        /// Adds without checking for duplicates. An entry with a null activeObj is removed on the
        /// next pass.
        /// </summary>
        public void AddSetData(ushort logDataType, GameObject activeObj)
        {
            PrefabData data = new PrefabData();
            data.logDataType = logDataType;
            data.activeObj = activeObj;
            this.prefabList.Add(data);
        }
    }
}

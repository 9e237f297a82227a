/*
 * Keeps a pool of inactive copies of a prefab as children of this GameObject. Awake starts a
 * coroutine that creates poolObjectNum copies half a second apart, then starts a second coroutine
 * that runs for the component's lifetime, destroying inactive children one every half second while
 * the child count exceeds poolObjectNumLimit. GetObject and GetObjectByName reuse an inactive
 * child or instantiate a new one, and ReleasePool hands objects back by deactivating them and
 * reparenting them here. A child counts as free only while it is inactive and still under the
 * pool.
 */
using System.Collections;
using UnityEngine;

namespace Delta.Core.Utility
{

    public class ObjectPool : MonoBehaviour
    {
        // 初期生成数
        [SerializeField]
        public int poolObjectNum = 15;

        // 生成数上限
        [SerializeField]
        public int poolObjectNumLimit = 30;

        // 複製対象オブジェクト
        [SerializeField]
        public GameObject targetObject;

        /// <summary>
        /// Only ever grows; it numbers generated names and is not reduced when objects are
        /// destroyed.
        /// </summary>
        private int createdNum; //生成済み数
        /// <summary>
        /// These handles double as running flags, so at most one create and one adjust coroutine
        /// run at a time. createCoroutine stays non-null after finishing, so CreatePool fills the
        /// pool only once unless StopPoolCoroutines resets it.
        /// </summary>
        private Coroutine createCoroutine; //生成済みの判定
        private Coroutine adjustCoroutine; //数調整の判定

        #region Functions

        private void Awake()
        {
            CreatePool();
        }

        /// <summary>
        /// 初期数を作成
        /// </summary>
        public void CreatePool()
        {
            // With targetObject unset, nothing starts, including the limit monitor, because
            // AdjustPool is otherwise reached only from coCreate.
            if (createCoroutine == null && targetObject != null)
            {
                createCoroutine = StartCoroutine(coCreate(poolObjectNum, targetObject));
            }
        }

        /// <summary>
        /// 生成オブジェクト数調整を開始
        /// </summary>
        public void AdjustPool()
        {
            if (adjustCoroutine == null)
            {
                adjustCoroutine = StartCoroutine(coAdjust());
            }
        }

        /// <summary>
        /// 全てのコルーチンを止める
        /// </summary>
        public void StopPoolCoroutines()
        {
            // StopAllCoroutines also stops any other coroutine running on this component.
            StopAllCoroutines();
            createCoroutine = null;
            adjustCoroutine = null;
        }

        /// <summary>
        /// 初期数生成開始
        /// </summary>
        /// <param name="num">生成数</param>
        /// <param name="_target">複製対象</param>
        /// <returns></returns>
        IEnumerator coCreate(int num, GameObject _target)
        {
            // With num = 15 and 0.5 s waits, the initial fill takes about 7.5 seconds. Each copy
            // is released immediately, so it sits inactive under the pool.
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    ReleasePool(CreateObject(_target));

                    //生成のトラフィックを抑えるためにちょっとだけ待つ（微妙だが許容する）
                    yield return new WaitForSeconds(0.5f);
                }
            }
            // The limit monitor starts only after the initial fill completes.
            AdjustPool();

            yield return null;
        }

        /// <summary>
        /// 生成プール数管理
        /// </summary>
        /// <returns></returns>
        IEnumerator coAdjust()
        {
            //  プールをモニタリング
            while (true)
            {
                // Example: with 34 children and a limit of 30, delCount is 4, so up to four
                // inactive children are destroyed, one per half second. Active children under the
                // pool are never chosen.
                int delCount = transform.childCount - poolObjectNumLimit;
                //　制限数より多い場合
                if (delCount > 0)
                {
                    for (int i = 0; i < delCount; i++)
                    {
                        GameObject target = findObject();
                        //　プールから一つ取り出して、破棄さある（最大、差分ループする）
                        if (target)
                            Object.Destroy(target);
                        yield return new WaitForSeconds(0.5f);
                    }
                }

                // Waits one frame between checks.
                yield return null;

            }
        }

        #endregion

        #region PubicMethod

        /// <summary>
        /// プールから取り出す
        /// 存在しない場合は、複製して返す
        /// </summary>
        /// <param name="_active">取り出して使う時点でアクティブにするかどうか</param>
        /// <param name="_parent">親の指定があれば指定</param>
        /// <param name="_origin">複製対象の指定があれば指定</param>
        /// <returns>複製されていない場合、NULLを返す</returns>
        public GameObject GetObject(bool _active = true, Transform _parent = null, GameObject _origin = null)
        {
            // "Free" means the first inactive child in hierarchy order.
            GameObject _getObj = findObject();
            if (_getObj == null)
            {
                // A new copy comes from _origin when given, otherwise from targetObject;
                // CreateObject returns null when neither is set.
                _getObj = CreateObject(_origin ?? targetObject);
            }
            _getObj?.SetActive(_active);
            // A null _parent moves the object to the scene root, which takes it out of the pool's
            // children.
            _getObj?.transform.SetParent(_parent);

            return _getObj;
        }

        /// <summary>
        /// 名前がついているものが取り出したい場合
        /// プールから取り出す
        /// 存在しない場合は、複製して返す
        /// </summary>
        /// <param name="_name"></param>
        /// <param name="_active">取り出して使う時点でアクティブにするかどうか</param>
        /// <param name="_parent">親の指定があれば指定</param>
        /// <param name="_origin">複製対象の指定があれば指定</param>
        /// <returns>複製されていない場合、NULLを返す</returns>
        public GameObject GetObjectByName(string _name, bool _active = true, Transform _parent = null, GameObject _origin = null)
        {
            // Only an inactive child with exactly this name is reused. A new copy gets the
            // requested name instead of a numbered one, so it can be found by that name once
            // released.
            GameObject _getObj = findObjectByName(_name);
            if (_getObj == null)
            {
                _getObj = CreateObject(_origin ?? targetObject, _name);
            }
            _getObj?.SetActive(_active);
            _getObj?.transform.SetParent(_parent);

            return _getObj;
        }

        /// <summary>
        /// 使ったら返す
        /// </summary>
        /// <param name="_object"></param>
        /// <returns></returns>
        public bool ReleasePool(GameObject _object)
        {
            if (_object == null)
            {
                // Returns false for null and true for anything else.
                return false;
            }
            _object.SetActive(false);
            // worldPositionStays is false, so the object keeps its local position, rotation and
            // scale values under the pool.
            _object.transform.SetParent(this.transform, false);
            return true;
        }

        /// <summary>
        /// Destroys every child still under the pool, active or not; objects currently taken out
        /// are unaffected.
        /// </summary>
        public void DestroyPoolObjects()
        {
            foreach (Transform child in transform)
            {
                if (child && child.gameObject)
                    Destroy(child.gameObject);
            }
        }
        #endregion

        private GameObject findObject()
        {
            var childCount = transform.childCount;
            if (childCount > 0)
            {
                foreach (Transform child in transform)
                {
                    var item = child?.gameObject;
                    if (item != null && !item.activeSelf)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        private GameObject findObjectByName(string _name)
        {
            var childCount = transform.childCount;
            if (childCount > 0)
            {
                foreach (Transform child in transform)
                {
                    var item = child?.gameObject;
                    if (item != null && !item.activeSelf && item.name == _name)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        private GameObject CreateObject(GameObject _origin, string _name = null)
        {
            if (_origin == null)
            {
                Debug.LogWarning("ObjectPool.CreateObject Not found targetObject.");
                return null;
            }

            GameObject _po = Instantiate(_origin, this.transform);
            if (_po)
            {
                createdNum++;
                if (string.IsNullOrEmpty(_name))
                {
                    // Example: a prefab named Bullet yields Bullet_PO1, Bullet_PO2 and so on.
                    // Named copies also advance the counter.
                    _po.name = _origin.name + "_PO" + createdNum.ToString();
                }
                else
                {
                    _po.name = _name;
                }
            }
            return _po;
        }
    }
}

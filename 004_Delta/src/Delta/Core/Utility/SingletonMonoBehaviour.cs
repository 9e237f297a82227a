/*
 * Generic base that gives a MonoBehaviour subclass one shared static instance. getInstance only
 * looks for an existing object in the scene and can return null. Instance finds one or creates a
 * new GameObject named after the type with the component added. Awake calls CheckInstance, which
 * keeps the first instance and destroys later duplicates.
 */
using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// 継承したクラスをシングルトン化する。
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        // 唯一のインスタンスとなる変数(スクリプト)
        internal static T instance;

        public static T getInstance
        {
            get
            {
                // Unity's bool conversion treats a destroyed object as false, so a destroyed
                // instance triggers a fresh scene search.
                if (instance)
                    return instance as T;
                else
                {
                    instance = (T)FindObjectOfType(typeof(T));
                    return instance as T;
                }
            }
        }

        /// <summary>
        /// Interface to obtain instances of this class.
        /// </summary>
        /// <value> Instances of this class </value>
        public static T Instance
        {
            get
            {
                // Unity's overloaded == also treats destroyed objects as null, so a destroyed
                // instance is replaced by a found or newly created one.
                if (instance == null)
                {
                    instance = (T)FindObjectOfType(typeof(T));
                    if (instance == null)
                    {
                        GameObject obj = new GameObject(typeof(T).Name);
                        // AddComponent runs Awake immediately, so CheckInstance sees instance
                        // already set to this component and returns true.
                        instance = obj.AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        protected virtual void Awake()
        {
            CheckInstance();
        }

        // ユニークなインスタンスかどうかチェック
        protected bool CheckInstance()
        {
            if (instance == null)
            {
                // The first component to wake claims the slot, even if no one has read Instance
                // yet.
                instance = this as T;
                return true;
            }
            else if (Instance == this)
            {
                return true;
            }
            // Only the duplicate component is destroyed, not its GameObject.
            Destroy(this);
            return false;
        }
    }
}

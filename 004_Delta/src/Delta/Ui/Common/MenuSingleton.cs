/*
 * Provides a per-type singleton for MenuBase subclasses. Instance is found lazily in the scene,
 * Awake registers the first object to wake, and a later duplicate destroys only its own component,
 * not its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 自クラスのサンプル
    /// </summary>
    public abstract class MenuSingleton<T> : MenuBase where T : MenuBase
    {
        // シーン内に存在するシングルトンインスタンス
        private static T instance;
        /// <summary>
        /// 現在の自クラスへの参照プロパティ
        /// </summary>
        public static T Instance
        {
            get
            {
                // Searches the scene only while nothing is cached. If no object is found the
                // result stays null, and the search repeats on the next access.
                if (instance == null)
                    instance = (T)FindObjectOfType(typeof(T));

                return instance;
            }
        }

        protected virtual void Awake()
        {
            CheckInstance();
        }

        protected bool CheckInstance()
        {
            if (instance == null)
            {
                instance = this as T;
                return true;
            }
            else if (Instance == this)
            {
                return true;
            }
            // Destroy(this) removes only this component and leaves the GameObject and its other
            // components in place.
            Destroy(this);
            return false;
        }

        public static bool HasInstance
        {
            // Unlike Instance, this does not search the scene, so it stays false until Awake or an
            // Instance access has cached an object.
            get { return instance != null; }
        }
    }
}

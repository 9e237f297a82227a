/*
 * Abstract base for a cell in a reusable grid scroll view, typed by its data class. It caches its
 * RectTransform, exposes its local position, and records the index and data passed to UpdateData.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NORMEREL.ReuseScroll
{
    /// <summary>
    /// セル
    /// 適切な機能が無いため自分で実装しました
    /// </summary>
    public abstract class GridScrollCell<Data> : MonoBehaviour where Data : GridScrollData
    {

        /// <summary>
        /// Serialized so the reference found in the editor is saved with the object and not looked
        /// up at runtime.
        /// </summary>
        [SerializeField]
        private RectTransform mRectTransform;

        public RectTransform rectTransform { get { return mRectTransform; } }

        public Vector3 position
        {
            // Local position is relative to the parent transform.
            get { return gameObject.transform.localPosition; }
            set { gameObject.transform.localPosition = value; }
        }

        public int index { get { return mIndex; } }

        public Data data { get { return mData; } }

        protected int mIndex;

        protected Data mData;

        /// <summary>
        /// 初期処理
        /// inspector上で実行されます
        /// </summary>
        private void OnValidate()
        {
            // OnValidate runs only in the editor. It fills the reference only when it is empty and
            // keeps any value set by hand.
            if (mRectTransform == null)
            {
                mRectTransform = GetComponent<RectTransform>();
            }
        }

        /// <summary>
        /// セル更新処理の中で呼ぶようにしてください
        /// </summary>
        /// <param name="_index"></param>
        /// <param name="_data"></param>
        public virtual void UpdateData(int _index, Data _data)
        {
            // Overrides must call this base method, or index and data will keep the values from
            // the cell's previous use.
            mIndex = _index;
            mData = _data;
        }

    }
}

/*
 * Base cell component for a scroll view. It exposes its RectTransform and local position, and
 * stores the index and data given by UpdateData. Subclasses that override UpdateData to refresh
 * visuals should call the base so index and data stay current.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NORMEREL.ReuseScroll
{
	/// <summary>
	/// スクロールビューのセルの継承元
	/// </summary>
	public class VariableScrollCell<Data> : MonoBehaviour where Data : VariableScrollData
	{
		[SerializeField]
		private RectTransform mRectTransform;

		public RectTransform rectTransform
		{
			get { return mRectTransform; }
		}

		public Vector3 position
		{
			get { return gameObject.transform.localPosition; }
			set
			{
				gameObject.transform.localPosition = value;
			}
		}

		protected int mIndex;
		public int index
		{
			get { return mIndex; }
		}

		protected Data mData = null;
		public Data data
		{
			get { return mData; }
		}

		void OnValidate()
		{
			if (mRectTransform == null)
			{
				mRectTransform = GetComponent<RectTransform>();
			}
		}

		public virtual void ChangeWidth(float _width)
		{
			// Changes one axis of sizeDelta and keeps the other.
			mRectTransform.sizeDelta = new Vector2(_width, mRectTransform.sizeDelta.y);
		}

		public virtual void ChangeHeight(float _height)
		{
			mRectTransform.sizeDelta = new Vector2(mRectTransform.sizeDelta.x, _height);
		}

		/// <summary>
		/// データ更新処理
		/// </summary>
		/// <param name="_index"></param>
		/// <param name="_data"></param>
		public virtual void UpdateData(int _index, Data _data)
		{
			// Sets only these fields; visuals are left to overrides.
			mIndex = _index;
			mData = _data;
		}
	}
}

/*
 * Keeps two full-screen blocker objects, back and front, on a prefab that Setup loads from
 * Resources, instantiates and keeps across scene loads before calling Initialize, which hides
 * both. Open shows one layer and sets its Image color and Canvas sorting order when those
 * components are present. The shorter overloads default to black with the given alpha and to the
 * layer's sorting order from SortingOrder. Close hides one layer, and CloseAll hides both while
 * skipping unassigned references.
 */
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	// UI外のクリック判定をブロックできるようにする
	public class ClickBlocker : SingletonMonoBehaviour<ClickBlocker>
	{
		[SerializeField]
		GameObject screenBack;
		[SerializeField]
		GameObject screenFront;

		private bool initialized_ = false;
		public bool initialized
		{
			get { return initialized_; }
		}

		void Start()
		{
		}

		public void Initialize()
		{
			initialized_ = true;

			CloseAll();
		}

		void Update()
		{
		}

		public enum LayerId
		{
			Back,
			Front
		}

		public enum SortingOrder
		{
			Back = 98,
			Front = 101,
		}

		/// <summary>
		/// An unknown layer value gives null, so Open and Close then do nothing.
		/// </summary>
		private GameObject GetScreen( LayerId layerId )
		{
			switch( layerId )
			{
				case LayerId.Back:  return screenBack;  
				case LayerId.Front: return screenFront; 
			}

			return null;
		}

		/// <summary>
		/// Default sorting order for each layer; an unknown layer gives 0.
		/// </summary>
		private int GetSortingOrder( LayerId layerId )
		{
			switch( layerId )
			{
				case LayerId.Back:  return (int)SortingOrder.Back;  
				case LayerId.Front: return (int)SortingOrder.Front; 
			}

			return 0;
		}

		public void Open( LayerId layerId, Color color, int sortingOrder )
		{
			var gameObject = GetScreen( layerId );
			if(gameObject != null)
			{
				gameObject.SetActive(true);

				if( gameObject.TryGetComponent( out Image image ) )
				{
					image.color = color;
				}

				if( gameObject.TryGetComponent( out Canvas canvas ) )
				{
					canvas.sortingOrder = sortingOrder;
				}
			}
		}

		public void Open( LayerId layerId, float alpha = 0.0f )
		{
			// With the default alpha of 0, the screen is activated but drawn as fully transparent
			// black.
			Open( layerId, new Color( 0.0f, 0.0f, 0.0f, alpha ), GetSortingOrder( layerId ) );
		}

		public void Open( LayerId layerId, Color color )
		{
			Open( layerId, color, GetSortingOrder( layerId ) );
		}

		public void Close( LayerId layerId )
		{
			var gameObject = GetScreen( layerId );
			if(gameObject != null)
			{
				gameObject.SetActive(false);
			}
		}

		public void CloseAll()
		{
			foreach(var gameObject in new GameObject[]{ screenBack, screenFront } )
			{
				if( gameObject != null )
				{
					gameObject.SetActive(false);
				}
			}
		}

		// クリック判定をブロックするゲームオブジェクトを生成し、このスクリプトに初期化通知する
		public static bool Setup()
		{
			// Returns false when the prefab is not found or cannot be instantiated; Initialize is
			// reached through Instance only after the copy exists.
			var clickBlocker = Resources.Load<GameObject>("Prefab/Utility/ClickBlocker");
			if( clickBlocker != null )
			{
				var clickBlockerObject = GameObject.Instantiate( clickBlocker );
				if( clickBlockerObject != null )
				{
					GameObject.DontDestroyOnLoad( clickBlockerObject );
					ClickBlocker.Instance.Initialize();
					return true;
				}
			}

			return false;
		}
	}
}

/*
 * Stores point totals per sub key for one save-data key. The sub keys are set up in the Inspector
 * as definitions with captions and point limits. Runtime scores live in a dictionary keyed by sub
 * key, filled by SetCurrentSubKey or zeroed by InitializeSaveData. They are read back as one sum
 * (CurrentPoint) or as one caption/current/max row per configured sub key (ListSavedataElement).
 * The static ErrorCheckOverAll walks scene roots and reports empty or duplicate keys, bad sub keys
 * and GameObjects that carry two of these components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IwSdk.Common.Constant;

namespace IwSdk.Component.SaveData
{
    /// <summary>
    /// どんなデータを保存する際もこれを使います
    /// </summary>
    public class IW_SaveData : MonoBehaviour
    {
		/// <summary>
		/// Inspector definition of one sub key; in this class only subKey_, caption_ and maxPoint_
		/// are read.
		/// </summary>
		[System.Serializable]
		public class SubKeyData
		{
			[SerializeField] public string subKey_ = "";
			[SerializeField] public string caption_ = "";   // カテゴリーの説明
			[SerializeField] public int point_;				// サブキーのポイント数
			[SerializeField] public int maxCount_;			// 最大回数
			[SerializeField] public int minPoint_;			// 最小点数
			[SerializeField] public int maxPoint_;			// 最高点数
		}

		// 保存用データ
		public class SubKeyPoint
		{
			/// <summary>
			/// Runtime value for one sub key; SetCurrentSubKey replaces the whole object rather
			/// than editing these fields.
			/// </summary>
			public int point_;
			public int count_;

			public SubKeyPoint(int point, int count)
			{
				point_ = point;
				count_ = count;
			}
		}

		[SerializeField] string key_ = "";							// 固有キー
        [SerializeField] IW_SaveDataElementType type_;              // 計算タイプ
		[SerializeField] List<SubKeyData> subKeyData_ = new List<SubKeyData>();			// 各要素

		/// <summary>
		/// Runtime scores keyed by sub key name; it can also hold names that are not in
		/// subKeyData_, since SetCurrentSubKey accepts any non-null name.
		/// </summary>
		private Dictionary<string, SubKeyPoint> currentSubKey_ = new Dictionary<string, SubKeyPoint>();

		public string Key { get { return key_; } }

		// サブキーを探す
		public SubKeyData FindSubKey(string subName)
		{
			// First throws when no definition matches, and the catch turns that into null, so
			// callers must check for null; with repeated sub keys the earliest definition wins.
			try {
				return subKeyData_.Where(o => o.subKey_ == subName).First();
			} catch { return null; }
		}

		public IW_SaveDataElementType ElementType { get { return type_; } }

		public Dictionary<string, SubKeyPoint> CurrentSubKey { get { return currentSubKey_; } }

		//  現在の合計を求める
		public int CurrentPoint()
		{
			// Sums point_ over every dictionary entry, e.g. entries a=10 and b=5 give 15; an empty
			// dictionary gives 0.
			int ret = 0;
			foreach (var d in currentSubKey_.Values)
			{
				ret += d.point_;
			}
			return ret;
		}

		// 現在値をセットする
		public void SetCurrentSubKey(string subKey,int point,int count)
		{
			// A null key would throw in the dictionary, so it is ignored; an empty string is still
			// stored.
			if (subKey == null)
			{
				return;
			}

			// Either branch installs a fresh SubKeyPoint, so objects returned earlier by
			// FindCurrentSubKey keep their old values.
			if (currentSubKey_.ContainsKey(subKey))
			{
				currentSubKey_[subKey] = new SubKeyPoint(point, count);
			}
			else
			{
				currentSubKey_.Add(subKey, new SubKeyPoint(point, count));
			}
		}

		// 現在値を探す
		public SubKeyPoint FindCurrentSubKey(string subKey)
		{
			try
			{
				// Scans the entries for the key; when none matches, First throws and null is
				// returned instead.
				var work = currentSubKey_.Where(o => o.Key == subKey).First();
				return work.Value;
			}
			catch { return null; }
		}

		// 値を初期化する
		public void InitializeSaveData()
		{
			// currentSubKeyを初期化
			foreach (var d in subKeyData_)
			{
				// Creates or resets an entry with 0 points and count 0 for each configured sub
				// key; entries for other names are left in place.
				SetCurrentSubKey(d.subKey_, 0, 0);
			}
		}

		// 現在測定しているものをリスト化して返す
		public List<SaveDataElement> ListSavedataElement()
		{
			List<SaveDataElement> ret = new List<SaveDataElement>();

			// データの設定
			foreach (var d in subKeyData_)
			{
				string caption = d.caption_;
				int maxPoint = d.maxPoint_;

				// Sub keys with no runtime entry yet are shown with 0 points.
				int currentPoint = 0;
				var current = FindCurrentSubKey(d.subKey_);
				if (current != null)
				{
					currentPoint = current.point_;
				}
				// One row per configured sub key, in list order; the icon stays null here.
				ret.Add(new SaveDataElement(caption, currentPoint, maxPoint));
			}

			return ret;     // 返す
		}

		/// <summary>
		/// Display row holding a caption, current points, maximum points and an optional icon.
		/// </summary>
		public class SaveDataElement
		{
			public string caption_ = "";
			public int currentPoint_;
			public int maxPoint_;
			public Texture2D iconTexture_;

			public SaveDataElement()
			{
			}

			public SaveDataElement(string caption, int current, int maxPoint, Texture2D iconTex = null)
			{
				caption_ = caption;
				currentPoint_ = current;
				maxPoint_ = maxPoint;
				iconTexture_ = iconTex;
			}
		}

		// サブキー名が振り分けられてるかチェックを行う(空と被りがあるか)
		public bool CheckDupeOrEmptySubkey()
		{
			// Returns true at the first empty sub key or the first repeat, e.g. "a", "b", "a"
			// stops at the third entry; an empty list returns false.
			bool ret = false;

			// バッファ
			List<string> subkeys = new List<string>();
			foreach (var d in subKeyData_)
			{
				if (string.IsNullOrEmpty(d.subKey_))
				{
					ret = true;
					break;
				}

				if (subkeys.Contains(d.subKey_))
				{
					ret = true;
					break;
				}
				subkeys.Add(d.subKey_);
			}

			return ret;
		}

		// 同一のコンポーネントが複数ついているかどうかのチェック
		public bool CheckDupeComponent()
		{
			// Counts IW_SaveData components on this same GameObject, so each of two such
			// components reports itself.
			IW_SaveData[] ref_save_data = GetComponents<IW_SaveData>();
				
			return (ref_save_data.Length >= 2);
		}

		// ルートオブジェクトに対して
		public static void ErrorCheckOverAll(List<string> errorList, GameObject[] rootObjects)
		{
			// キーの登録記録用
			List<string> keys = new List<string>();

			// ルートのゲームオブジェクトループ
			foreach (var root in rootObjects)
			{
				// 自分以下のコンポーネントでIW_SaveDataを総当たり検索
				var current_list = root.GetComponentsInChildren<IW_SaveData>(true);
				// The search includes inactive children. Checks run in order and only the first
				// failure is reported per component. A key is recorded only after every check
				// passes, so later duplicates are compared only against components that passed.
				foreach (var current in current_list)
				{
					// 空チェック
					if (string.IsNullOrEmpty(current.Key))
					{
						errorList.Add($"キー名が入力されていないIW_SaveDataが存在します { root.name }");
						continue;
					}

					// 被りチェック
					if (keys.Contains(current.Key))
					{
						errorList.Add($"IW_SaveDataのキー名が被っています { current.Key } { root.name }");
						continue;
					}

					// サブキーチェック
					if (current.CheckDupeOrEmptySubkey())
					{
						errorList.Add($"IW_SaveDataのサブキー名が被っているか空です { current.Key } { root.name }");
						continue;
					}

					// 同一のコンポーネントチェック
					if (current.CheckDupeComponent())
					{
						errorList.Add($"IW_SaveDataが複数付いているGameObjectがあります { current.Key } { root.name }");
						continue;
					}

					keys.Add(current.Key);
				}
			}
		}
	}
}

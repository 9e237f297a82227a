/*
 * Defines a ranking from an Inspector-set key, a list of save data, display rows and images and
 * sprites for its menu. Each display row sums chosen sub keys of one IW_SaveData. Refresh
 * recomputes the cached maximum and current totals of the rows, and it is the only place those
 * totals change. Received ranking entries are kept in two lists, one with character IDs and one
 * for display without them. A countdown timer throttles web access: StartRestrictTimer arms it,
 * Update counts it down each frame, and IsUpdateOK reports when it reaches zero. ErrorCheckOverAll
 * validates ranking keys across scene roots.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// ランキングクラス
namespace IwSdk.Component.SaveData
{
	public class IW_SaveRanking : MonoBehaviour
	{
		// 描画用データ
		[System.Serializable]
		public class DisplayData
		{
			[SerializeField] public string caption_ = "";               // 描画用キャプション
			[SerializeField] public string[] targetSubKey_ = new string[0];		// データのサブキー
			[SerializeField] public IW_SaveData targetData_;                    // 表示対象のデータ
			[SerializeField] public Texture2D iconTexture_;                     // 表示アイコン

			/// <summary>
			/// Zero until Refresh runs, then the sum of maxPoint_ over the listed sub keys found in
			/// targetData_.
			/// </summary>
			public int CalculatedMaxPoint { get; private set; }     // リアルタイムで変更された最大値
			public int CalculatedCurrentPoint { get; private set; } // リアルタイムで変更された現在値

			// リフレッシュ
			public void Refresh()
			{
				// 現在の値を確認
				if (targetData_ == null || targetSubKey_ == null || targetSubKey_.Length == 0)
				{
					// With a missing target or no sub keys, the previously calculated values are
					// kept unchanged.
					Debug.LogError("ランキングデータに不備があります");
					return;
				}

				// 最大値を算出
				int work_value = 0;
				// Sub keys with no definition are skipped, e.g. "a" (max 100) plus an unknown "x"
				// give 100.
				foreach (var d in targetSubKey_)
				{
					var work_subkey = targetData_.FindSubKey(d);
					if (work_subkey != null)
					{
						work_value += work_subkey.maxPoint_;
					}
				}
				CalculatedMaxPoint = work_value;

				// 現在値を算出
				work_value = 0;
				// Current points come from the runtime entries of targetData_, and sub keys
				// without an entry add nothing, e.g. a=30 with b missing gives 30.
				foreach (var d in targetSubKey_)
				{
					var work_subkey = targetData_.FindCurrentSubKey(d);
					if (work_subkey != null)
					{
						work_value += work_subkey.point_;
					}
				}
				CalculatedCurrentPoint = work_value;
			}
		}

		[SerializeField] string rankingKey_ = "";
		[SerializeField] List<IW_SaveData> saveData_ = new List<IW_SaveData>();
		[SerializeField] string menuTitle_ = "";
		[SerializeField] List<DisplayData> displayData_ = new List<DisplayData>();
		/// <summary>
		/// Seconds to wait between web fetches; StartRestrictTimer replaces zero or a negative
		/// value with WEBINTERVAL_DEFAULT.
		/// </summary>
		[SerializeField] float webInterval_;				// ウェブからの取得規制時間
		private const float WEBINTERVAL_DEFAULT = 10f;      // デフォルトの規制時間
		/// <summary>
		/// Starts at 0, so IsUpdateOK is true until StartRestrictTimer is first called.
		/// </summary>
		private float intervalTimer_;						// アクセス規制タイマー
		[SerializeField] Texture2D bannerImage_;			// バナー画像
		[SerializeField] Texture2D ruleImage_;				// ルール画像
		[SerializeField] Sprite background_;				// 背景
		[SerializeField] Sprite buttonNormal_;				// ボタンノーマル
		[SerializeField] Sprite buttonHighlighted_;			// ボタンハイライト
		[SerializeField] Sprite buttonPressed_;				// ボタンプレス
		[SerializeField] Sprite buttonDisabled_;			// ボタンdisabled

		public string RankingKey { get { return rankingKey_; } }
		public List<IW_SaveData> GetSaveData() { return saveData_; }	// セーブデータを取得する
        public float WebInterval { get { return webInterval_; } }
		public bool IsUpdateOK() { return intervalTimer_ <= 0f; }		// wwwアクセスが可能かどうか

		public string MenuTitle { get { return menuTitle_; } }
		public List<DisplayData> GetDisplayData() { return displayData_; }  // 表示用データ

		// 再計算
		public void Refresh(IW_SaveData refSaveData)
		{
			// 引数にnullが入った場合は全部更新する
			if (refSaveData == null)
			{
				// A null argument refreshes every non-null row.
				foreach (var d in displayData_)
				{
					if (d != null)
					{
						d.Refresh();
					}
				}
			}else
			{
				// ターゲットのみ更新
				foreach (var d in displayData_)
				{
					// Otherwise only rows whose target is the given IW_SaveData, compared by
					// reference, are recomputed.
					if (d != null && d.targetData_ == refSaveData)
					{
						d.Refresh();
					}
				}
			}
        }

		public Texture2D BannerImage { get { return bannerImage_; } }		// バナー画像取得
		public Texture2D RuleImage { get { return ruleImage_; } }			// ルール画像取得
		public Sprite BackGround { get { return background_; } }			// 背景
		public Sprite ButtonNormal { get { return buttonNormal_; } }		// ボタンノーマル
		public Sprite ButtonHighlighted { get { return buttonHighlighted_; } }  // ボタンハイライト
		public Sprite ButtonPressed { get { return buttonPressed_; } }		// ボタンプレス
		public Sprite ButtonDisabled { get { return buttonDisabled_; } }	// ボタンdisabled

		void Update()
		{
			// 時間減算
			if (intervalTimer_ > 0f)
			{
				// Counts down by frame time and may end slightly below zero, which IsUpdateOK
				// still treats as ready.
				intervalTimer_ -= Time.deltaTime;
			}
		}

        /// <summary>
        /// One ranking entry with a name, points, rank and a character ID string.
        /// </summary>
        public class Ranking
        {
            public string name_;
            public int point_;
			public int rank_;
            public string characterUuid_;

			public Ranking(string nm,int pt,int rk,string uuid)
			{
				name_ = nm;
				point_ = pt;
				rank_ = rk;
				characterUuid_ = uuid;
			}
        }

		// 自分のランキングデータ
		private Ranking selfRank_;
		public Ranking SelfRanking { get { return selfRank_; } set { selfRank_ = value; } }

		// OKタイマーをセットする
        public void StartRestrictTimer()
        {
            // Example: webInterval_ 3 gives a 3-second wait, while 0 or -1 gives 10 seconds.
            intervalTimer_ = webInterval_;
            if (webInterval_ <= 0f)
            {
                intervalTimer_ = WEBINTERVAL_DEFAULT;
            }
        }

		// ランキングデータ
		List<Ranking> rankings_ = new List<Ranking>();		// オフライン時、取得したランキングデータ
		/// <summary>
		/// Display entries; entries added through AddRankingElement carry an empty character ID
		/// here.
		/// </summary>
		List<Ranking> rtRankings_ = new List<Ranking>();	// 表示用のランキング

		// 取得したランキングを取得する
		public List<Ranking> GetRanking() { return rankings_; }
		/// <summary>
		/// The lists themselves are returned, so callers see and can change the live contents.
		/// </summary>
		public List<Ranking> GetRtRanking() { return rtRankings_; }

		// ランキングをクリアする
		public void ClearRanking()
		{
			// Clears both lists; ClearRtRanking clears only the display list.
			rankings_.Clear();
			rtRankings_.Clear();
		}

		// 受け取ったランキングをセットする
		public void AddRankingElement(string nm,int point,int rank,string uuid)
		{
			// Each list gets its own Ranking object, so changing one does not change the other.
			rankings_.Add(new Ranking(nm,point,rank,uuid));
			rtRankings_.Add(new Ranking(nm, point, rank, ""));
		}

		// 表示用のランキングをクリアする
		public void ClearRtRanking()
		{
			rtRankings_.Clear();
		}

		// 表示用のランキングを追加する
		public void AddRtRankingElement(string nm, int point, int rank)
		{
			// Adds only to the display list and leaves rankings_ untouched.
			rtRankings_.Add(new Ranking(nm, point, rank, ""));
		}

		// 同一のコンポーネントが複数ついているかどうかのチェック
		public bool CheckDupeComponent()
		{
			// Counts IW_SaveRanking components on this same GameObject, so each of two such
			// components reports itself.
			IW_SaveRanking[] ref_ranking_data = GetComponents<IW_SaveRanking>();

			return (ref_ranking_data.Length >= 2);
		}

		// ルートオブジェクトに対して
		public static void ErrorCheckOverAll(List<string> errorList, GameObject[] rootObjects)
		{
			// ランキングキーの登録記録用
			List<string> keys = new List<string>();

			// ルートのゲームオブジェクトループ
			foreach (var root in rootObjects)
			{
				// 自分以下のコンポーネントでIW_SaveRankingを総当たり検索
				var current_list = root.GetComponentsInChildren<IW_SaveRanking>(true);
				// Uses the same check order as IW_SaveData, without the sub key check; inactive
				// children are included, and a key is recorded only after a component passes every
				// check.
				foreach (var current in current_list)
				{
					// 空チェック
					if (string.IsNullOrEmpty(current.RankingKey))
					{
						errorList.Add($"キー名が入力されていないIW_SaveRankingが存在します { root.name }");
						continue;
					}

					// 被りチェック
					if (keys.Contains(current.RankingKey))
					{
						errorList.Add($"IW_SaveRankingのキー名が被っています { current.RankingKey } { root.name }");
						continue;
					}

					// 同一のコンポーネントチェック
					if (current.CheckDupeComponent())
					{
						errorList.Add($"IW_SaveRankingが複数付いているGameObjectがあります { current.RankingKey } { root.name }");
						continue;
					}

					keys.Add(current.RankingKey);
				}
			}
		}
	}
}

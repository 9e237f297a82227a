/*
 * Maps the summed points of a referenced IW_SaveRanking to an unlock level and its text.
 * GetRankingPointCondition adds up the cached totals of the ranking's display rows.
 * GetRankingLevel turns that total into an index into unlockInformation_ under one of two rules,
 * and GetUnlockString returns the string of that entry. Values are only as current as the
 * ranking's last Refresh, and a level of -1 means locked or not computable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IwSdk.Common.Constant;

namespace IwSdk.Component.SaveData
{
    public class IW_SaveUnlock : MonoBehaviour
    {
		[SerializeField] IW_SaveRanking rankingData_;       // 参照するランキング
		[SerializeField] UnlockInformationType unlockType_ = UnlockInformationType.OLD;     // 解除方法(定額 or 段階を指定してください)
        [SerializeField] int unlockBasePoint_;				// 解除条件基準点(定額の場合はこの値で解除の正否が変わります)
		[SerializeField] List<UnlockInformation> unlockInformation_ = new List<UnlockInformation>();	// 解除条件

        public IW_SaveRanking ReferenceRanking { get { return rankingData_; } }

		// 解除文字列の取得
		public bool GetUnlockString(out string str,out int totalValue,out int maxValue)
		{
			// str stays "Error" and the result stays false whenever no level in range is found.
			str = "Error";
			totalValue = 0;
			maxValue = 0;
			bool ret = false;

			// ここでランキングを取得できない場合、解除を失敗する
			if (rankingData_ == null)
            {
				return false;
			}

            // 現在の合計値を取得する
            GetCurrentPoint(out totalValue, out maxValue);

			// ランキングのレベル取得
			int ranking_level = GetRankingLevel();
						
			// 正しい値を返す
			if (unlockInformation_ != null && unlockInformation_.Count > 0 && 0<= ranking_level && ranking_level < unlockInformation_.Count)
            {
				// The totals were already filled above, so callers get them even when the level is
				// -1 and false is returned.
				str = unlockInformation_[ranking_level].unlockString_;
				ret = true;
			}
			return ret;
        }

		public int GetUnlockLevel()
        {
			return GetRankingLevel();
        }

		// 現在合計値を取得する
        public bool GetCurrentPoint(out int totalValue, out int maxValue)
        {
			totalValue = 0;
			maxValue = 0;
			return GetRankingPointCondition(out totalValue,out maxValue);
        }

		// ランキングのレベルを判断する or 定額判定をおこなう
		public int GetRankingLevel()
		{
			// -1 is returned when there are no entries, when the point sum fails, or when no rule
			// matches.
			int ret = -1;

			// ランキングの計算に失敗している場合などはLockをかける
			if (unlockInformation_ == null || unlockInformation_.Count == 0)
            {
				return ret;
			}

			// 値の取得
			int total = 0, max = 0;
			if (!GetRankingPointCondition(out total, out max))
            {
				return ret;
			}

			// 判定タイプの種類で分岐
			switch (unlockType_)
            {
				// Example for OLD with maximums 100, 200, 300 and a base of 50: total 40 gives -1,
				// 60 gives 0, 150 gives 1 and 350 gives 2.
				case UnlockInformationType.OLD:

					// 基準値を上回っているかどうか
					if (total < unlockBasePoint_ )
                    {
						ret = -1;
                    }else
                    {
						// 一番大きな対象値と同じかそれ以上か
						if (total >= unlockInformation_[unlockInformation_.Count - 1].maximum_)
                        {
							ret = unlockInformation_.Count - 1;
						}else
                        {
							// 昇順で作られている前提の処理
							for (int i = 0; i < unlockInformation_.Count; i++ )
                            {
								// Picks the first entry whose maximum is above the total, which
								// gives the intended level only if the maximums ascend.
								if (total < unlockInformation_[i].maximum_)
                                {
									ret = i;
									break;
                                }
                            }
						}
                    }

					break;
				// Example for Sequence with maximums 100, 200, 300: total 50 gives -1, 150 gives 0
				// and 300 gives 2, because the highest index whose maximum is reached wins.
				case UnlockInformationType.Sequence:

					// 降順で処理を行い、基準値を超えていた場合、その対象値を上回っていたら出力する
					for (int i = unlockInformation_.Count - 1; i >=0; i--)
                    {
						var info = unlockInformation_[i];
						if (total >= info.maximum_)
                        {
							ret = i;
							break;
                        }
                    }

					break;
			}

			return ret;
		}

		// ランキングの解除条件を取得する
		private bool GetRankingPointCondition(out int totalValue, out int maxValue)
        {
			bool ret = true;

			// 初期値
			totalValue = 0;
			maxValue = 0;

			// ランキング情報が入っていない場合はエラー
			if (rankingData_ == null)
            {
				return false;
            }

			// ランキングのDisplayDataが入っていない場合はエラー
			var work_displayData = rankingData_.GetDisplayData();
			if (work_displayData == null || work_displayData.Count == 0)
			{
				return false;
			}

			// 全ての結果を振り分ける
			foreach (var d in work_displayData)
			{
				// Calculated values stay zero until each row's Refresh runs, so an unrefreshed
				// ranking sums to 0 and still returns true.
				maxValue += d.CalculatedMaxPoint;		// 最大値を足す
				totalValue += d.CalculatedCurrentPoint;	// 現在値を足す
			}

			return ret;
		}

		[System.Serializable]
		public class UnlockInformation
		{
			/// <summary>
			/// Threshold points for this level; GetRankingLevel compares the total against it under
			/// the OLD or Sequence rule.
			/// </summary>
			[SerializeField] public int maximum_;							// 判定するポイント
			[SerializeField] public string unlockString_ = "";				// 判定後表示する文字列
		}

		// 判断タイプ
		public enum UnlockInformationType
        {
			OLD,        // 基準値以下は解除しない
			Sequence,	// レベル段階(recollectionで取り扱ってるタイプ)
        }
    }
}

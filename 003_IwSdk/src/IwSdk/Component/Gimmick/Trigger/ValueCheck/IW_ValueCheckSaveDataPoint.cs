/*
 * Integer check polled for changes. It takes its value either from a ranking, as the summed points
 * or one caption's points, or, when no ranking is set, from a save-data sub key's count or point.
 * The value goes into targetInteger_ and is compared with oldInteger_; the method reports a
 * change, or always true when always_ is set.
 */
using UnityEngine;

using IwSdk.Component.SaveData;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
	public class IW_ValueCheckSaveDataPoint : IW_ValueCheckInteger
	{
		[SerializeField]
		private string subKeyName_ = "";

		[SerializeField]
		private IW_SaveData saveData_;

		public IW_SaveData SaveData => saveData_;
		public string SubKeyName => subKeyName_;

		[SerializeField]
		private bool isCheckCount_;

		[SerializeField]
		private string rankingCaption_ = "";

		[SerializeField]
		private IW_SaveRanking saveRanking_;

		public override bool PollingCheck()
		{
			var dirty = false;

			if (saveRanking_ != null)
			{
				var rankingPoint = 0;
				var datas = saveRanking_.GetDisplayData();
				foreach (var d in datas)
				{
					// An empty caption sums every entry; otherwise only the first matching entry
					// counts. For example, A = 10 and B = 5 give 15 with no caption, 5 for caption
					// "B", and 0 when nothing matches.
					if (string.IsNullOrEmpty(rankingCaption_))
					{
						rankingPoint += d.CalculatedCurrentPoint;
					}
					else
					{
						if (rankingCaption_ == d.caption_)
						{
							rankingPoint += d.CalculatedCurrentPoint;
							break;
						}
					}
				}

				targetInteger_ = rankingPoint;

				if (targetInteger_ != oldInteger_)
				{
					dirty = true;
				}

				oldInteger_ = targetInteger_;
			}
			else
			{
				// Save data is read only when no ranking is set. A missing sub key leaves
				// targetInteger_ unchanged and reports no change.
				if (saveData_ != null)
				{
					if (saveData_.CurrentSubKey.TryGetValue(subKeyName_, out var point))
					{
						if (isCheckCount_)
						{
							targetInteger_ = point.count_;
						}
						else
						{
							targetInteger_ = point.point_;
						}

						if (targetInteger_ != oldInteger_)
						{
							dirty = true;
						}

						oldInteger_ = targetInteger_;
					}
				}
			}

			if (!always_)
			{
				return dirty;
			}

			return true;
		}
	}
}

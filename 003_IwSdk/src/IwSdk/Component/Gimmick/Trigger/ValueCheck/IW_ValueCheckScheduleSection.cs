/*
 * Reads the current section of an OnSchedule trigger on the same GameObject into targetInteger_.
 * It returns false when no such trigger is present; otherwise it reports a change, or always true
 * when always_ is set.
 */
namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
	public class IW_ValueCheckScheduleSection : IW_ValueCheckInteger
	{
		public override bool PollingCheck()
		{
			if (!TryGetComponent(out IW_GimmickTrigger_OnSchedule schedule))
			{
				return false;
			}

			var dirty = false;

			targetInteger_ = schedule.CurrentSection;

			if (targetInteger_ != oldInteger_)
			{
				dirty = true;
			}

			oldInteger_ = targetInteger_;

			if (!always_)
			{
				return dirty;
			}

			return true;

		}
	}
}

/*
 * Save-data update action: the inspector sets a sub key, a fail flag, the owning IW_SaveData, an
 * element-type command and a point delta. Other code reads them through read-only properties, and
 * no member here changes them after load.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.SaveData;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SaveDataUpdate
	//
	//  @brief       ギミックアクション群の「セーブデータ更新」操作コンポーネント
	//				　参加者のセーブデータへの影響を及ぼす操作を行う

	public class IW_GimmickAction_SaveDataUpdate : IW_GimmickActionCluster
	{
		[SerializeField] string							subKey_ = "";
		[SerializeField] bool							isFail_ = false;
		[SerializeField] IW_SaveData					saveData_ = null;		// 所属元セーブデータ
		/// <summary>
		/// This field has no initializer, so it holds the enum's zero value until set in the
		/// inspector.
		/// </summary>
		[SerializeField] IW_SaveDataElementType			command_;
		[SerializeField] int							point_ = 0;				// 増減値

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public string SubKey {
			get { return subKey_; }
		}
		public bool IsFail {
			get { return isFail_; }
		}
		public IW_SaveDataElementType Command {
			get { return command_; }
		}
		public int Point {
			get { return point_; }
		}
		public IW_SaveData SaveData {
			get { return saveData_; }
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SaveDataUpdate;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}

/*
 * Ranking gimmick action that stores a ranking mode and references to an IW_SaveRanking and an
 * IW_SaveUnlock. Callers read the mode and the ranking through accessors. MakeUnlockString
 * forwards to the unlock reference when one is set.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Component.SaveData;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SaveDataRanking
	//
	//  @brief       ギミックアクション群の「ランキング」操作コンポーネント

	public class IW_GimmickAction_SaveDataRanking : IW_GimmickActionCluster
	{
		/// <summary>
		/// The aliases share values with the first three members: Myself is 0, Get is 1 and Update
		/// is 2. So Get equals MakeRanking and Update equals GetRanking, whatever their names
		/// suggest.
		/// </summary>
		public enum RankingType
		{
			MySelf,				// 自身のランキングを表示
			MakeRanking,		// 引数で指定されたuserのランキングを生成・取得
			GetRanking,			// 指定メインコードのランキングデータを取得
			// The same values under the names the app uses.
			Myself = MySelf, Get = MakeRanking, Update = GetRanking,
		}

		//メンバ変数
		[SerializeField] RankingType		rankType_ = RankingType.MySelf;
		[SerializeField] IW_SaveRanking		saveRanking_ = null;
		[SerializeField] IW_SaveUnlock		unlockReference_ = null;

		//-------------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------------
		public RankingType RankType {
			get { return rankType_; }
		}

		//アクセサ類
		public IW_SaveRanking GetSaveDataRanking() { return saveRanking_; }
		/// <summary>
		/// All three outputs are reset first, so with no unlock reference the caller gets an empty
		/// string, 0, 0 and false. Otherwise the result and the outputs come from GetUnlockString.
		/// </summary>
		public bool MakeUnlockString( out string str, out int totalVal, out int maxVal )
		{
			str = "";
			totalVal = 0;
			maxVal = 0;

			if ( unlockReference_ == null ) {
				return false;
			}

			return unlockReference_.GetUnlockString( out str, out totalVal, out maxVal );
		}

		//-------------------------------------------------------------------
		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.SaveDataRanking;
		}
		protected override void OnReset()
		{
			base.OnReset();
		}
	}
}

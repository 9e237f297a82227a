//! アカウントグレード
/*!
* @~japanese
* @brief アカウントのグレード値を識別する用のenum
* @~english
* @brief enum to identify the grade of an account.
* @~
*/

namespace IwSdk.Common.Constant
{
	public enum IW_AccountGrade
	{
		/// <summary>
		/// INVALID is negative so that it cannot be confused with a real grade.
		/// </summary>
		INVALID = -1,

		//!< ゲストユーザーグレード値
		GUEST = 0,
		//!<  エホバグレード値
		MASTER = 99999,
	}
}

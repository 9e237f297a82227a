//! アカウントの権限種類
/*!
* @~japanese
* @brief 汎用権限以上のアカウントの種類
* @warning 追加した場合はその分をIW_GimmmickAction.csのUSER_AUTHORITY_NUMに加算をしてください。
* @~english
* @brief The type of account with authority over the general authority
* @warning If you add it, add that amount to USER_AUTHORITY_NUM in IW_GimmmickAction.cs
* @~
*/

namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Guest, Host and Exhibitor are single bits and can be combined. General is 1 and does not
	/// overlap those bits.
	/// </summary>
	public enum IW_AuthorityType
	{
		// Developer専用
		Nothing = 0,

		// 規定の権限ではない汎用的な権限
		General,

		// ゲスト権限
		Guest = 1 << 1,

		// ホスト権限
		Host = 1 << 2,

		// 展示権限
		Exhibitor = 1 << 3,

		// The same authorities under the names the app uses, then the app's own roles as further bits.
		NONE = Nothing, INVISIBLE = Nothing, PLAYER = General, GENERAL = General, GUEST = Guest, AUTHORITY_TYPE_GUEST = Guest,
		OWNER = Host, IW_ROOM_OWNER = Host, AUTHORITY_TYPE_HOST = Host, STAFF = Exhibitor, Cast = Exhibitor,
		MANAGER = 1 << 4, SUMMERFES_ADMIN = 1 << 5, MODERATOR = 1 << 6, Delta_Delegator = 1 << 7, Speaker = 1 << 8, Observer = 1 << 9, Root = 1 << 10,
	}
}

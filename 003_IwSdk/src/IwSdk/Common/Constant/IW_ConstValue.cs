//! 定数集
/*!
*! システムで使われる数値の集合
*!
*/

namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Str_UserID_Max fixes the 64-byte hash field that IW_BinaryConstant.TreatVtVRMDownloadByte
	/// reads and counts in its header size, so changing it changes how downloaded VRM binaries are
	/// split.
	/// </summary>
	public class IW_ConstValue
	{
		//! ユーザーのサムネ画像横幅
		public const int THUMBNAIL_Avatar_Width = 258;
		//! ユーザーのサムネ画像縦幅
		public const int THUMBNAIL_Avatar_Height = 310;

		//! ワールドのサムネ画像横幅
		public const int THUMBNAIL_World_Width = 414;
		//! ワールドのサムネ画像縦幅
		public const int THUMBNAIL_World_Height = 314;

		//! userId最大文字数
		public const int Str_UserID_Max = 64;

		//! setURL最大文字数
		public const int Str_SetURL_Max = 256;

		//! PRESENCE_POINT最大配列要素数
		public const int PRESENCE_POINT_MAX = 10;

		//! presentTargetUserId最大文字数
		public const int PresentTargetUserId_Max = 64;
	}
}

/*
 * Text action that holds a target TextMesh, a text, an auto-sentence flag and a constant buffer
 * size of 200. It also has two static helpers that measure and cut strings by UTF-8 byte count.
 */
using UnityEngine;

using IwSdk.Component.Gimmick.Base;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
	//+-------------------------------------------------------------------
	//
	//  @class       IW_GimmickAction_SetText
	//
	//  @brief       ギミックアクション群の「テキスト表示」操作コンポーネント
	//				　POPUPで指定した文章を表示する

	public class IW_GimmickAction_SetText : IW_GimmickActionCluster
	{
		[SerializeField]	public TextMesh		targetText_ = null;
		[SerializeField]	public string		text_;
		[ SerializeField ]	public bool			makeAutoSentence_ = false;

		public const int	TEXT_BUFFER_SIZE = 200;

		public override IW_GimmickActionType GetActionType() { return IW_GimmickActionType.SetText; }

		protected override void OnReset()
		{
			base.OnReset();
		}
		//=============================================================================
		//	文字列切り詰め
		//=============================================================================
		public static string StringCutAsUTF8( string str, int maxByte )
		{
			// Adds characters one at a time while the running UTF-8 byte total stays within
			// maxByte, and stops at the first character that would go over. For example, "aあb"
			// with maxByte 3 keeps only "a", because あ takes 3 bytes and would bring the total to
			// 4. str must not be null.
			string result = "";
			int totalLength = 0;

			for ( int i=0 ; i < str.Length ; ++i ) {
				char ch = str[i];
				char[] chs = { ch };
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes( chs );
				totalLength += bytes.Length;
				if ( totalLength > maxByte ) {
					break;
				}
				result += ch;
			}

			return result;
		}
		//=============================================================================
		//	文字列サイズ取得
		//=============================================================================
		public static int GetStringLengthAsUTF8( string str )
		{
			// Counts bytes, not characters: "aあ" gives 4.
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes( str );
			return bytes.Length;
		}
	}
}

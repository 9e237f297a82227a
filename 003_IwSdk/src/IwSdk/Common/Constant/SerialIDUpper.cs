using UnityEngine;

//! シリアルIDの作成
/*!
*! シリアルIDの上位値
*!
*/

namespace IwSdk.Common.Constant
{
	//! シリアルIDの上位値
	public enum SerialIdUpper
	{
		/// <summary>
		/// These are shifted into the upper 16 bits by MakeSerialId.
		/// </summary>
		None = 0,
		RideOn = 1,//! 登っているギミックID
		SingleSound = 2,//!　サウンドパスを固定しているギミックID
	};
}

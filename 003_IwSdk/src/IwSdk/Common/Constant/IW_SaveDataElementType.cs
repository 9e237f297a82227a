namespace IwSdk.Common.Constant
{
	/// <summary>WORLDSAVEの分類</summary>
	public enum IW_SaveDataElementType
	{
		/// <summary>
		/// Values are implicit; keep the order.
		/// </summary>
		None = 0,               // 順位計算用のデータは不正
		Add,                    // 加算
		Replace,                // 先勝ち(同value値続行)
		OverrideHigher,         // より高い得点なら加算
		Sub,                    // 減算
		Count,                  // 参加回数カウント
		// Further values the app uses.
		Clear, Fail,
	}
}

namespace IwSdk.Common.Constant
{
	/// <summary>もっているハンド</summary>
	public enum HandType{
		/// <summary>
		/// None is -1, so Left is 0 and Right is 1, and these can be used as indices below Max.
		/// </summary>
		None = -1,//持っていない
		Left,//左手
		Right,//右手
		Max,
		// The same values under the names the app uses.
		LEFT = Left, RIGHT = Right,
	}
}

namespace IwSdk.Common.Constant
{
	/// <summary>カテゴリ識別子</summary>
	public enum CategoryId
	{
		///<summary>ワールド</summary>
		World = 0,
		///<summary>アバター</summary>
		Avatar = 1,
		///<summary>アイテム</summary>
		Item = 2,
		// The same values under the names the app uses.
		WORLD = World, AVATAR = Avatar, ITEM = Item,
	}
}

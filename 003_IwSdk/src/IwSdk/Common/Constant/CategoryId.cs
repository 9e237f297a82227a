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
		Item = 2
	}
}

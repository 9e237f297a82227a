namespace NORMEREL.ReuseScroll
{
	/// <summary>
	/// VariableScrollCell.cs中で取り扱うデータのクラス
	/// </summary>
	public class VariableScrollData
	{
		// セルの長さ
		public float size { get; set; }
	}
}

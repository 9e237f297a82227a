using UnityEngine.Assertions;

namespace NORMEREL.ReuseScroll
{
	/// <summary>
	/// データ
	/// 適切な機能が無いため自分で実装しました
	/// </summary>
	public abstract class GridScrollData
	{

	}
}

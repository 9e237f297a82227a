using UnityEngine;

namespace Delta.Ui.World
{
	/// 数値と文言の対応表
	[CreateAssetMenu(menuName = "Frontier/Create CastStyleTable", fileName = "CastStyleTable")]
	public class CastStyleTable : ScriptableObject
	{
		/// 列挙
		public CastStyleString[] table;
	}

	/// 数値と文言の対応
	[System.Serializable]
	public class CastStyleString
	{
		/// 列挙番号
		public int styleId;
		/// 出力する文言
		public string styleStr;
	}
}

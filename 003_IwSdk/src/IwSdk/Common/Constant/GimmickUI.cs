namespace IwSdk.Common.Constant
{
	/// <summary>ギミック内で使用するUIの識別子</summary>
	public enum GimmickUI
	{
		///<summary>ライブ配信オペレータUI</summary>
		LiveOperatorUI = 0,
		///<summary>最大値</summary>
		Max,
		// The same UI under the names the app uses.
		LiveFloor = LiveOperatorUI, OperationOBS = LiveOperatorUI,
	}
}

namespace IwSdk.Common.Constant
{
	/// <summary>プラットフォーム識別子</summary>
	public enum PlatformId
	{
		/// <summary>
		/// These are sequential ids, not bits; 5 is VIVEPORT, named below, and Max is 7.
		/// </summary>
		None = 0,
		///<summary>Windows</summary>
		Windows = 1,
		///<summary>Mac</summary>
		mac = 2,
		///<summary>Android</summary>
		Android = 3,
		///<summary>iOS</summary>
		iOS = 4,
		///<summary>WebGL</summary>
		WebGL = 6,
		///<summary>プラットフォーム識別子最大</summary>
		Max = 7,
		PlatformBegin = None, Last = Max, VIVEPORT = 5,
	}
}

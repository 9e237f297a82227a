namespace IwSdk.Common.Constant
{
	/// <summary>プラットフォーム識別子</summary>
	public enum PlatformGimmickId
	{
		/// <summary>
		/// Each platform is a single bit, so several can be combined as a mask.
		/// </summary>
		None     = 0,
		Windows	 = 1,
		mac      = 2,
		Android	 = 4,
		iOS		 = 8,
		Vive	 = 16,
		Oculus	 = 32,
		WebGL	 = 64,
		// The same values under the names the app uses.
		Desktop = Windows | mac, Vr = Vive | Oculus,
	}
}

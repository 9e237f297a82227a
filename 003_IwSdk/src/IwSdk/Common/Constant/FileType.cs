namespace IwSdk.Common.Constant
{
	/// <summary>
	/// These numeric values may be stored, so do not reorder them.
	/// </summary>
	public enum FileType
	{
		//! つかわないかもしれん
		UnityBundle = 0,
		//! おれおれ形式
		IWBundle,
		//! 暗号化されたVRM
		CryptVRM,
		//! 通常VRM
		NormalVRM,
		//! チャンク化されたUnityバンドル
		ChunkedUnityBundle,
		// The same values under the names the app uses.
		UNITY = UnityBundle, VIRTUALET = IWBundle, LZ4CHUNK = ChunkedUnityBundle,
	}
}

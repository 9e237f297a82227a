namespace IwSdk.Common.Constant
{
	/// <summary>The identifier of the server related to the gimmick</summary>
	public enum IW_Gimmick_ServerType
	{
		/// <summary>
		/// Zero means no server.
		/// </summary>
		None = 0,
		///<summary>pdf</summary>
		PDF = 1,
		///<summary>thumbnail</summary>
		Thumbnail = 2,
	}
}

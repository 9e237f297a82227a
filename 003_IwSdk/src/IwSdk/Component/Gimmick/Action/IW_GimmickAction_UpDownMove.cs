namespace IwSdk.Component.Gimmick.Action
{
	/// <summary>
	/// Move action the app imports by name; it carries no settings of its own yet.
	/// </summary>
	public class IW_GimmickAction_UpDownMove : IW_GimmickActionCluster
	{
	}
}

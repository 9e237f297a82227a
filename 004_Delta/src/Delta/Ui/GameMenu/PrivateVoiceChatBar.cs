/*
 * Private voice chat notice whose button asks PrivateVoiceChatManager to leave the chat.
 */
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
	public class PrivateVoiceChatBar : PrivateInfoMenuBase
	{
		public override void ButtonAction()
		{
			SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendLeave();
		}
	}
}

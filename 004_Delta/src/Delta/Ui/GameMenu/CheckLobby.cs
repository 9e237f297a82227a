/*
 * Confirmation popup whose Check plays the OK sound and closes the popup, then runs MainScene's
 * DefaultInitialize after the close animation.
 */
using Delta.Core.Utility;
using Delta.Sound;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class CheckLobby : PopupBase
	{
		public void Check()
		{
			IWAudioManager.Instance.PlaySound("se_common_ok");
			afterCloseAnimationCallback = new System.Action(SingletonMonoBehaviour<MainScene>.Instance.DefaultInitialize);
			Close();
		}
	}
}

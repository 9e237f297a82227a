/*
 * Detail popup that shows every listed AvatarInfo field as one name:value line and runs an
 * optional callback when closed.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Sound;
using Delta.Ui.Common;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// アバター詳細
	/// </summary>
	public class PopupDetailAvatar : PopupBase
	{
		[SerializeField] private Text bodyText;

		private Action endCallback;

		public void Initialize(AvatarInfo info, Action endFunc = null)
		{
			endCallback = endFunc;
			string body = string.Empty;

			// A null info leaves the text empty instead of failing; each field ends with a
			// newline, so the text ends with one too.
			if (info != null)
			{
				body += $"binaryId:{info.binaryId}\n";
				body += $"characterId:{info.characterId}\n";
				body += $"binaryCode:{info.binaryCode}\n";
				body += $"binaryVersion:{info.binaryVersion}\n";
				body += $"binaryName:{info.binaryName}\n";
				body += $"binaryProfile:{info.binaryProfile}\n";
				body += $"binaryHash:{info.binaryHash}\n";
				body += $"binaryPath:{info.binaryPath}\n";

				body += $"publicGrade:{info.publicGrade}\n";
				body += $"publicStarted:{info.publicStarted}\n";
				body += $"publicEnded:{info.publicEnded}\n";

				body += $"tradePrice:{info.tradePrice}\n";
				body += $"tradeStarted:{info.tradeStarted}\n";
				body += $"tradeEnded:{info.tradeEnded}\n";

				body += $"created:{info.created}\n";
				body += $"modified:{info.modified}\n";
			}

			this.bodyText.text = body;
		}

		public void CloseDetail()
		{
			// Plays the cancel sound, then runs the callback given to Initialize before the popup
			// closes.
			IWAudioManager.Instance.PlaySound("se_common_cancel", null );

			if (endCallback != null)
			{
				endCallback();
			}

			Close();
		}
	}
}

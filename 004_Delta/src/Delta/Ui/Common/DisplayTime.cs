using Delta.Core;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	/// <summary>
	/// 現在時刻表示
	/// </summary>
	public class DisplayTime : MonoBehaviour
	{
		/// <summary>
		/// 現在時刻表示
		/// </summary>
		[SerializeField]
		private Text displayTime = default;

		/// <summary>
		/// 更新
		/// </summary>
		private void Update()
		{
			// 現在時刻を取得
			DateTime dateTime = GameTimeManager.GetDateTimeByUnixTime(SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime());

			// 以下のような形で表示しますので、上記で直接年月日等を設定してください
			// 【現在時刻表示】
			// 時刻:時分
			displayTime.text = dateTime.ToString("HH:mm");

		}
	}
}

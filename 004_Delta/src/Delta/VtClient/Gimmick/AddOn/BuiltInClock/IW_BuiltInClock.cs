/*
 * Shows the local system time as text. Update rebuilds the string every frame and writes it to
 * whichever of the UI Text and TextMeshPro fields are assigned, or to both.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IwSdk.Component.Gimmick;

namespace Delta.VtClient.Gimmick.AddOn.BuiltInClock
{
	public class IW_BuiltInClock : MonoBehaviour
	{
		[SerializeField]
		private bool useHour = true;

		[SerializeField]
		private bool useMinute = true;

		[SerializeField]
		private bool useSecond = true;

		[SerializeField]
		private Text textComponent;

		[SerializeField]
		private TMPro.TextMeshProUGUI textMeshComponent;

		private void Update()
		{
			string text = this.MakeDegitalClock();
			if ( this.textComponent != null )
			{
				this.textComponent.text = text;
			}
			if ( this.textMeshComponent != null )
			{
				this.textMeshComponent.text = text;
			}
		}

		/// <summary>
		/// Joins the enabled parts in hour, minute, second order, each padded to two digits, with a
		/// colon only between parts. flag records that a part has already been written. With only
		/// hour and second enabled, 9:05:07 gives "09:07". With all three off the result is empty.
		/// </summary>
		private string MakeDegitalClock()
		{
			string text = "";
			bool flag = false;
			if ( this.useHour )
			{
				if ( flag )
				{
					text += ":";
				}
				text += string.Format( "{0:D2}", DateTime.Now.Hour );
				flag = true;
			}
			if ( this.useMinute )
			{
				if ( flag )
				{
					text += ":";
				}
				text += string.Format( "{0:D2}", DateTime.Now.Minute );
				flag = true;
			}
			if ( this.useSecond )
			{
				if ( flag )
				{
					text += ":";
				}
				text += string.Format( "{0:D2}", DateTime.Now.Second );
				flag = true;
			}
			return text;
		}
	}
}

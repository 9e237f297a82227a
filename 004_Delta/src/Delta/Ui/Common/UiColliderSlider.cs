/*
 * Slider driven by scroll input rather than presses. Scroll moves the value by scrollDelta.x times
 * one two-hundredth of the range and clamps the result. With a 0–1 range, x = 10 moves the value
 * by 0.05.
 */
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	/// <summary>
	/// スライダー用のクラス。
	/// </summary>
	public class UiColliderSlider : UiColliderButton
	{

		private Slider slider;

		void Awake ()
		{
			this.slider = base.GetComponent<Slider>();
		}

		protected override void BtAction()
		{
		}

		public void Scroll( Vector3 scrollDelta )
		{
			// A second lookup covers calls made before Awake has found a Slider.
			if (this.slider == null)
				this.slider = base.GetComponent<Slider>();

			if (this.slider != null)
			{
				float mag = (this.slider.maxValue-this.slider.minValue)/200;
				float sum = this.slider.value + scrollDelta.x * mag;
				if (sum > this.slider.maxValue)
					sum = this.slider.maxValue;
				if (sum < this.slider.minValue)
					sum = this.slider.minValue;
				this.slider.value = sum;
			}
		}

	}
}

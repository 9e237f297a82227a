/*
 * Fades a color over time through a LerpColor. StartFadeColor begins a fade, Polling advances it
 * by delta before running the base delegate, and GetColor reads the result.
 */
using System.Linq;
using UnityEngine;
using IwSdk.Common;

namespace IwSdk.Component.Update
{
    public class IW_UpdateFadeColor : IW_UpdateBase
    {
		/// <summary>
		/// Stored and exposed only; nothing in this class applies it.
		/// </summary>
		[SerializeField] private string colorParameterName_ = "";   // 色を反映させるパラメーター
		private LerpColor lerpColor_ = new LerpColor();

		public string ColorParameterName { get { return colorParameterName_; } set { colorParameterName_ = value; } }

		// 現在の状態を初期化します
		public void InitColor(Color initColor)
		{
			lerpColor_.Init(initColor);
		}

		// 現在の色を取得します
		public Color GetColor()
		{
			return lerpColor_.NowColor();
		}

		/// <summary>
		/// Advancing the fade first lets the delegate read this frame's color through GetColor.
		/// </summary>
		override public void Polling(float delta, IW_UpdateBase rThis)
		{
			// 自分用の処理
			lerpColor_.Update(delta);

			// 渡されてる処理がある場合は実行(オーバーライド用)
			base.Polling(delta, rThis);
		}

		override public void Manipulate(float time)
		{
			lerpColor_.ManipulateTime(time);
		}

		// 色の変更を開始させます
		public void StartFadeColor(Color from, Color to, float time)
		{
			lerpColor_.Start(from, to, time);
		}

		// 現在を初期値に変更を開始させます
		public void StartFadeColor(Color to, float time)
		{
			lerpColor_.Start(to, time);
		}
	}
}

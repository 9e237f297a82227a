/*
 * Interpolates position, rotation and scale through a LerpTransform. InitTransform sets the state,
 * StartTransform begins a move, Polling advances it by delta and then runs the base delegate, and
 * the getters read the interpolated values. Nothing here writes to the GameObject's Transform.
 */
using UnityEngine;
using IwSdk.Common;

namespace IwSdk.Component.Update
{
    public class IW_UpdateTransform : IW_UpdateBase
    {
		/// <summary>
		/// Only stored here; the interpolation in this class does not read it.
		/// </summary>
		public bool UseLossyScale { get; set; } = false;		// 親のスケールを含んだスケールかどうか

		private LerpTransform lerpTransform_ = new LerpTransform();

		// 現在の状態を初期化します
		public void InitTransform(Vector3 initPosition, Quaternion initRotation, Vector3 initScale)
		{
			lerpTransform_.Init(initPosition, initRotation, initScale);
		}

		// 現在の位置を返す
		public Vector3 GetPosition()
		{
			return lerpTransform_.NowPosition();
		}

		// 現在の回転を返す
		public Quaternion GetRotation()
		{
			return lerpTransform_.NowRotation();
		}

		// 現在のスケールを返す
		public Vector3 GetScale()
		{
			return lerpTransform_.NowScale();
		}

		/// <summary>
		/// Advancing the interpolation first lets the delegate see this frame's position, rotation
		/// and scale through the getters.
		/// </summary>
		override public void Polling(float delta, IW_UpdateBase rThis)
		{
			// 自分用の処理
			lerpTransform_.Update(delta);

			// 渡されてる処理がある場合は実行(オーバーライド用)
			base.Polling(delta, rThis);
		}

		override public void Manipulate(float time)
		{
			lerpTransform_.ManipulateTime(time);
		}

		// Transform情報の変更を開始させます
		public void StartTransform(Vector3 fromPosition, Quaternion fromRotation, Vector3 fromScale,
									Vector3 toPosition, Quaternion toRotation, Vector3 toScale, float time)
		{
			lerpTransform_.Start(fromPosition, fromRotation, fromScale, toPosition, toRotation, toScale, time);
		}

		// 現在の位置と向きから動きを開始します
		public void StartTransform(Vector3 toPosition, Quaternion toRotation, Vector3 toScale, float time)
		{
			lerpTransform_.Start(toPosition, toRotation, toScale, time);
		}
	}
}

/*
 * Debug popup for AR with three function buttons and a close button. Initialize binds each
 * button's callback through its FunctionId index, hides the buttons, fixes the scroll area, sets
 * the two toggle labels from the ARServiceManager singleton and then shows the buttons again. Each
 * click handler changes state on that singleton and then refreshes its own label, so a label is
 * read back from the state after the change rather than from a cached value.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Core.Language;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	/// <summary>
	/// ARに関するデバッグ機能のポップアップ
	/// </summary>
	public class ARFunctionPopup : PopupBase
	{
		/// <summary>
		/// Entries are looked up by casting FunctionId, so the inspector order must match the enum
		/// order, and Initialize needs at least three entries.
		/// </summary>
		[SerializeField][EnumNamedArray(typeof(FunctionId))]
		UiColliderCallbacker[]	buttons;
		[SerializeField]
		UiColliderCallbacker	button_close = null;
		[SerializeField]
		ScrollRect scrollRect;

		public enum FunctionId
		{
			ResetTracking,
			ChangeMode,
			VisibleDebugInfo
		}

		public void Initialize()
		{
			buttons[(int)FunctionId.ResetTracking	].Callback = OnClickResetTracking;
			buttons[(int)FunctionId.ChangeMode      ].Callback = OnClickChangeMode;
			buttons[(int)FunctionId.VisibleDebugInfo].Callback = OnClickVisibleDebugInfo;

			button_close.Callback = OnClickClose;

			foreach (var b in buttons)
			{
				b.gameObject.SetActive(false);
			}

			// 縦スクロールを解除
			scrollRect.vertical = false;
			// 高さをコンテンツに合わせないようにする
			scrollRect.content.GetComponent<LayoutElement>().enabled = true;
			
			UpdateTextChangeMode();
			UpdateTextVisibleDebugInfo();

			buttons[(int)FunctionId.ResetTracking	].gameObject.SetActive(true);
			buttons[(int)FunctionId.ChangeMode		].gameObject.SetActive(true);
			buttons[(int)FunctionId.VisibleDebugInfo].gameObject.SetActive(true);
		}

		// 現在座標を基準にARセッションをリセット
		public void OnClickResetTracking()
		{
			SingletonMonoBehaviour<ARServiceManager>.Instance.ResetTracking();
		}

		// 表示モードを切替
		public void OnClickChangeMode()
		{
			// Cycles the camera mode: None and Virtual both go to Real, and Real goes to Virtual.
			// The second test is always true once reached, because current is Real there, so it
			// acts as a plain else.
			var current = SingletonMonoBehaviour<ARServiceManager>.Instance.cameraMode;
			if(current != ARServiceManager.CameraMode.Real)
			{
				SingletonMonoBehaviour<ARServiceManager>.Instance.SetCameraMode(ARServiceManager.CameraMode.Real);
			}
			else if(current != ARServiceManager.CameraMode.Virtual)
			{
				SingletonMonoBehaviour<ARServiceManager>.Instance.SetCameraMode(ARServiceManager.CameraMode.Virtual);
			}
			UpdateTextChangeMode();
		}

		// モード切替ボタンのテキストを更新
		private void UpdateTextChangeMode()
		{
			// The label is found by the child name Text; Find returns null if no such child
			// exists, and GetComponent then throws.
			var text = buttons[(int)FunctionId.ChangeMode].transform.Find("Text").GetComponent<Text>();
			var current = SingletonMonoBehaviour<ARServiceManager>.Instance.cameraMode;
			
			// None and Virtual share a label and Real has its own, in step with OnClickChangeMode,
			// where Real is the only mode that moves to Virtual. Any other mode value leaves the
			// text as it was.
			if(current == ARServiceManager.CameraMode.None)
			{
				text.text = "ARモードへ";
			}
			else if(current == ARServiceManager.CameraMode.Real)
			{
				text.text = "通常モードへ";
			}
			else if(current == ARServiceManager.CameraMode.Virtual)
			{
				text.text = "ARモードへ";
			}
		}

		// デバッグ情報の表示のON/OFF
		public void OnClickVisibleDebugInfo()
		{
			// The flag is read from the manager on each click, so the toggle follows the manager
			// even if something else has changed it.
			bool current = SingletonMonoBehaviour<ARServiceManager>.Instance.IsVisibleDebugInfo();
			SingletonMonoBehaviour<ARServiceManager>.Instance.SetVisibleDebugInfo(!current);
			UpdateTextVisibleDebugInfo();
		}

		// デバッグ情報ボタンのテキストを更新
		private void UpdateTextVisibleDebugInfo()
		{
			var text = buttons[(int)FunctionId.VisibleDebugInfo].transform.Find("Text").GetComponent<Text>();
			if( SingletonMonoBehaviour<ARServiceManager>.Instance.IsVisibleDebugInfo() )
			{
				text.text = "デバッグ情報を非表示";
			}
			else
			{
				text.text = "デバッグ情報を表示";
			}
		}

		// ポップアップを閉じる
		public void OnClickClose()
		{
			Close();
		}
	}
}

/*
 * Builds the shared menu root and routes the menu button. Initialize instantiates the main menu
 * and default avatar menu prefabs under this object, switches both canvases to world space when
 * the device value is below HMDType_PC or ui3D is set, initializes whichever menus exist and then
 * closes them. MenuButton first runs pending return actions, newest first, and only when none
 * remain toggles the game menu (flat screen) or the HUD (world space). In world space, a
 * HeadFrontMove on this object is moved in front of the MoveManager head object. LateUpdate can
 * only reposition it after Initialize or SetCommonMenueFront has cached headFront.
 */
using Delta.Avatar.Default;
using Delta.Core;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.GameMenu;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	public class CommonMenu : MenuSingleton<CommonMenu>
	{
		/// <summary>
		/// プレビューアバター
		/// </summary>
		[SerializeField]
		private UiPreviewAvatar previewAvatar;
		/// <summary>
		/// Read-only access to the serialized preview avatar, so callers cannot reassign the field.
		/// </summary>
		public UiPreviewAvatar previewAvatarComponent => previewAvatar;

		/// <summary>
		/// 戻る動作時のリスト
		/// </summary>
		private List<Action> returnFuncList = new List<Action>();

		/// <summary>
		/// メニューの開閉ができるかどうか
		/// </summary>
		/// <value></value>
		public bool CanOpenAndCloseMenu{ get; set; } = true;

		/// <summary>
		/// 初期化する
		/// </summary>
		public override void Initialize(string option = null)
		{
			// メインメニュー
			GameObject prefabgameMainmenu = Instantiate(Resources.Load("Prefab/Menu/_Main/MainMenu"), transform) as GameObject;

			// デフォルトアバターメニュー
			GameObject prefabAvatarMenu = Instantiate(Resources.Load("Prefab/Menu/_Main/DefaultAvatarMenuUI"), transform) as GameObject;

			// ワールドスペースで使用する場合
			if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.HMDType_PC || DeviceTypeManager.Instance.ui3D)
			{
				// Both parameter sets are identical. A 1920x1080 canvas at scale 0.001 gives a
				// panel about 1.92 by 1.08 world units, and its child sits at the local origin,
				// unrotated, at unit scale.
				MenuWorldSpaceParam pamam;
				pamam.menu_position = new Vector3(0f, 0f, 0f);
				pamam.menu_sizeDelta = new Vector2(1920, 1080);
				pamam.menu_scale = new Vector3(0.001f, 0.001f, 0.001f);
				pamam.position = new Vector3(0f, 0f, 0f);
				pamam.rotation = new Vector3(0f, 0f, 0f);
				pamam.scale = new Vector3(1f, 1f, 1f);
				SetWorldSpaceMenu(prefabgameMainmenu as GameObject, DeviceTypeManager.Instance.TargetCamera, pamam);

				MenuWorldSpaceParam param;
				param.menu_position = new Vector3(0f, 0f, 0f);
				param.menu_sizeDelta = new Vector2(1920, 1080);
				param.menu_scale = new Vector3(0.001f, 0.001f, 0.001f);
				param.position = new Vector3(0f, 0f, 0f);
				param.rotation = new Vector3(0f, 0f, 0f);
				param.scale = new Vector3(1f, 1f, 1f);
				SetWorldSpaceMenu(prefabAvatarMenu as GameObject, DeviceTypeManager.Instance.TargetCamera, param);
			}

			// Each singleton is checked before use, so a prefab without that component is skipped
			// instead of throwing here.
			if (MainMenu.Instance) MainMenu.Instance.Initialize();


			// The avatar cache is initialized before the avatar menu, and both steps are skipped
			// when DefaultAvatarEnabled is false.
			if (AppConfig.DefaultAvatarEnabled)
			{
				if (SingletonMonoBehaviour<DefaultAvatarCache>.Instance) SingletonMonoBehaviour<DefaultAvatarCache>.Instance.Initialize();
				if (MenuSingleton<DefaultAvatarMenu>.Instance) MenuSingleton<DefaultAvatarMenu>.Instance.Initialize(null);
			}
			// ワールドスペースで使用する場合
			if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.HMDType_PC || DeviceTypeManager.Instance.ui3D) headFront = GetComponent<HeadFrontMove>();

			// The menus start hidden after setup.
			Close();
		}
		/// <summary>
		/// LateUpdate runs after every Update in the frame, so the menu follows positions already
		/// settled this frame.
		/// </summary>
		private void LateUpdate()
		{
			// ワールドスペースで使用する場合
			if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.HMDType_PC || DeviceTypeManager.Instance.ui3D) if (headFront) headFront.UpdatePosition();
		}
		/// <summary>
		/// メニューボタンを押した時の処理
		/// </summary>
		public override void MenuButton()
		{
			// While opening and closing is locked, the button only recenters the menu and leaves
			// pending return actions untouched.
			if (!CanOpenAndCloseMenu)
			{
				// ワールドスペースで使用する場合
				SetCommonMenueFront();
				return;
			}
			
			// リストになにか入っていれば、格納している処理を実行
			if(returnFuncList.Count > 0)
			{
				// AddReturnFunc inserts at index 0, so this list acts as a stack: add A, then B,
				// and the first press runs B and the second runs A. The entry is removed before it
				// runs so the action can add a new one without losing it on this press.
				Action returnFunc = returnFuncList[0];
				// 実行する要素を先にリストから削除
				returnFuncList.RemoveAt(0);
				returnFunc.Invoke();
				return;
			}

			// Flat-screen path: the game menu's active state decides between Close and Open.
			if (DeviceTypeManager.Instance.device >= DeviceTypeManager.Device.HMDType_PC && !(DeviceTypeManager.Instance.ui3D))
			{
				if (MainMenu.Instance.GameMenu.gameObject.activeSelf)
					Close();
				else
					Open();
			}
			else
			{
				// World-space path: the menu counts as open if any of the Top, Middle or Bottom
				// panels is active. In that case everything closes, including the HUD; otherwise
				// the HUD opens and is recentered.
				if (MainMenu.Instance.Top.gameObject.activeSelf || MainMenu.Instance.Middle.gameObject.activeSelf || MainMenu.Instance.Bottom.gameObject.activeSelf)
				{
					Close();
					MainMenu.Instance.HUDClose();
				}
				else
				{
					MainMenu.Instance.HUDOpen();
					// ワールドスペースで使用する場合
					SetCommonMenueFront();
				}
			}
		}
		/// <summary>
		/// メニューを閉じる
		/// </summary>
		public override void Close()
		{
			MainMenu.Instance.GameMenu.Close();
			MenuSingleton<DefaultAvatarMenu>.Instance.Close();
		}
		/// <summary>
		/// メニューを表示する
		/// </summary>
		public override void Open()
		{
			MainMenu.Instance.GameMenu.Open();
			// デフォルトアバターメニューを閉じる
			MenuSingleton<DefaultAvatarMenu>.Instance.Close();
		}
		/// <summary>
		/// アプリ起動時に使うメニュー処理
		/// </summary>
		public void HideMenu()
		{
			MainMenu.Instance.gameObject.SetActive(false);
			MainMenu.Instance.PileUp.Close();
		}
		/// <summary>
		/// アプリ起動後に使うメニュー処理
		/// </summary>
		public void ShowMenu()
		{
			MainMenu.Instance.gameObject.SetActive(true);
			MainMenu.Instance.PileUp.Close();
		}



		/// <summary>
		/// ワールドスペースメニューの場合のモード設定
		/// </summary>
		public void MenuMove(Vector3 forward, Vector3 positon)
		{
			// Height is removed from both vectors so only the horizontal direction counts. With
			// forward (0,0,1) and the menu 2 units behind the viewer, distance is (0,0,-2) and dot
			// is -1, which is below -0.1, so the menu moves in front. The threshold is passed once
			// the menu is more than about 96 degrees off forward.
			Vector3 distance = transform.position - positon;
			distance.y = 0;
			forward.y = 0;

			float dot = Vector3.Dot(forward.normalized, distance.normalized);
			dot = Mathf.Clamp(dot, -1f, 1f);


			if (dot < -0.1f)
			{
				HeadFrontMove headFront = GetComponent<HeadFrontMove>();
				if (headFront) headFront.SetMoveFront(SingletonMonoBehaviour<MoveManager>.Instance.HeadObj, 1f, 1.5f);
			}
		}
		/// <summary>
		/// Cached HeadFrontMove, set by Initialize in world space and by SetCommonMenueFront. While
		/// it is null, LateUpdate does nothing.
		/// </summary>
		private HeadFrontMove headFront;
		/// <summary>
		/// 戻る動作の実行時に、リスト最前列に格納する
		/// </summary>
		/// <param name="_func"></param>
		public void AddReturnFunc(Action _func)
		{
			// The newest action is the next one MenuButton runs.
			returnFuncList.Insert(0, _func);
		}
		/// <summary>
		/// メニューのワールドスペース用の関数
		/// </summary>
		public struct MenuWorldSpaceParam
		{
			/// <summary>
			/// The menu_* values go to the canvas RectTransform and the rest go to its first child.
			/// menu_sizeDelta sizes both.
			/// </summary>
			public Vector3 menu_position;
			public Vector2 menu_sizeDelta;
			public Vector3 menu_scale;
			public Vector3 position;
			public Vector3 rotation;
			public Vector3 scale;
		}
		/// <summary>
		/// メニューをワールドスペースモードに切り替える
		/// </summary>
		public static void SetWorldSpaceMenu(GameObject menuObj, Camera cam, MenuWorldSpaceParam param = new MenuWorldSpaceParam())
		{
			// Needs both an object and a camera, otherwise it only logs. A missing RectTransform
			// or Canvas makes it return silently.
			if (menuObj && cam)
			{
				RectTransform rect = menuObj.GetComponent<RectTransform>();
				Canvas canvas = menuObj.GetComponent<Canvas>();

				if (rect && canvas)
				{
					canvas.renderMode = RenderMode.WorldSpace;
					canvas.worldCamera = cam;
					rect.localPosition = param.menu_position;
					rect.localScale = param.menu_scale;
					rect.sizeDelta = param.menu_sizeDelta;

					// The first child is centered on its parent through its anchors and pivot, and
					// sized like the canvas. Its rotation is set in world space rather than local
					// space.
					RectTransform child = rect.GetChild(0) as RectTransform;

					if (child)
					{
						child.localPosition = param.position;
						child.sizeDelta = param.menu_sizeDelta;
						child.rotation = Quaternion.Euler(param.rotation);
						child.localScale = param.scale;
						child.anchorMax = new Vector2(0.5f, 0.5f);
						child.anchorMin = new Vector2(0.5f, 0.5f);
						child.pivot = new Vector2(0.5f, 0.5f);
					}
				}
			}
			else Debug.Log("World space mode failure. Not found menu object or camera. ");
		}
		/// <summary>
		/// メインメニューのサイズを管理するための関数
		/// </summary>
		/// <param name="scale"></param>
		public void SetWorldSpaceMenuScale(float scale)
		{
			MainMenu menu = MainMenu.Instance;
			if (menu)
			{
				RectTransform rect = menu.GetComponent<RectTransform>();
				// The factor multiplies the 0.001 base used at setup. A scale of 2 gives 0.002, so
				// a 1920x1080 canvas spans 3.84 by 2.16 units.
				if(rect) rect.localScale = new Vector3(0.001f, 0.001f, 0.001f) * scale;


			}
			// デフォルトアバターメニューを操作しておく
			if (MenuSingleton<DefaultAvatarMenu>.Instance)
			{
				RectTransform rect = MenuSingleton<DefaultAvatarMenu>.Instance.GetComponent<RectTransform>();
				if (rect) rect.localScale = new Vector3(0.001f, 0.001f, 0.001f) * scale;
			}
		}
		/// <summary>
		/// メニューが向いている位置を修正する
		/// </summary>
		public void SetCommonMenueFront()
		{
			// The component is fetched and stored on every call, so LateUpdate can follow it even
			// if Initialize did not cache it. The menu is placed at distance 1.2 at the head's
			// current height, unlike MenuMove's fixed 1.5.
			headFront = GetComponent<HeadFrontMove>();
			if (headFront)
			{
				headFront.SetMoveFront(
					SingletonMonoBehaviour<MoveManager>.Instance.HeadObj,
					1.2f,
					SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.transform.position.y);
			}
		}
	}
}

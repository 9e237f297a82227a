/*
 * Fetches the user's worlds from "my/world_list" and shows them for choosing. Public worlds come
 * first, followed by uploaded files. Choosing one writes its info and thumbnail sprite to
 * popupParent, clears the parent's thumbnailBinaryCode, and closes. Initialize caps thumbnail
 * requests at 3 and raises NowLoading before the request; the OK path lowers it once the grid is
 * filled.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Thumbnail;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using NORMEREL.ReuseScroll;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	public class SelectMyWorldPopup : PopupBase
	{
		[SerializeField]
		private SelectMyWorldGridScrollView gridScroll;

		/// <summary>
		/// This must be assigned before OnSelect runs, since OnSelect writes three fields on it.
		/// </summary>
		public RoomCreatePopup popupParent;

		public void Initialize()
		{
			ThumbnailManager.Instance.SetRequestMax(3);
			if (gridScroll != null)
			{
				var req = MyWorldListContainer.GetRequestData();
				SingletonMonoBehaviour<WebRequestManager>.Instance.NowLoading = true;
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("my/world_list", WebRequestManager.ReceiveType.Json, req, async () =>
				{
					var res = MyWorldListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					var list = new List<SelectMyWorldGridScrollData>();
					if (res.__bas.result == "OK")
					{
						//まずは公開ワールドのリストの情報を追加
						foreach (var world in res.__dat.publicWorlds)
						{
							var data = new SelectMyWorldGridScrollData();
							data.info = world;
							data.selectFunc = new Action<SelectMyWorldGridScrollData>(OnSelect);
							list.Add(data);
						}
						//publicGradeが30である非公開ワールドは除いた状態で追加
						foreach (var world in res.__dat.uploadFiles)
						{
							// Uploaded files with publicGrade 30 get no row, so they cannot be
							// chosen here.
							if (world.publicGrade == 30) { continue; }
							var data = new SelectMyWorldGridScrollData();
							data.info = world;
							data.selectFunc = new Action<SelectMyWorldGridScrollData>(OnSelect);
							list.Add(data);
						}
						gridScroll.Initialize(
							list,
							0,
							GridScrollView<SelectMyWorldGridScrollCell, SelectMyWorldGridScrollData>.SpecifiedPositionType.FIT
						);
						SingletonMonoBehaviour<WebRequestManager>.Instance.NowLoading = false;
					}
					else
					{
						ErrorPopup.CreateTypeAPI(res.__err.errMsg, res.__err.errCode);
					}
				});
			}
		}

		public void OnSelect(SelectMyWorldGridScrollData data)
		{
			popupParent.selectWorldInfo = data.info;
			popupParent.selectWorldThumbnailSpeite = data.thumbnail.sprite;
			// Clearing the binary code when a world is chosen means the parent no longer holds
			// thumbnail bytes from an earlier choice.
			popupParent.thumbnailBinaryCode = "";
			Close();
		}

		public void Cancel()
		{
			Close();
		}
	}
}

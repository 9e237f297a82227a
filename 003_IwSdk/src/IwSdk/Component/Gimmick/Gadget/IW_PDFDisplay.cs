/*
 * PDF display gimmick that keeps per-slot lists of file paths, bank indexes, save permissions and
 * upload override names, along with a gimmick name and thumbnail state. overrideName_ is meant to
 * run parallel to filePath_: AdjustPdfFileNameOverrideList resizes both lists together, and the
 * override accessors rebuild or pad the list on demand. The static helpers scan the displays under
 * the scene root objects, report empty or duplicate names, and build a list of JSON-style objects,
 * one per display.
 */
using System.Collections.Generic;

using UnityEngine;

using IwSdk.Common;
using IwSdk.Common.Constant;
using System.Security.Cryptography;
using UnityEngine.AI;

namespace IwSdk.Component.Gimmick.Gadget
{
	public class IW_PDFDisplay : IW_PDFDisplayBase
	{
		#region Const and NonSerialize

		[SerializeField]
		private List<string> filePath_ = new List<string>();
		public List<string> FilePath => filePath_;

		[SerializeField]
		private List<int> bankIndex_ = new List<int>();
		public List<int> Index { get => bankIndex_; set => bankIndex_ = value; }
		/// <summary>
		/// Returns -1 outside the list; for example, with three entries, assign 3 gives -1.
		/// </summary>
		public int GetBankIndex(int assign)
		{
			if (0 <= assign && assign < bankIndex_.Count)
			{
				return bankIndex_[assign];
			}

			return -1;
		}

		/// <summary>
		/// Returns the first slot holding that bank index, or -1 if no slot holds it.
		/// </summary>
		public int BankIndexToLocalIndex(int bankidx)
		{
			return bankIndex_.IndexOf(bankidx);
		}

		[SerializeField]
		private List<bool> permitSave_ = new List<bool>();
		public List<bool> PermitSave => permitSave_;

		[SerializeField]
		private string gimmickName_ = "";
		public string GimmickName => gimmickName_;
		public void ChangeGimmickName(string newName)
		{
			gimmickName_ = newName;
		}

		[SerializeField]
		private bool isThumbnail_;
		public bool IsThumbnail => isThumbnail_;

		[SerializeField]
		private int thumbnailPage_;
		public int ThumbnailPage { get { return thumbnailPage_; } set { thumbnailPage_ = value; } }

		[SerializeField]
		private int thumbnailAssign_;
		public int ThumbnailAssign { get { return thumbnailAssign_; } set { thumbnailAssign_ = value; } }

		/// <summary>
		/// Starts at -1 and is not serialized.
		/// </summary>
		private int loadedAssign_ = -1;
		public int LoadedAssign { get { return loadedAssign_; } set { loadedAssign_ = value; } }

		private string thumbnailURL_ = "";
		public string ThumbnailFileName { get { return thumbnailURL_; } set { thumbnailURL_ = value; } }

		private byte[] loaded_;

		public byte[] Loaded
		{
			get { return loaded_; }
			set { loaded_ = value; }
		}

		private bool isUploadThumbnail_;
		public bool IsUploadThumbnail { get { return isUploadThumbnail_; } set { isUploadThumbnail_ = value; } }

		[SerializeField]
		private bool isAutoMakeFullAction_;
		public bool IsAutoMakeFullAction => isAutoMakeFullAction_;

		#endregion

		#region Function

		/// <summary>
		/// サーバアップロード用に画像名をファイルパス数分確保する
		/// </summary>
		/// <param name="num"></param>
		public void AdjustPdfFileNameOverrideList(int num)
		{
			// Throws away the previous paths and fills both lists with num empty strings;
			// bankIndex_ and permitSave_ are not resized. A negative num makes the List
			// constructor throw ArgumentOutOfRangeException.
			filePath_ = new List<string>(num);
			overrideName_ = new List<string>(num);
			for(int i = 0; i < num; i++)
			{
				filePath_.Add("");
				overrideName_.Add("");
			}
		}

		/// <summary>
		/// 指定filePathのアップロード名を変更する
		/// </summary>
		/// <param name="over"></param>
		/// <param name="assign"></param>
		public void SetOverrideName(string over, int assign)
		{
			// The range is checked against filePath_, not overrideName_, because overrideName_ is
			// rebuilt or padded below.
			if(assign < 0 || filePath_.Count <= assign)
			{
				IWLog.Warning($"IW_PDFDisplay.SetOverrideName : 指定番号over {assign}/{filePath_.Count}", 1ul);
				return;
			}

			if (overrideName_ == null)
			{
				overrideName_ = new List<string>(filePath_.Count);
				for (int i = 0; i < filePath_.Count; i++)
				{
					overrideName_.Add("");
				}
			}
			// Pads with empty strings so the index is valid. For example, three paths and one
			// override name gain two empty entries before the write.
			while (overrideName_.Count < filePath_.Count) { overrideName_.Add(""); }
			overrideName_[assign] = over;
		}

		public string GetOverrideName(int assign)
		{
			if (assign < 0 || filePath_.Count <= assign)
			{
				IWLog.Warning($"IW_PDFDisplay.SetOverrideName : 指定番号over {assign}/{filePath_.Count}", 1ul);
				return "";
			}

			// Same rebuild and padding as SetOverrideName, so a read can also grow the list.
			if (overrideName_ == null)
			{
				overrideName_ = new List<string>(filePath_.Count);
				for (int i = 0; i < filePath_.Count; i++)
				{
					overrideName_.Add("");
				}
			}
			while (overrideName_.Count < filePath_.Count) { overrideName_.Add(""); }
			return overrideName_[assign];
		}

		/// <summary>
		/// Private and without SerializeField, so Unity does not save it; after loading it is null
		/// until one of the accessors rebuilds it.
		/// </summary>
		private List<string> overrideName_;

		/// <summary>
		/// リセット時に呼ばれるメソッド
		/// </summary>
		protected override void OnReset()
		{
			base.OnReset();
			// Only the paths and the permissions are cleared; bankIndex_ and overrideName_ keep
			// their contents.
			filePath_.Clear();
			permitSave_.Clear();

			displayTargetList_ = new List<PDFDisplayTargetData>();
		}

		public void AutoSelfFullScreenAction()
		{
		}

		#endregion

		#region Edit Code

		/// <summary>
		/// Each display is checked once. An empty name adds a missing-name error and is never added
		/// to nameList, so two unnamed displays give two missing-name errors and no duplicate
		/// error. The second and later uses of a name each add a duplicate error, which names the
		/// root object, not the display.
		/// </summary>
		public static void ErrorCheckOverAll(List<string> errorList, GameObject[] rootObjects)
		{
			var nameList = new List<string>();

			foreach (var rootObj in rootObjects)
			{
				var pdfList = rootObj.GetComponentsInChildren<IW_PDFDisplay>(true);
				foreach (var n in pdfList)
				{
					if (n.gimmickName_ == "")
					{
						errorList.Add("名前が入力されていないIW_PDFDisplayが存在します " + rootObj.name);
						continue;
					}

					if (nameList.Contains(n.gimmickName_))
					{
						errorList.Add("IW_PDFDisplayの名前が被っています " + n.gimmickName_ + " " + rootObj.name);
						continue;
					}

					nameList.Add(n.gimmickName_);
				}
			}

		}

		/// <summary>
		/// Objects are joined with commas and no enclosing brackets, and type is always 1. Example:
		/// display A with two paths and display B with none give
		/// {"gimmick_name":"A","type":1,"upload_max_count":2},{"gimmick_name":"B","type":1,"upload_max_count":0}.
		/// No displays give an empty string.
		/// </summary>
		public static string CollectionPDFDisplayName(GameObject[] rootObjects)
		{
			string resultPrefix = "";

			int type = 1;
			int cnt = 0;
			foreach (var rootObj in rootObjects)
			{
				var pdfList = rootObj.GetComponentsInChildren<IW_PDFDisplay>(true);
				foreach (var n in pdfList)
				{
					if (cnt != 0) { resultPrefix += ","; }

					string resulttemp = "{";

					resulttemp += "\"gimmick_name\":\"" + n.gimmickName_ + "\",";
					resulttemp += "\"type\":" + type + ",";
					resulttemp += "\"upload_max_count\":" + n.filePath_.Count;

					resulttemp += "}";

					resultPrefix += resulttemp;

					cnt++;
				}
			}

			return resultPrefix;
		}

		#endregion
	}
}

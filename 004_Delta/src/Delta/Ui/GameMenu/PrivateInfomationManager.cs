/*
 * Keeps at most one on-screen notice per InfoType under a shared parent transform, built from the
 * prefab in the infoContents slot that matches the enum value. AddInfo shows the parent, then
 * instantiates, initializes and opens a notice. RemoveInfo drops the notice from the tracking list
 * and asks it to close, and HasInfo answers from that same list. Update hides the parent once it
 * has no children left, so the panel goes away after the last notice object is gone.
 */
using Delta.Core.Utility;
using Delta.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	public class PrivateInfomationManager : SingletonMonoBehaviour<PrivateInfomationManager>
	{
		public enum InfoType
		{
			OnPrivateChat,
			InNotSpeakerArea,
			PrivateSpeakArea
		}

		[SerializeField]
		[Tooltip("Content親オブジェクト")]
		private Transform parent = null;

		[SerializeField]
		[Tooltip("Contents")]
		[EnumNamedArray(typeof(InfoType))]
		private GameObject[] infoContents = null;

		private List<PrivateInfoMenuBase> infoList = new List<PrivateInfoMenuBase>();

		private void Start()
		{
			foreach (PrivateInfoMenuBase info in infoList)
			{
				UnityEngine.Object.Destroy(info.gameObject);
			}
		}

		private void Update()
		{
			if (parent.gameObject.activeSelf && parent.childCount == 0)
			{
				parent.gameObject.SetActive(value: false);
			}
		}

		public void Clear()
		{
			foreach (PrivateInfoMenuBase info in infoList)
			{
				UnityEngine.Object.Destroy(info.gameObject);
			}
			infoList.Clear();
		}

		public void AddInfo(InfoType type)
		{
			// If this type is already tracked, the request is only logged, so each type appears at
			// most once.
			if ((from x in infoList
			where x.infoType == type
			select x).Any())
			{
				UnityEngine.Debug.Log("Aleady info. type : " + type);
				return;
			}
			parent.gameObject.SetActive(value: true);
			// The enum value is the array index: PrivateSpeakArea (2) uses infoContents[2]. The
			// serialized array must therefore follow the enum order.
			PrivateInfoMenuBase privateInfoMenuBase = UnityEngine.Object.Instantiate(infoContents[(int)type], parent).GetComponent<PrivateInfoMenuBase>();
			privateInfoMenuBase.Initialize();
			privateInfoMenuBase.Open();
			infoList.Add(privateInfoMenuBase);
		}

		public void RemoveInfo(InfoType type)
		{
			PrivateInfoMenuBase privateInfoMenuBase = infoList.Where((PrivateInfoMenuBase x) => x.infoType == type).FirstOrDefault();
			if (privateInfoMenuBase != null)
			{
				// The entry leaves the list before Close runs, so HasInfo and AddInfo treat the
				// type as free straight away.
				infoList.Remove(privateInfoMenuBase);
				privateInfoMenuBase.Close();
			}
		}

		public bool HasInfo(InfoType type)
		{
			return infoList.Where((PrivateInfoMenuBase x) => x.infoType == type).FirstOrDefault() != null;
		}
	}
}

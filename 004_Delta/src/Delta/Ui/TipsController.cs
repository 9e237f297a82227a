/*
 * Holds a lazily built cache of localized tips and wires a button and an animator for showing
 * them. Start loads the tips asset from Resources, binds the button and hides the tips object.
 */
namespace Delta.Ui
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	using Delta.Core.Language;
	using Delta.Core.Utility;

	using Delta.Ui.Common;
	using Delta.Ui.GameMenu;

	public class TipsController : MonoBehaviour
	{
		private Entity_TipsData tipsData;
		[SerializeField] private GameObject tipsObj;
		[SerializeField] private Animator anim;
		[SerializeField] private UiColliderButton button;
		[SerializeField] private Image outSpriteObj;
		[SerializeField] private Text outTitleTextObj;
		[SerializeField] private Text outTextObj;
		[SerializeField] private float nextTimeSecond = 0.5f;

		private bool open;
		private bool next;
		private float timer;
		private int count;

		private class Tips
		{
			public int num;
			public string title;
			public string info;
			public Sprite image;
		}
		private List<Tips> tips = new List<Tips>();
		/// <summary>
		/// Returns the cached entry for num, or builds one on first request from
		/// tipsData.param[num] with a localized title and text and a sprite loaded from Resources.
		/// Returns null while tipsData is not loaded.
		/// </summary>
		private Tips GetTipsByNum(int num)
		{
			if (!tipsData)
			{
				return null;
			}
			foreach (var t in tips)
			{
				if (t.num == num)
				{
					return t;
				}
			}
			var t2 = new Tips()
			{
				num = num,
				title = ApplicationLanguage.Instance.Localiz.GetSystemText(tipsData.param[num].Title),
				info = ApplicationLanguage.Instance.Localiz.GetSystemText(tipsData.param[num].Info),
				image = (Sprite)Resources.Load(tipsData.param[num].Image, typeof(Sprite)),
			};
			tips.Add(t2);
			return t2;
		}
		private void Start()
		{
			tipsData = (Entity_TipsData)Resources.Load("ScriptableObject/TipsData", typeof(Entity_TipsData));
			button.Callback = Open;
			// Falls back to an Animator on this GameObject when none is assigned.
			if (!anim)
			{
				anim = GetComponent<Animator>();
			}
			tipsObj.SetActive(false);
		}

		public void SetView(bool f)
		{
		}

		private void Update()
		{
		}

		private void Open()
		{
		}

		private void Close()
		{
			// A second Close is ignored. Only an open view clears open and next and fires the
			// "close" trigger, and the trigger is skipped when no Animator was found.
			if (!open)
			{
				return;
			}
			open = false;
			next = false;
			if (anim)
			{
				anim.SetTrigger("close");
			}
		}
	}
}

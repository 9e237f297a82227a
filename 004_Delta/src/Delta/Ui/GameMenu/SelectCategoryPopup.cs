/*
 * Category picker that allows at most MAX_SELECT_NUM categories to be chosen from the fixed
 * categoryList. Initialize seeds selectedCategoryDict with the given categories whose ids occur in
 * categoryList. It then builds one grid row per category and gives the rows to gridScroll. Each
 * row's onCreate callback styles the cell as selected when its id is in the dictionary. OnSelect
 * toggles membership and cell style, and Decision passes the selection to the callback as an array
 * before closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NORMEREL.ReuseScroll;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class SelectCategoryPopup : PopupBase
	{
		/// <summary>
		/// Ids 0 to 16 are distinct, and selection is keyed by id, so each category can be selected
		/// only once.
		/// </summary>
		public List<CategoryInfo> categoryList = new List<CategoryInfo>(new[]{
			new CategoryInfo(0, "カテゴリA"),
			new CategoryInfo(1, "カテゴリB"),
			new CategoryInfo(2, "カテゴリC"),
			new CategoryInfo(3, "カテゴリD"),
			new CategoryInfo(4, "カテゴリE"),
			new CategoryInfo(5, "カテゴリF"),
			new CategoryInfo(6, "カテゴリG"),
			new CategoryInfo(7, "カテゴリH"),
			new CategoryInfo(8, "カテゴリI"),
			new CategoryInfo(9, "カテゴリJ"),
			new CategoryInfo(10, "カテゴリK"),
			new CategoryInfo(11, "カテゴリL"),
			new CategoryInfo(12, "カテゴリN"),
			new CategoryInfo(13, "カテゴリM"),
			new CategoryInfo(14, "カテゴリO"),
			new CategoryInfo(15, "カテゴリP"),
			new CategoryInfo(16, "カテゴリQ"),
		});

		[SerializeField]
		private SelectCategoryGridScrollView gridScroll;

		public const int MAX_SELECT_NUM = 3;

		/// <summary>
		/// Keyed by category id, this is the single source of truth for the selection. Both
		/// OnSelect and the onCreate callbacks read it.
		/// </summary>
		private Dictionary<int, CategoryInfo> selectedCategoryDict = new Dictionary<int, CategoryInfo>();

		private Action<CategoryInfo[]> OnFinishSelect = null;

		public void Initialize(List<CategoryInfo> selectedCategory, Action<CategoryInfo[]> onFinishSelect = null)
		{
			// ReferenceEquals skips Unity's overloaded null check, so only a truly unassigned
			// reference skips grid setup.
			if (!ReferenceEquals(gridScroll, null))
			{
				var list = new List<SelectCategoryGridScrollData>();
				foreach (var tmp in categoryList)
				{
					var data = new SelectCategoryGridScrollData();
					data.info = tmp;
					data.selectFunc = new Action<SelectCategoryGridScrollData, NodeSelectCategory>(OnSelect);
					foreach (var item in selectedCategory)
					{
						if (item.id == tmp.id)
						{
							// Passed-in categories whose id is not in categoryList never enter the
							// dictionary and are dropped from the result.
							selectedCategoryDict[item.id] = item;
						}
					}
					// Runs when a cell node is created; the style follows the current selection.
					data.onCreate = (node) =>
					{
						//予め渡されてきたカテゴリに被っているものはスタイルを変更しておく
						if (selectedCategoryDict.ContainsKey(data.info.id))
						{
							node.ChangeStyle(true);
						}
					};
					list.Add(data);
				}

				gridScroll.Initialize(
					list,
					0,
					GridScrollView<SelectCategoryGridScrollCell, SelectCategoryGridScrollData>.SpecifiedPositionType.FIT
				);
			}
			OnFinishSelect = onFinishSelect;
		}

		public void OnSelect(SelectCategoryGridScrollData data, NodeSelectCategory node)
		{
			int id = data.info.id;
			var item = data.info;
			if (selectedCategoryDict.ContainsKey(id))
			{
				selectedCategoryDict.Remove(id);
				node.ChangeStyle(false);
			}
			else
			{
				// With three already chosen, clicking a fourth unselected cell changes nothing,
				// while deselecting is always allowed.
				if (selectedCategoryDict.Count < MAX_SELECT_NUM)
				{
					selectedCategoryDict.Add(id, item);
					node.ChangeStyle(true);
				}
			}
		}

		public void Decision()
		{
			// With no callback, the selection is discarded but the popup still closes.
			if (OnFinishSelect != null)
			{
				var list = new List<CategoryInfo>();
				// The array follows the dictionary's enumeration order, which the Dictionary
				// contract does not tie to click order.
				foreach (var item in selectedCategoryDict)
				{
					list.Add(item.Value);
				}
				OnFinishSelect.Invoke(list.ToArray());
			}
			Close();
		}

		public void Cancel()
		{
			Close();
		}

	}
}

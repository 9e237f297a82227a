/*
 * Returns translated text for a label. System and UI text are passed on to LocalizeTextManager.
 * Master text is looked up in the TextMaster registered for its Type, and its [%s] placeholders
 * are then filled from the arguments.
 */
using System.Collections.Generic;

using Delta.Core.Parse;
using Delta.Core.Utility;
using Delta.Network.Master;

namespace Delta.Core.Language
{
	/// <summary>
	/// 翻訳クラス
	/// </summary>
	public class Localizer
	{
		public enum Type
		{
			Master,
			System,
			UI,
		}


		// マスター文章のセット
		public void SetMasterText(Type type, TextMaster master)
		{
			// Replaces any master already registered for that type.
			this.textMasters[type] = master;
		}

		
		/// <summary>
		/// 翻訳文章取得(システムメッセージ)
		/// </summary>
		public string GetSystemText(string label, params object[] args)
		{
			return Singleton<LocalizeTextManager>.Instance.GetSystemText(label, args);
		}
		
		/// <summary>
		/// 翻訳文章取得(マスターデータ)
		/// </summary>
		public string GetMasterText(string label, params object[] args)
		{
			return GetText(Type.Master, label, args);
		}
		
		/// <summary>
		/// 翻訳文章取得(UI表示用)
		/// </summary>
		public string GetUIText(string label, params object[] args)
		{
			return Singleton<LocalizeTextManager>.Instance.GetUIText(label, args);
		}

		public string GetText(Type type, string label, params object[] args)
		{
			// Returns null when no master is registered for the type; if the record is empty or
			// missing, the label itself is returned, so the caller sees the key.
			if (!this.textMasters.ContainsKey(type))
			{
				return null;
			}

			string text = this.textMasters[type].GetRecord(label);

			if (!string.IsNullOrEmpty(text))
			{
				return this.parser.Parse(text, args);
			}

			return label;
		}

		Dictionary<Type, TextMaster> textMasters = new Dictionary<Type, TextMaster>();

		LanguageParser parser = new LanguageParser();
	}

}

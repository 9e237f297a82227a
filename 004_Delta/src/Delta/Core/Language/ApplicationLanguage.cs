/*
 * Holds the app's current language as a code string from the ISO ILanguageCode mapping, together
 * with the Localizer that serves translated text. LanguageSetup, which defaults to Japanese, and
 * SetLanguage both set Language and mark IsSetup; Language stays null until one of them has run.
 */
using UnityEngine;

using Delta.Core.Utility;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language.Code;
using Delta.SaveData;
using Delta.Network.Master;

namespace Delta.Core.Language
{
	/// <summary>
	/// アプリケーションで使用される言語
	/// </summary>
	public class ApplicationLanguage : Singleton<ApplicationLanguage>
	{
		// 翻訳文章管理
		public Localizer Localiz { get; private set; } = new Localizer();
		
		public bool IsSetup { get; private set; }
		public ILanguageCode Code { get; private set; } = new ISO();
		
		public string Language { get; private set; }
		public bool CurrentLanguageComparisonWith(SystemLanguage language)
		{
			// Compares code strings, so any SystemLanguage that maps to the same code counts as
			// the current language.
			return this.Language == this.Code.GetCode(language);
		}


		public void LanguageSetup(SystemLanguage _language = SystemLanguage.Japanese)
		{
			var language = _language;
			
			// 言語コードを取得
			Language = Code.GetCode(language);
			
			Debug.LogFormat("language:{0} code:{1}", language, Language);

			IsSetup = true;
		}


		/// <summary>
		/// マスター文章の設定
		/// </summary>
		public void SetMasterText(Localizer.Type type, TextMaster master)
		{
			this.Localiz.SetMasterText(type, master);
		}


		/// <summary>
		/// Languageの設定
		/// </summary>
		public void SetLanguage(SystemLanguage language)
		{
			Language = Code.GetCode(language);
			
			Debug.LogFormat("language:{0} code:{1}", language, Language);

			IsSetup = true;
		}
	}

}

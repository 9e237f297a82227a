/*
 * Maps a binary id to the local file name, version and type stored for it, taking file names from
 * a counter that only increases. The map and counter round-trip through JSON, and date_ marks the
 * last change or load. SaveFlag is only stored; no method here sets it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*
 * システム共通モジュール - 登録したモデルの一覧を管理します - 初版 2019.05/31
 */

#pragma warning disable CC0022
#pragma warning disable CC0031
#pragma warning disable CC0057
namespace IwSdk.Common
{
	public class ModelIDManager
	{
		//!< 書き込んだかどうか
		bool saveFlag_ = false;
		public bool SaveFlag
		{
			get { return saveFlag_; }
			set { saveFlag_ = value; }
		}

		ulong fileSequenceID_ = 0;
		//!< 現在のシーケンス番号を返し保存しておく。
		ulong NewSequenceID()
		{
			// The counter is incremented before it is returned and starts at 0, so the first name
			// is "1"; after JSON is loaded, it continues from the stored value.
			fileSequenceID_++;
			return fileSequenceID_;
		}

		//!< key-fileNameのマネージャー
		Dictionary<string, FileValue> modelDictionary_ = new Dictionary<string, FileValue>();

		//!< 最終更新時間
		DateTime date_ = System.DateTime.Now;

		public string DictionaryToJson()
		{
			FileManageData data = new FileManageData();
			data.fileSequenceID_ = fileSequenceID_;
			data.keys_ = new List<string>();
			data.values_ = new List<FileValue>();

			foreach (KeyValuePair<string, FileValue> pair in modelDictionary_)
			{
				data.keys_.Add(pair.Key);
				data.values_.Add(pair.Value);
			}

			return JsonUtility.ToJson(data);
		}

		public void JsonToDiscionary(string json)
		{
			FileManageData data = JsonUtility.FromJson<FileManageData>(json);
			if (data == null) return;
			if (data.keys_ == null || data.values_ == null) return;
			// Null lists or unequal counts return early and leave the current map and counter
			// untouched; a duplicate key would make Add throw after the map has already been
			// replaced.
			if (data.keys_.Count != data.values_.Count) return;

			fileSequenceID_ = data.fileSequenceID_;

			modelDictionary_ = new Dictionary<string, FileValue>();

			for (int count = 0; count < data.keys_.Count; count++)
			{
				modelDictionary_.Add(data.keys_[count], data.values_[count]);
			}

			date_ = System.DateTime.Now;
		}

		public DateTime GetDate()
		{
			return date_;
		}

		public string SetFileName(string binaryId, int version, int type)
		{
			// A number is used up before the insert, and re-registering an id replaces its entry
			// with a new file name rather than reusing the old one.
			var fileName = NewSequenceID().ToString();
			try
			{
				//!< 辞書にモデルを登録する
				if (modelDictionary_.ContainsKey(binaryId))
				{
					modelDictionary_.Remove(binaryId);
				}

				modelDictionary_.Add(binaryId, new FileValue(fileName, version, type));
				date_ = System.DateTime.Now;
			}
			catch { }

			return fileName;
		}

		public FileValue GetFileName(string binaryId)
		{
			// An unknown id gives a FileValue with an empty name and zeros rather than null.
			if (modelDictionary_.ContainsKey(binaryId))
			{
				//!< あったらそのファイル名を返す
				return modelDictionary_[binaryId];
			}
			else
			{
				//!< なかったら空白を返す
				return new FileValue("", 0, 0);
			}
		}


		//!< ModelDictionaryの登録数の取得
		public int GetDictionaryCount()
		{
			return modelDictionary_.Count;
		}

		//!< 指定bundleのファイル特定情報を削除
		public void Remove(string binaryId)
		{
			modelDictionary_.Remove(binaryId);
			date_ = System.DateTime.Now;
		}

	}

}
#pragma warning restore CC0057
#pragma warning restore CC0031
#pragma warning restore CC0022

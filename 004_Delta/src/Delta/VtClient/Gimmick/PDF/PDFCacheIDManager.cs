using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.VtClient.Gimmick.PDF
{
	/// <summary>
	/// The index of downloaded files (PDFs, thumbnails): when each was fetched, kept as JSON in the
	/// cache folder so a file is downloaded again only when its source is newer.
	/// </summary>
	public class PDFCacheIDManager
	{
		public bool SaveFlag { get; set; }

		public PDFCacheDictionaryData SearchData( string fileName )
		{
			PDFCacheDictionaryData data;
			return dictionary_.TryGetValue( fileName, out data ) ? data : null;
		}

		public void SetFileName( string fileName, uint unixTime )
		{
			dictionary_[fileName] = new PDFCacheDictionaryData { fileName_ = fileName, unixTime_ = unixTime };
			modified_ = true;
		}

		public void JsonToDicsionary( string json )
		{
			var list = JsonUtility.FromJson<PDFCacheList>( json );
			dictionary_.Clear();
			if( list != null && list.items_ != null )
			{
				foreach( var item in list.items_ ) { dictionary_[item.fileName_] = item; }
			}
		}

		public string DictionaryToJson()
		{
			return JsonUtility.ToJson( new PDFCacheList { items_ = new List<PDFCacheDictionaryData>( dictionary_.Values ) } );
		}

		/// <summary>Marks the index as matching what is on disk.</summary>
		public void SynchroSaveLoadDate()
		{
			modified_ = false;
		}

		public bool IsModifiedData()
		{
			return modified_;
		}

		private Dictionary<string, PDFCacheDictionaryData> dictionary_ = new Dictionary<string, PDFCacheDictionaryData>();
		private bool modified_;

		[Serializable]
		private class PDFCacheList
		{
			public List<PDFCacheDictionaryData> items_;
		}
	}

	[Serializable]
	public class PDFCacheDictionaryData
	{
		public string fileName_;
		public uint unixTime_;
	}
}

using System;
using System.IO;
using SQLite4Unity3d;
using Delta.Core.Utility;

namespace Delta.Network.Master {
	/// <summary>
	/// マスターデータの基底クラス.
	/// </summary>
	public abstract class BaseMasterData {
		// 初期化データ.
		// 他がnullかどうかで空かどうかを判断する処理があるので
		// recordsはリストではなく配列にしてください

		protected int version;
		protected ulong lastUpdate;
		protected bool isLoaded;
		private IMasterDataRecord[] records;

		/// <summary>
		/// マスターのDB名.
		/// </summary>
		public abstract string MasterName { get; }

        /// <summary>
        /// sqliteからTableデータを作成する。DBごとに呼び出される
        /// </summary>
        /// <param name="connection">sqlite connection</param>
		protected abstract void LoadTable(SQLiteConnection connection);

		/// <summary>
		/// 言語によって別ファイルのマスターが存在するもの
		/// </summary>
		public virtual bool IsStreamingAssets { get { return false; } }

		/// <summary>
		/// マスターデータのバージョン.
		/// </summary>
		public int Version { get { return version; } }

		/// <summary>
		/// マスターデータの最終更新日時.
		/// </summary>
		public ulong LastUpdate { get { return lastUpdate; } }

		/// <summary>
		/// マスターデータの読み込みが完了したかどうか
		/// </summary>
		public bool IsLoaded { get { return isLoaded; } }

		/// <summary>
		/// Reordsに直接アクセスしたい場合はこちらを使用する.
		/// </summary>
		public IMasterDataRecord[] Records { get { return records; } }

		/// <summary>
		/// レコードの配列から任意のリストを返却する
		/// 戻す値の構造体はIMasterDataRecordを継承しておくこと
		/// </summary>
		/// <example>
		/// <code>
		/// ItemRecord[] records = itemMaster.GetRecordValues&lt;ItemRecord&gt;();
		/// 結果は下記と同じ
		/// ItemRecord[] records = itemMaster.Records;
		/// </code>
		/// </example>
		public T[] GetRecordValues<T>() where T : IMasterDataRecord
		{
			// An empty or unloaded table gives null, not an empty array. Each record is cast to T,
			// so asking for a type other than the stored record type throws InvalidCastException.
			if (records == null || records.Length == 0) { return null; }
			return Array.ConvertAll(records, value => (T)value);
		}

		/// <summary>
		/// SQLITEからのマスターデータのロード用関数.
		///<summary>
		/// <see cref="LoadTable(SQLiteConnection)"/>内は下記のフォーマットを守ること
		/// LoadRecords(connection.Table<$$$$Record>().Where(v => v.field == 0)); など
		/// </summary>
		protected void LoadRecords<T>(TableQuery<T> query) where T : IMasterDataRecord, new()
		{
			// A null query leaves the records from the previous load in place.
			if (query == null) { return; }

			// The array is sized by a separate Count() query before enumerating, so both must see
			// the same rows of a read-only file.
			records = new IMasterDataRecord[query.Count()];
			int index = 0;
			foreach (var rec in query)
			{
				records[index++] = rec;
			}
		}

		/// <summary>
		/// DBファイルを保存する先が存在するかどうか.
		/// </summary>
		private void CheckExistsDirectory(string path)
		{
			string dir = Path.GetDirectoryName(path);
			if (Directory.Exists(dir)) { return; }
			Directory.CreateDirectory(dir);
		}

		/// <summary>
		/// DBファイルが残っていたら削除する.
		/// </summary>
		private void CheckExistsTmpFile(string path)
		{
			if (!File.Exists(path)) { return; }
			File.Delete(path);
		}

		/// <summary>
		/// DBファイルを作成する.
		/// </summary>
		private void CreateTmpFile(string path, byte[] data)
		{
			// The directory is created and any stale file removed first, so FileMode.Create always
			// writes to a fresh file.
			CheckExistsDirectory(path);
			CheckExistsTmpFile(path);
			using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				stream.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// DBのロード.
		/// </summary>
		public void LoadDB(byte[] bytes, int version, ulong lastUpdateTime, string tmpFileDir)
		{
			// A null payload keeps the previous records, version and lastUpdate, so the data
			// loaded earlier stays in use.
			if (bytes == null)
			{
				// 処理すれば直前のデータが使用されるので、共通処理として着地させる
				UnityEngine.Debug.Log("DBバイナリデータがNULLです");
				return;
			}

			// 一時ファイルに出力して、それを読み込む.
			string tmpFileName = tmpFileDir + MasterName;
			CreateTmpFile(tmpFileName, bytes);
			using (SQLiteConnection connection = new SQLiteConnection(tmpFileName, SQLiteOpenFlags.ReadOnly, false))
			{
				LoadTable(connection);
				isLoaded = true;
			}
			// The temporary file is deleted only after the using block has closed the connection,
			// since SQLite holds the file open until then.
			if (isLoaded == true) { CheckExistsTmpFile(tmpFileName); }

			// 取得に失敗したらバージョンは加算しない
			if (!isLoaded)
			{
				version = 0;
				lastUpdateTime = 0;
				// 処理変更により遷移が変わり、共通処理として着地させる※ここではステータスに影響を与えない
				UnityEngine.Debug.Log("データベースへのアクセス失敗");
			}

			// バージョン情報の処理
			this.version = version;
			lastUpdate = lastUpdateTime;
		}

		/// <summary>
		/// マスターデータの初期化を行う.
		/// </summary>
		public virtual void ClearRecords()
		{
			// Returns the master to its unloaded state. Overrides extend this to drop caches built
			// from the records.
			records = null;
			version = 0;
			lastUpdate = 0;
			isLoaded = false;
		}
	}
}

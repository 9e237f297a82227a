/*
 * Tracks each character's growth points, level and progress toward the next level, along with the
 * per-style effect assets that drive its CastEffect. Initialize must run first: it loads the style
 * string table, clears all state, records the level thresholds and starts a coroutine. That
 * coroutine begins a bundle load for every style, registers style 0, waits for the loads and then
 * registers each character. AddCast registers one more character once its style bundle callback
 * fires. UpdateCast and AddCastPoint recompute progress and hand it to the effect, which reads its
 * assets back through the Get*Asset methods.
 */
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Asset_Bundle;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Master;
using UnityEngine;

namespace Delta.Ui.World
{

	/// キャスト管理
	public class CastManager
	{

		/// 複製されたキャストパラメータを保持
		private class CastState
		{
			//uuid
			public string characterUuid;
			//累計ポイント
			public int totalPoint;
			//レベル
			public int level;
			//スタイルId
			public int styleId;
			//成長タイプ
			public int growthType;
			//現在のレベルしきい値
			public int nowLevelThreshold;
			//取得すき間にいるときに必要な取得量
			public float needExp;
			//取得すき間での進捗度
			public float expPer;

			public CastEffect effect;

			public CastState() { }
			/// <summary>
			/// Copies every field except needExp, so the copy's needExp stays 0; callers here read
			/// only level from the copy.
			/// </summary>
			public CastState(CastState state)
			{
				this.characterUuid = state.characterUuid;
				this.totalPoint = state.totalPoint;
				this.level = state.level;
				this.styleId = state.styleId;
				this.growthType = state.growthType;
				this.nowLevelThreshold = state.nowLevelThreshold;
				this.expPer = state.expPer;
				this.effect = state.effect;
			}

		}

		/// 成長全体のたまりやすさのテーブルデータ
		private class LevelTableData
		{
			//成長タイプ
			public int growthType;
			//レベルとしきい値のMap
			public Dictionary<int, int> table;
		}

		/// 成長全体のたまりやすさのテーブル
		private Dictionary<int, LevelTableData> levelTableDic = new Dictionary<int, LevelTableData>();

		/// <summary>
		/// Its assets stay null until the bundle load callback stores them, so the asset getters
		/// return null for a style whose bundle has not loaded.
		/// </summary>
		private class StyleData
		{
			//styleId
			public int styleId;
			//名前
			public string name;
			//基礎オブジェクト
			public string styleStr;
			//成長タイプ
			public int growthType;
			//アセットバンドル
			public string assetBundleName;
			//アセット 先頭名と紐づける
			public Dictionary<string, object> assets;
		}
		/// キャストスタイルのアセットたち
		private Dictionary<int, StyleData> styleDic = new Dictionary<int, StyleData>();

		/// キャスト情報テーブル
		private Dictionary<string, CastState> castDic = new Dictionary<string, CastState>();

		private static CastManager instance;
		/// <summary>
		/// Created lazily on first read, so every caller shares the same dictionaries.
		/// </summary>
		public static CastManager Instance
		{
			//returnの値を決めるメソッドは「アクセッサ」と呼ばれている
			//アクセッサを使うことで値へのアクセスを安全にする
			get
			{
				if (instance == null)
				{
					instance = new CastManager();
				}

				//キャストマネージャをかえす
				return instance;
			}
		}

		//フォルダpath
		public const string CastEffectFolder = "cast_effect/";

		//エフェクトの段階数
		public const int OMEN_STEP_NUM = 3;

		//エフェクトのアセット名先頭
		private const string ASSET_LEVEL_TOP = "equip_level_";
		private const string ASSET_OMEN_TOP = "effect_omen_";
		private const string ASSET_LEVEL_UP = "effect_level_up";

		//スタイルを参照しない
		private const int STYLE_NONE_ID = 0;

		//スタイル文字リスト
		private Dictionary<int, CastStyleString> styleTable;

		/// <summary>
		/// キャストポイント取得マネージャの初期化
		/// </summary>
		/// <param name="castInfoList"></param>
		public void Initialize(CastInfo[] castInfoList, CastStyleData[] styleList, CastLevelData[] levelList)
		{
			// Loaded only once, because Clear does not reset styleTable; a duplicate styleId in
			// the asset makes Add throw.
			if (this.styleTable == null)
			{
				this.styleTable = new Dictionary<int, CastStyleString>();
				CastStyleTable table = Resources.Load<CastStyleTable>("Data/CastStyleTable");
				for (int i = 0, length = table.table.Length; i < length; i++)
				{
					CastStyleString item = table.table[i];
					this.styleTable.Add(item.styleId, item);
				}
			}

			// Clearing first lets a repeated Initialize re-add the same style ids and uuids
			// without Add throwing on duplicate keys.
			Clear();
			//アセットバンドルで取得できないのでMaster情報を所持する
			AddLevelTableDic(levelList);

			//最後のキャラクターにもスタイルアセットロードの所要時間を挟むのでコルーチン化
			SingletonMonoBehaviour<MainThreadDispatcher>.Instance.RegisterCoroutione(InitializeCor(castInfoList, styleList), null);
		}

		/// <summary>
		/// Runs over frames, so characters are registered only after their style bundles finish
		/// loading or stop loading.
		/// </summary>
		private IEnumerator InitializeCor(CastInfo[] castInfoList, CastStyleData[] styleList)
		{
			//:::::アセットバンドルからスタイルデータを読み込む
			int length = styleList.Length;
			// Keyed by bundle path, so two styles in styleList with the same path, including two
			// empty paths, make Add throw.
			Dictionary<string, bool> addStyleEndDic = new Dictionary<string, bool>();

			for (int i = 0; i < length; i++)
			{
				addStyleEndDic.Add(styleList[i].assetBundlePath, false);
				// The callback receives the style's bundle path, which is the same key used in
				// addStyleEndDic.
				AddStyleDic(styleList[i], (assetBundleName) =>
				{
					addStyleEndDic[assetBundleName] = true;
				});
			}

			//:::::スタイルなしキャストを登録
			CastStyleData noneStyle = new CastStyleData()
			{
				mstTipEquipmentId = CastManager.STYLE_NONE_ID,
				style = 0,
			};
			// Style 0 has no bundle path, so it returns at once without loading. Its styleStr
			// comes from styleTable entry 0 if one exists. A styleList entry with id 0 would make
			// this Add throw.
			AddStyleDic(noneStyle, null);

			//:::::スタイルデータが全て読み込まれていることの確認
			bool activeFlg = true;

			//読み込みが終わっていないスタイルがないか確認
			while (activeFlg)
			{
				// Each pass restarts the scan after yielding one frame. The loop ends only when
				// every style has either called back or is no longer reported as loading.
				activeFlg = false;
				for (int i = 0; i < length; i++)
				{
					// A load given up on (its error popup cancelled) never calls back, so only a
					// load still held by the manager is waited for.
					if (addStyleEndDic[styleList[i].assetBundlePath] == false && SingletonMonoBehaviour<AssetBundleManager>.getInstance.IsLoading(CastEffectFolder + styleList[i].assetBundlePath))
					{
						yield return null;
						activeFlg = true;
						break;
					}
				}
			}

			//:::::キャストを登録
			length = castInfoList.Length;
			for (int i = 0; i < length; i++)
			{
				CastInfo castInfo = castInfoList[i];
				// Entries with a null or empty uuid are skipped.
				if (!string.IsNullOrEmpty(castInfo.characterUuid))
				{
					AddCastDic(castInfo.characterUuid, castInfo.tipValue, castInfo.mstTipEquipmentId, castInfo.level);
				}
			}
		}

		/// <summary>
		/// キャストセット
		/// </summary>
		/// <param name="castInfo"></param>
		/// <param name="styleData"></param>
		/// <param name="levelList"></param>
		public void AddCast(CastInfo castInfo, CastStyleData styleData, CastLevelData[] levelList)
		{
			if (levelList != null)
			{
				AddLevelTableDic(levelList);
			}

			// The character is registered only inside the callback, which fires immediately for an
			// empty bundle path. A styleId already in styleDic makes AddStyleDic throw.
			if (styleData != null)
			{	
				//コールバックを登録 アセットバンドルがダウンロードできない場合、オフラインの場合は呼ばれない
				AddStyleDic(styleData, (assetBundleName) =>
				{
					//未登録のとき
					if (!this.castDic.ContainsKey(castInfo.characterUuid))
					{
						//:::::キャストを登録
						AddCastDic(castInfo.characterUuid, castInfo.tipValue, castInfo.mstTipEquipmentId, castInfo.level);
					}
				});
			}
		}

		/// <summary>
		/// キャストなどの一律クリア
		/// </summary>
		public void Clear()
		{
			//背後のオブジェクトを削除
			this.levelTableDic.Clear();
			this.styleDic.Clear();

			foreach (CastState state in this.castDic.Values)
			{
				// Each character's effect is destroyed before its state is dropped.
				state.effect.Destroy();
			}
			this.castDic.Clear();
		}

		/// <summary>
		/// 成長タイプとレベルされるのに必要なポイントのDic追加
		/// </summary>
		/// <param name="levelList"></param>
		private void AddLevelTableDic(CastLevelData[] levelList)
		{
			//Masterのリストの登録
			for (int lengthAll = levelList.Length, j = 0; j < lengthAll; j++)
			{
				// The per-growthType table maps level to valueBorder, the total points needed to
				// reach that level.
				int growthType = levelList[j].growthType;
				if (this.levelTableDic.ContainsKey(growthType) == false)
				{
					this.levelTableDic.Add(growthType, new LevelTableData()
					{
						growthType = growthType,
						table = new Dictionary<int, int>()
					});
				}
				//既にtableがあるのでコピーしない
				LevelTableData tableData = this.levelTableDic[growthType];

				int level = levelList[j].level;
				// A later row with the same growthType and level overwrites the earlier value, so
				// repeated calls merge rather than reset.
				if (tableData.table.ContainsKey(level) == false)
				{
					tableData.table.Add(level, levelList[j].valueBorder);
				}
				else
				{
					tableData.table[level] = levelList[j].valueBorder;
				}
			}

		}

		
		/// <summary>
		/// AssetBundlePackageを開いて、データを追加
		/// </summary>
		/// <param name="styleData"></param>
		private void AddStyleDic(CastStyleData styleData, System.Action<string> endFunc)
		{
			// Falls back to an empty string when the style number is not in styleTable.
			string styleStr = string.Empty;
			if (this.styleTable.ContainsKey(styleData.style))
			{
				styleStr = this.styleTable[styleData.style].styleStr;
			}

			StyleData style = new StyleData()
			{
				styleId = styleData.mstTipEquipmentId,
				name = styleData.name,
				styleStr = styleStr,
				growthType = styleData.growthType,
				assetBundleName = styleData.assetBundlePath,
			};

			// Throws if the id is already registered.
			this.styleDic.Add(style.styleId, style);

			if (string.IsNullOrEmpty(style.assetBundleName))
			{
				//アセットバンドルがないので読み込みはskipする
				if (endFunc != null)
				{
					endFunc(this.styleDic[style.styleId].assetBundleName);
				}
				return;
			}

			//アセットとエフェクトIdのMap
			string bundleName = CastEffectFolder + this.styleDic[style.styleId].assetBundleName;
			// The bundle is loaded from CastEffectFolder plus its path. The callback stores the
			// returned name-to-asset map before notifying.
			SingletonMonoBehaviour<AssetBundleManager>.getInstance.StartLoadAssetBundlePackage(bundleName, (objDic) =>
			{
				this.styleDic[style.styleId].assets = objDic;

				//読み込み完了を通知
				if (endFunc != null)
				{
					endFunc( this.styleDic[style.styleId].assetBundleName);
				}
			}, true, false);
		}

		/// <summary>
		/// キャラクター情報の追加
		/// </summary>
		/// <param name="characterUuid"></param>
		/// <param name="totalPoint"></param>
		/// <param name="styleId"></param>
		/// <param name="level"></param>
		private void AddCastDic(string characterUuid, int totalPoint, int styleId, int level)
		{
			// growthType stays 0 when the style is unknown, which then selects the table for
			// growth type 0 if one exists.
			CastState state = new CastState();
			state.characterUuid = characterUuid;
			state.styleId = styleId;

			//GrowthTypeはスタイルから取得
			if (this.styleDic.ContainsKey(styleId))
			{
				state.growthType = this.styleDic[styleId].growthType;
			}

			// Throws if the uuid is already registered; the state is stored before the effect is
			// created.
			this.castDic.Add(characterUuid, state);

			//:::::エフェクトの追従設定
			state.effect = new CastEffect();
			state.effect.Initialize(characterUuid, styleId);

			//レベルを設定
			SetLevelCastState(ref state, level, totalPoint);

			//背後エフェクトパラメータの初期化
			UpdateCastState(ref state, totalPoint);

			ActiveCast(characterUuid);
		}

		/// <summary>
		/// キャスト表示をアクティブに
		/// </summary>
		/// <param name="characterUuid"></param>
		public void ActiveCast(string characterUuid)
		{
			if (!this.castDic.ContainsKey(characterUuid))
			{
				return;
			}
			CastState state = this.castDic[characterUuid];
			state.effect.InitializeEffect(state.level, state.expPer);
		}

		/// <summary>
		/// キャスト更新 ユーザー情報取得時に呼ばれる
		/// レベルは現在のまま
		/// </summary>
		/// <param name="characterUuid"></param>
		/// <param name="totalPoint"></param>
		public void UpdateCast(string characterUuid, int totalPoint)
		{
			// -1 tells the three-argument overload to keep the stored level.
			UpdateCast(characterUuid, totalPoint, -1);
		}

		/// <summary>
		/// キャスト更新
		/// </summary>
		/// <param name="characterUuid"></param>
		/// <param name="totalPoint"></param>
		/// <param name="level"></param>
		/// <returns>レベルが上がる場合はtrue</returns>
		public bool UpdateCast(string characterUuid, int totalPoint, int level)
		{
			//キャストuuid がないものはpassする
			if (!this.castDic.ContainsKey(characterUuid))
			{
				return false;
			}
			CastState before = new CastState(this.castDic[characterUuid]);
			CastState state = this.castDic[characterUuid];

			//負の数なら
			if (level < 0)
			{
				level = state.level;
			}

			Debug.LogFormat("[UpdateCast] level:{0} point:{1}", level, totalPoint);
			// Only a strictly higher level counts as a level-up and returns true. An equal or
			// lower level leaves the stored level unchanged and updates only the points.
			if (before.level < level)
			{
				//レベル更新
				SetLevelCastState(ref state, level, totalPoint);
				// The effect receives the new level and the progress already recomputed for it.
				state.effect.LeveUp(level, state.expPer);
				return true;
			}
			else
			{
				//いますぐ見た目に反映
				UpdateCastState(ref state, totalPoint);

				//表面を更新
				state.effect.TryUpdateOmen(state.expPer);
			}
			return false;
		}

		/// <summary>
		/// ポイントを追加 演出のため仕上げない
		/// </summary>
		public void AddCastPoint(string characterUuid, int itemId)
		{
			//エフェクトがあるキャラクターのみ
			if (!this.castDic.ContainsKey(characterUuid))
			{
				return;
			}
			CastState before = new CastState(this.castDic[characterUuid]);
			CastState state = this.castDic[characterUuid];

			ItemRecord itemRecord = Singleton<InventoryMasterManager>.Instance.GetItemMaster(itemId);
			// The item's value is added to the stored total. Because the new total is written
			// back, repeated calls accumulate, but the level is never raised here.
			int addPoint = state.totalPoint + itemRecord.value;

			//ポイント追加した情報を先行反映
			UpdateCastState(ref state, addPoint);
			Debug.LogFormat("[AddCastPoint] addPont:{0} point:{1} per:{2}", itemRecord.value, addPoint, state.expPer);

			//徐々に増加
			state.effect.TryUpdateOmen(state.expPer);
		}

		/// <summary>
		/// ポイント状態の更新
		/// </summary>
		/// <param name="state"></param>
		/// <param name="totalPoint"></param>
		private void UpdateCastState(ref CastState state, int totalPoint)
		{
			//表面のポイント更新
			state.totalPoint = totalPoint;
			// needExp is 0 or negative at the top level, where level+1 has no row and maxPoint
			// stays 0; progress is then forced to 0.
			if (state.needExp > 0)
			{
				// This is float division and is not clamped. Example: thresholds of 100 at level 3
				// and 250 at level 4 with 175 points give needExp 150 and expPer (175-100)/150 =
				// 0.5. A total past 250 gives more than 1, and one below 100 gives a negative
				// value.
				state.expPer = (totalPoint - state.nowLevelThreshold) / state.needExp;
			}
			else
			{
				state.expPer = 0;
			}
		}

		/// <summary>
		/// レベル関連情報の更新
		/// </summary>
		/// <param name="state"></param>
		/// <param name="level"></param>
		/// <param name="totalPoint"></param>
		private void SetLevelCastState(ref CastState state, int level, int totalPoint)
		{

			//成長タイプのテーブルがある場合
			if (this.levelTableDic.ContainsKey(state.growthType))
			{
				LevelTableData table = this.levelTableDic[state.growthType];

				//現在のレベルの必要ポイント
				int threshold = 0;
				if (table.table.ContainsKey(level))
				{
					threshold = table.table[level];
				}
				//次のレベルの必要ポイント
				int maxPoint = 0;
				if (table.table.ContainsKey(level + 1))
				{
					maxPoint = table.table[level + 1];
				}

				state.level = level;
				state.nowLevelThreshold = threshold;
				state.needExp = maxPoint - threshold;
			}
			UpdateCastState(ref state, totalPoint);

		}

		public object GetLevelAsset(int styleId, int level)
		{
			if (this.styleDic.ContainsKey(styleId))
			{
				if (this.styleDic[styleId].assets != null)
				{
					Dictionary<string, object> dic = this.styleDic[styleId].assets;

					// Level 2 looks up the key "equip_level_2". The method returns null for an
					// unknown style, unloaded assets or a missing key.
					string header = string.Format(ASSET_LEVEL_TOP + "{0}", level);
					if (dic.ContainsKey(header))
					{
						return dic[header];
					}
				}
			}
			return null;
		}

		public object GetOmenAsset(int styleId, int step)
		{
			if (this.styleDic.ContainsKey(styleId))
			{
				if (this.styleDic[styleId].assets != null)
				{
					Dictionary<string, object> dic = this.styleDic[styleId].assets;

					// The key is the prefix plus the step number, for example step 1 gives
					// "effect_omen_1"; the misses follow the same null rules as GetLevelAsset.
					string header = ASSET_OMEN_TOP + step.ToString();
					if (dic.ContainsKey(header))
					{
						return dic[header];
					}
				}

			}
			return null;
		}

		public object GetLeveUpAsset(int styleId)
		{
			if (this.styleDic.ContainsKey(styleId))
			{
				if (this.styleDic[styleId].assets != null)
				{
					Dictionary<string, object> dic = this.styleDic[styleId].assets;

					// Uses a single fixed key, so every level-up of a style shares one asset.
					string header = ASSET_LEVEL_UP;
					if (dic.ContainsKey(header))
					{
						return dic[header];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// スタイル文字取得
		/// </summary>
		/// <param name="uuid"></param>
		/// <returns></returns>
		public string GetCastStyle(string uuid)
		{
			// A known character returns its own style's string, or empty if that style is missing.
			// An unknown uuid falls back to style 0's string.
			if (this.castDic.ContainsKey(uuid))
			{
				int styleId = this.castDic[uuid].styleId;
				if (this.styleDic.ContainsKey(styleId))
				{
					return this.styleDic[styleId].styleStr;
				}
			}else if (this.styleDic.ContainsKey(0))
			{
				return this.styleDic[0].styleStr;
			}
			return string.Empty;
		}

		public string GetCastStyleName(string uuid)
		{
			// Unlike GetCastStyle, there is no fallback: an unknown uuid or style returns an empty
			// string.
			if (this.castDic.ContainsKey(uuid))
			{
				int styleId = this.castDic[uuid].styleId;
				if (this.styleDic.ContainsKey(styleId))
				{
					return this.styleDic[styleId].name;
				}
			}
			return string.Empty;
		}
	}
}

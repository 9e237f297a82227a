/*
 * Lazily created singleton that starts tip effects for items and caches their loaded assets.
 * CreateTipEffect looks up the item record, builds the effect name, starts a TipEffect and files
 * it under its category, and FinishTipEffect removes it again. GetEffectAssets serves each asset
 * path from the cache, loading it once from the asset bundle manager.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Core.Asset_Bundle;
using Delta.Network.Master;

namespace Delta.Ui.World
{
	public class TipEffectManager
	{
		public enum TipEffectType
		{
			NONE,
			STYLE,
			SHOOT,
			TEXT,
			FALL,

			MAX
		}

		private static TipEffectManager instance;

		private Dictionary<string, Dictionary<string, object>>			effectAssetDic			=				new Dictionary<string, Dictionary<string, object>>();
		private Dictionary<TipEffectType, List<TipEffect>> tipEffectDic = new Dictionary<TipEffectType, List<TipEffect>>();

		public static TipEffectManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new TipEffectManager();
					instance.Initialize();
				}

				return instance;
			}
		}

		private void Initialize()
		{
			// Builds one list per category from NONE up to but not including MAX, so each of those
			// categories can be indexed in tipEffectDic.
			for (TipEffectType tipType = TipEffectType.NONE; tipType < TipEffectType.MAX; tipType++)
			{
				tipEffectDic.Add(tipType, new List<TipEffect>());
			}
		}

		private string GetEffectName(string targetUuid, ItemRecord tipData)
		{
			string castStyle = CastManager.Instance.GetCastStyle(targetUuid);
			// STYLE effects have one variant per cast style: effectName "x" with style "y" gives
			// "x_y".
			if (tipData.category == (int)TipEffectType.STYLE)
			{
				return tipData.effectName + "_" + castStyle;
			}
			else
			{
				return tipData.effectName;
			}
		}

		public void CreateTipEffect(int itemId, string useUuid, string targetUuid, Vector3 usePos, Vector3 targetPos)
		{
			// Nothing is created when the app config turns tip effects off or the item's category
			// is NONE.
			if (!AppConfig.Instance.tipEffect)
			{
				return;
			}

			ItemRecord tipData = Singleton<InventoryMasterManager>.Instance.GetItemMaster(itemId);
			
			if (tipData.category == (int)TipEffectType.NONE)
			{
				return;
			}

			string effectName = GetEffectName(targetUuid, tipData);

			TipEffect tipEffect = new TipEffect();
			tipEffect.Start(effectName, useUuid, targetUuid, usePos, targetPos);

			TipEffectType effectType = (TipEffectType)tipData.category;
			tipEffectDic[effectType].Add(tipEffect);
		}

		public void FinishTipEffect(TipEffect tipEffect)
		{
			foreach (List<TipEffect> list in tipEffectDic.Values)
			{
				if (list.Contains(tipEffect))
				{
					list.Remove(tipEffect);
					return;
				}
			}
		}

		public void GetEffectAssets(string assetPath, AssetBundleManager.AssetBundlePackageLoaded callback)
		{
			if (effectAssetDic.ContainsKey(assetPath))
			{
				callback(effectAssetDic[assetPath]);
			}
			else
			{
				SingletonMonoBehaviour<AssetBundleManager>.getInstance.StartLoadAssetBundlePackage(assetPath, (objDic) =>
				{
					// The package is cached before the callback runs, so later requests for this
					// path are answered at once until ClearEffectAssets.
					effectAssetDic[assetPath] = objDic;
					callback(objDic);
				}, true, false);
			}
		}

		public void ClearEffectAssets()
		{
			effectAssetDic.Clear();
		}
	}
}

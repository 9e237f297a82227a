/*
 * Loads sprite atlases from asset bundles under the "spriteatlas/" path and keeps them by name. It
 * also serves sprites from those atlases, with a second cache keyed by atlas and sprite name.
 * Initialize hooks Unity's atlasRequested event so late-bound atlases are answered from the same
 * dictionary. An atlas must already be loaded by one of the two load methods, or the request gets
 * no callback. GetSprite likewise returns null until its atlas is loaded.
 */
using System.Collections.Generic;
using Delta.Core.Asset_Bundle;
using UnityEngine;
using UnityEngine.U2D;
using Delta.Core.Utility;

public class AtlasManager : SingletonMonoBehaviour<AtlasManager>
{
	private const string SpriteAtlasFolder_AB = "spriteatlas/";

	/// <summary>
	/// Keyed by the atlas name exactly as passed to the loaders, while the atlasRequested handler
	/// looks keys up in lowercase, so only lowercase names match there.
	/// </summary>
	private Dictionary<string, SpriteAtlas> spriteAtlasDic = new Dictionary<string, SpriteAtlas>();

	/// <summary>
	/// Keyed "atlas/sprite": "icons" and "star" give "icons/star"; only non-null sprites are
	/// stored, so a miss is looked up again on the next call.
	/// </summary>
	private Dictionary<string, Sprite> spriteDic = new Dictionary<string, Sprite>();

	private void Awake()
	{
		base.Awake();
		Initialize();
	}

	public void Initialize()
	{
		// Each call adds one more handler, and Awake already makes one call.
		SpriteAtlasManager.atlasRequested += delegate(string tag, System.Action<SpriteAtlas> cal)
		{
			string key = tag.ToLower();
			if (spriteAtlasDic.ContainsKey(key))
			{
				SpriteAtlas spriteAtlas = spriteAtlasDic[key];
				if (spriteAtlas != null)
				{
					cal(spriteAtlas);
				}
			}
		};
	}

	public void LoadSpriteAtlasFromAssetBundle(string atlasName, System.Action complete)
	{
		if (spriteAtlasDic.ContainsKey(atlasName))
		{
			if (complete != null)
			{
				complete();
			}
		}
		else
		{
			SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundle<SpriteAtlas>("spriteatlas/" + atlasName, delegate(SpriteAtlas atlas)
			{
				// An atlas stored under the same name while this load was running is replaced.
				spriteAtlasDic[atlasName] = atlas;
				if (complete != null)
				{
					complete();
				}
			}, true, false);
		}
	}

	public void LoadSpriteAtlasFromAssetBundle(string[] atlasName, System.Action complete)
	{
		List<string> list = new List<string>();
		string[] array = atlasName;
		foreach (string text in array)
		{
			if (!spriteAtlasDic.ContainsKey(text))
			{
				string item = "spriteatlas/" + text;
				list.Add(item);
			}
		}
		// When every requested name is already cached, complete runs immediately and nothing is
		// loaded.
		if (list.Count == 0)
		{
			if (complete != null)
			{
				complete();
			}
		}
		else
		{
			SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundle(list.ToArray(), delegate(Dictionary<string, object> atlasDic)
			{
				foreach (KeyValuePair<string, object> item2 in atlasDic)
				{
					// Bundle results are keyed by full path, so "spriteatlas/icons" is stored as
					// "icons".
					string[] array2 = item2.Key.Split('/');
					if (array2.Length != 0)
					{
						string key = array2[array2.Length - 1];
						spriteAtlasDic[key] = (SpriteAtlas)item2.Value;
					}
				}
				if (complete != null)
				{
					complete();
				}
			}, true, false);
		}
	}

	public Sprite GetSprite(string atlasName, string spriteName)
	{
		string key = atlasName + "/" + spriteName;
		if (spriteDic.ContainsKey(key))
		{
			return spriteDic[key];
		}
		if (spriteAtlasDic.ContainsKey(atlasName))
		{
			Sprite sprite = spriteAtlasDic[atlasName].GetSprite(spriteName);
			if (sprite != null)
			{
				spriteDic.Add(key, sprite);
			}
			return sprite;
		}
		return null;
	}
}

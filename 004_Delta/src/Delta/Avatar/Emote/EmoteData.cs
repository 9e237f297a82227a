/*
 * Defines a serializable record describing one emote: its motion and effect asset bundle names,
 * icon, sort order, when it may be used (seated, free distribution, usable flag), and how long its
 * effect lasts.
 */
using System;
using UnityEngine;

namespace Delta.Avatar.Emote
{
	[System.Serializable]
	public class EmoteData
	{
		public int ID;						// エモートモーションID
		public int SortNo;
		public string Name;					// モーション名称
		public string IconName;				// アイコン名（空白アイコンを指定したい場合は指定しない。カタログ側でDefaultIconを指定すること）
		public string AssetBundleName;		// モーションファイルのアセットバンドル名
		public string MotionName;			// モーション名
		public string EffectName;			// エフェクトファイルのアセットバンドル名
		public string publicStarted;
		public string publicEnded;
		public bool isUserFree;				// 配布可能
		public bool isOnChair;				// 座り中が利用可能か
		public float EffectEndTime;			// エフェクト終了時間
		public bool isUsable;				// 使用可能か
	}
}

/*
 * Holds the limit settings: a target frame rate and a list of level entries, each pairing a level
 * number with a maximum avatar count. The asset is loaded once from Resources and shared through
 * Instance, which AvatarDisplayLimit reads for its FPS target and per-level limits.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar
{
    /// <summary>
    /// アバター表示制限レベルごと設定
    /// </summary>
    [System.Serializable]
    public class AvatarDisplayLevel
    {
        /// <summary>
        /// 表示制限レベル
        /// </summary>
        [Tooltip("アバター表示制限レベル")]
        public int level = 0;
        /// <summary>
        /// 表示制限数
        /// </summary>
        [Tooltip("アバター表示制限数")]
        public int limitNumber = 0;
    }

    /// <summary>
    /// アバター表示制限設定データ
    /// </summary>
    [CreateAssetMenu(fileName = "AvatarDisplayLimitData", menuName = "ScriptableObject/AvatarDisplayLimitData")]
    public class AvatarDisplayLimitData : ScriptableObject
    {
        /// <summary>
        /// リソース保管場所
        /// </summary>
        private static readonly string DATA_PATH = "ScriptableObject/AvatarDisplayLimitData";

        /// <summary>
        /// リソースデータ
        /// </summary>
        private static AvatarDisplayLimitData instance_ = null;

        /// <summary>
        /// ターゲットFPS
        /// </summary>
        public int targetFPS = 60;

        /// <summary>
        /// 表示制限レベルごと設定
        /// </summary>
        public List<AvatarDisplayLevel> targetLevelParam = new List<AvatarDisplayLevel>();

        /// <summary>
        /// アバター表示制限情報
        /// </summary>
        public static AvatarDisplayLimitData Instance
        {
            get
            {
                // Loads lazily on first access. When the asset is missing, a blank instance with
                // targetFPS 60 and no levels is created and cached, so the warning appears once
                // and GetLimitData later finds no level.
                if (instance_ == null)
                {
                    AvatarDisplayLimitData asset = Resources.Load<AvatarDisplayLimitData>(DATA_PATH);
                    if (asset == null) {
                        Debug.LogWarning("AvatarDisplayLimitData.Instance > Failed to load AvatarDisplayLimitData. path=" + DATA_PATH);
                        asset = ScriptableObject.CreateInstance<AvatarDisplayLimitData>();
                    }
                    instance_ = asset;
                }
                return instance_;
            }
        }
    }
}

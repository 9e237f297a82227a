/*
 * Keeps a list of fixed-phrase entries and three string lists in one ScriptableObject asset,
 * loaded from Resources and cached in a static field. Instance loads the asset on first use and
 * Initialize can load it ahead of time; both go through LoadFile, which sets the cache itself.
 * Each FixedPhrase holds integer numbers whose names point at those string lists, plus a world
 * index and join limits.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 定型文から使われる数値などの定型文情報を保存したデータ
    /// </summary>
    [CreateAssetMenu(fileName = "FixedPhraseData", menuName = "ScriptableObject/FixedPhraseData", order = 0)]
    public class FixedPhraseData : ScriptableObject
    {
        private const string PATH = "ScriptableObject/FixedPhraseData";

        public List<FixedPhrase> fixedPhraseList = new List<FixedPhrase>();
        public List<string> labelList = new List<string>();
        public List<string> titleList = new List<string>();
        public List<string> profileList = new List<string>();

        private static FixedPhraseData instance;

        public static FixedPhraseData Instance
        {
            get
            {
                if (instance != null || LoadFile() != null)
                {
                    return instance == null ? null : instance;
                }
                else
                {
                    Debug.Log("定型文データ読み込み失敗");
                }

                return null;
            }
        }

        public static void Initialize()
        {
            instance = LoadFile();
        }

        private static FixedPhraseData LoadFile()
        {
            // LoadFile assigns the static field itself. If the asset is missing, instance stays
            // null and the next Instance access tries the load again.
            instance = Resources.Load<FixedPhraseData>(PATH);
            return instance == null ? null : instance;
        }
    }

    [System.Serializable]
    public class FixedPhrase
    {
        [Tooltip("ID")] public int id;
        [Tooltip("定型文パターン番号")] public int labelIndex;
        [Tooltip("タイトル番号")] public int titleIndex;
        [Tooltip("紹介文番号")] public int profileIndex;
        [Tooltip("ワールドID")] public int worldIndex;
        [Tooltip("入室上限数")] public int maxJoin;
        [Tooltip("入室下限数")] public int minJoin;
    }
}

/*
 * Serializable table of keystore file names, passwords and alias names, one row per product id and
 * build mode, looked up the same way as AppParam.
 */
using UnityEngine;
using System;

namespace Delta
{
    /// <summary>
    /// キーストアパラメータリスト
    /// </summary>
    [Serializable]
    public class KeystoreParam
    {
        public Data[] datas;

        [Serializable]
        public class Data
        {
            public int number;
            public string productId;
            public string buildMode;
            public string keystore_name;
            public string keystore_pass;
            public string keystore_alias_name;
            public string keystore_alias_pass;
        }

        // 該当するパーソナルデータを持ってくる
        public Data GetData(string productId, string buildMode)
        {
            // 配列
            for (int i = 0; i < datas.Length; i++)
            {
                Data data = datas[i];
                // The first row in array order matching both keys wins. A null datas throws, and
                // no match returns null.
                if (data.productId == productId && data.buildMode == buildMode)
                {
                    return data;
                }
            }
            return null;
        }
    }

}

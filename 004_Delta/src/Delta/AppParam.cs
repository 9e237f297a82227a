/*
 * Holds the per-build application settings table and picks one row by product id and build mode.
 * Each row carries product identity, a version string and build number for each platform, signing
 * ids, Firebase config file names and icon paths.
 */
using UnityEngine;
using System;

namespace Delta
{
    /// <summary>
    /// アプリケーションビルドごとのパラメータリスト
    /// </summary>
    [Serializable]
    public class AppParam
    {
        /// <summary>
        /// Must be assigned before GetData is called. A null array throws on Length, and an empty
        /// one makes every lookup return null.
        /// </summary>
        public Data[] datas;

        [Serializable]
        public class Data
        {
            public int number;
            public string productId;
            public string buildMode;
            public string companyName;
            public string productName;
            public string version_windows;
            public int build_number_windows;
            public string version_mac;
            public int build_number_mac;
            public string version_android;
            public int build_number_android;
            public string version_ios;
            public int build_number_ios;
            public string version_vive;
            public int build_number_vive;
            public string bundleId;
            public string bundleId_android;
            public string signingTeamId;
            public string profileId;
            public string profileType;
            public string firebaseNameJson; //  Google-Service JSON
            public string firebaseNamePlist;  //  GoogleService-Info, plist

            // Application Icons
            public string icon_pc_1024;  // Complete size 1024x1024
            public string icon_ios_1024; // Complete size 1024x1024
            public string icon_ios_180;
            public string icon_android_adaptive_432_bg;  // Foreground and Background size 432x432
            public string icon_android_adaptive_432_fg;  // Foreground and Background size 432x432
            public string icon_android_legacy_192;  // Complete size 192x192
            public string icon_android_round_192;  // Complete size 192x192
        }

        // 該当するパーソナルデータを持ってくる
        public Data GetData(string productId, string buildMode)
        {
            // 配列
            for (int i = 0; i < datas.Length; i++)
            {
                // Rows are tested in array order, and the first whose productId and buildMode both
                // equal the arguments is returned, so a later row with the same pair is never
                // reached.
                Data data = datas[i];
                // The string comparison is ordinal and case-sensitive, e.g. "Release" does not
                // match "release".
                if (data.productId == productId && data.buildMode == buildMode)
                {
                    return data;
                }
            }
            // Null means no row matched, and callers must check for it before reading any field.
            return null;
        }
    }

}

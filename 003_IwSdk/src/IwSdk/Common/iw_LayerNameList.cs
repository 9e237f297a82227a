/*
 * A static lookup for layer names: a fixed array whose positions serve as indices, with empty
 * strings holding unused slots, plus a replaceable name for the layer the player is shown on.
 */
using IwSdk.Common;
using UnityEngine;

namespace IwSdk.Common
{
    public class IW_LayerNameList : MonoBehaviour
    {
        // レイヤー名を変更する場合は、プロジェクトの設定でLayerの名前を書き換えてください。空白はそのまま残してください。

        // [19] 以降は後方互換を考慮して続けて登録して、index番号をずらすことを避けるように運用してください。

        private static string playerLayerName_ = ("Delta_Player");   // プレイヤー表示用レイヤー（カメラで移さなくするため）

        /// <summary>
        /// The array holds 23 entries, indices 0 to 22, read by position, so inserting or removing
        /// one shifts every later index. The field is readonly but its elements can still be
        /// reassigned.
        /// </summary>
        public static readonly string[] layerNames = {
            "InspixWorld_Player",                           // 00 player
            "InspixWorld_PlayerLocal",                      // 01 player local
            "InspixWorld_Minigame",                         // 02 minigame
            "InspixWorld_DebugCameraUI",                    // 03 debug camera UI
            "InspixWorld_System1",                          // 04 sytem1
            "",                                             // 05 
            "InspixWorld_IWCinemachineCamera",              // 06 IW CinemachineCamera
            "InspixWorld_UserCinemachineCamera",            // 07 
            "",                                             // 08 
            "",                                             // 09 
            "",                                             // 10 
            "",                                             // 11 
            "",                                             // 12 
            "",                                             // 13 
            "",                                             // 14 
            "",                                             // 15 
            "",                                             // 16 
            "",                                             // 17
            "",                                             // 18 
            "",                                             // 19
            "",                                             // 20
            "",                                             // 21
            ""                                              // 22
        };

        // プレイヤー用レイヤの名称を返却する
        public static string GetPlayerLayer()
        {
            // This returns the built-in name until SetPlayerLayerName replaces it.
            return playerLayerName_;
        }
        // プレイヤー用レイヤの名称を設定する
        public static void SetPlayerLayerName(string layerName)
        {
            // No check is made, so a null or empty name is stored as given and later returned by
            // GetPlayerLayer.
            playerLayerName_ = layerName;
        }
    }
}

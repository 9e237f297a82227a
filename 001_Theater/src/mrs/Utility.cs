/*
 * Static helpers that wrap Unity's SceneManager to load scenes by name or build index and to read
 * the active scene, plus a byte-to-hex formatter.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Text;

namespace mrs
{
    public class Utility
    {
        /**
         * @brief 指定したシーン名のシーンを読み込む。
         */
        public static void LoadScene(string name)
        {
            SceneManager.LoadScene(name);
        }
        /**
         * @brief 指定したビルドインデックスのシーンを読み込む。
         */
        public static void LoadScene(int index)
        {
            SceneManager.LoadScene(index);
        }
        /**
         * @brief 現在読み込んでいるシーン名を取得する。
         */
        public static string GetSceneName()
        {
            return SceneManager.GetActiveScene().name;
        }
        /**
         * @brief 現在読み込んでいるビルドインデックスを取得する。
         */
        public static int GetSceneIndex()
        {
            return SceneManager.GetActiveScene().buildIndex;
        }
        /**
         * @brief byte配列 -> 16進数文字配列に変換する。
         */
        public static string ToHex(byte[] data, uint data_len)
        {
            // Each byte becomes two uppercase hex digits, hence the capacity of data_len * 2.
            // Example: {0x0A, 0xFF} gives "0AFF". data_len must not exceed data.Length.
            StringBuilder sb = new StringBuilder((int)data_len * 2);
            for (uint xI = 0; xI < data_len; xI++)
            {
                sb.Append(string.Format("{0:X2}", data[xI]));
            }
            return sb.ToString();
        }
        public static string ToHex(byte[] data)
        {
            return ToHex(data, (uint)data.Length);
        }
    }
}

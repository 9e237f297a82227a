/*
 * Builds full paths for saved screenshots under Application.persistentDataPath, and opens the
 * share popup with a message, an optional URL and an optional image path.
 */
using UnityEngine;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Device;

using Delta.Avatar;
using Delta.Core.Language;

namespace Delta.Core.Utility
{
    public class ShareHandler
    {
        /// <summary>
        /// スクリーンショットの保存名から保存先のフルパスを取得する
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns>保存先のフルパス</returns>
        public static string GetScreenshotsPath(string imageName)
        {
            // Example: an imageName of shot.png gives the persistent data path followed by
            // /shot.png; the name is not checked.
            return string.Format("{0}/{1}", Application.persistentDataPath, imageName);
        }

        /// <summary>
        /// POPUPを出して直接シェアする
        /// </summary>
        /// <param name="message">メッセージ(環境によっては使われないので注意)</param>
        /// <param name="url">URL(環境によっては使われないので注意)</param>
        /// <param name="imagePath">画像参照用パス</param>
        public static void Share(string message, string url = null, string imagePath = null)
        {
            // The popup is opened by the name PC_SharePopup and cast to PopupShareSelect, so that
            // prefab must carry that component.
            var popup = (PopupShareSelect)PopupManager.Instance.OpenPopup("PC_SharePopup", false);
            popup.Initialize(message, url, imagePath);
        }
    }
}

/*
 * Holds two static helpers: one opens a URL locally, or forwards it over the cloud-gaming data
 * channel when running under cloud gaming, and one formats a byte count with B, KB, MB or GB
 * units.
 */
namespace Delta.Core.Utility
{
    using Delta.CloudGaming;
    using UnityEngine;
    using UnityEngine.Assertions;

    public class DeltaUtility
    {
        private static readonly string[] Unit = { "B", "KB", "MB", "GB" };

        public static void OpenUrl(string url)
        {
            if (AppConfig.IsCloudGaming)
            {
                // Under cloud gaming the URL is sent as an "OpenUrl" message on the custom data
                // channel rather than opened locally.
                SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("OpenUrl", url);
            }
            else
            {
                Application.OpenURL(url);
            }
        }

        /// <summary>
        /// Divides by standard until the value is at most standard or the unit reaches GB. For
        /// 1536000, dividing gives 1500 KB, then about 1.4648 MB, printed as "1.46 MB"; 1024 stays
        /// "1024 B".
        /// </summary>
        public static string ToReadableSize(double size, int scale = 0, int standard = 1024)
        {
            while (true)
            {
                if (scale == Unit.Length - 1 || size <= standard)
                {
                    return string.Format("{0:.##} {1}", size, Unit[scale]);
                }

                size /= standard;
                scale++;
            }
        }
    }
}

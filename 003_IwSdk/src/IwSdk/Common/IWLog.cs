using System.Security;
using UnityEngine;

namespace IwSdk.Common
{
    /// <summary>
    /// Native to IwSdk.IwLog
    /// </summary>
    public class IWLog
    {
        /// <summary>
        /// LogLevel
        /// </summary>
        public enum Access : ulong
        {
            /// <summary>
            /// A bit mask: each level is a separate bit, and a message prints when its bits overlap
            /// the enabled mask.
            /// </summary>
            DEFAULT = 1,
            FILE = 2,
            MODEL = 4,
            /// <summary>
            /// DEVELOP and USER0 sit above bit 31, so OrLogLevel cannot turn them on.
            /// </summary>
            DEVELOP = 1ul << 32,
            USER0 = 1ul << 33
        };

        /// <summary>
        /// Levels for the SDK's own debug messages.
        /// </summary>
        public static class Level
        {
            public const ulong DebugLog = (ulong)Access.DEVELOP;
        }
        /// <summary>
        /// DEVELOP is on at start, so the default level of Log, Warning and Error prints until the
        /// mask changes.
        /// </summary>
        private static ulong mLogLevel = (ulong)(Access.DEVELOP | Access.DEFAULT | Access.FILE | Access.MODEL);

        /// <summary>
        /// ログレベルを投入する.
        /// </summary>
        /// <param name="level"> 論理ORで重ねたログレベル１６進数32桁指定（上位、下位16桁ずつ）</param> 
        public static void OrLogLevel(ulong level)
        {
            // Only the lower 32 bits can be added here, and bits are never cleared, so levels can
            // only accumulate.
            mLogLevel |= level & 0xFFFFFFFF;
        }

        /// <summary>
        ///  ログ表示
        /// </summary>
        /// <param name="log"> ログメッセージ </param>
        /// <param name="level"> ログレベル </param>
        public static void Log(string log, ulong level = (ulong)Access.DEVELOP)
        {
            if ((level & mLogLevel) != 0)
            {
                Debug.Log(log);
            }
        }

        /// <summary>
        ///  ログ表示
        /// </summary>
        /// <param name="log"> ログメッセージ </param>
        /// <param name="level"> ログレベル </param>
        public static void Warning(string log, ulong level = (ulong)Access.DEVELOP)
        {
            if ((level & mLogLevel) != 0)
            {
                Debug.LogWarning(log);
            }
        }

        /// <summary>
        ///  ログ表示
        /// </summary>
        /// <param name="log"> ログメッセージ </param>
        /// <param name="level"> ログレベル </param>
        public static void Error(string log, ulong level = (ulong)Access.DEVELOP)
        {
            if ((level & mLogLevel) != 0)
            {
                Debug.LogError(log);
            }
        }
    }
}

using UnityEngine;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Core.Internet;

namespace Delta.Core.ExternalProcess
{
    /// <summary>
    /// ExternalProcessInfomation
    /// </summary>
    [CreateAssetMenu(menuName = "ScriptableObject/ExternalProcessInfomation", fileName = "ExternalProcessInfomation")]
    public class ExternalProcessInfomation : ScriptableObject
    {
        /// <summary>
        /// gitlog
        /// </summary>
        public string gitlog;
        /// <summary>
        /// gitHash
        /// </summary>
        public string gitHash;
        /// <summary>
        /// Build Mode
        /// </summary>
        public string buildMode;
        /// <summary>
        /// Build Date
        /// </summary>
        public string buildDate;

    }

}

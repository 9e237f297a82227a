/*
 * Declares a NodeBase-derived microphone node holding two icon object arrays, a settable MicMute
 * flag and a private permission flag, with no methods.
 */
using Delta.Avatar.Lipsync;
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    public class NodeMicrophone : NodeBase
    {
        [SerializeField]
        private GameObject[] micIcon;
        [SerializeField]
        private GameObject[] mic_Overlay;
        public bool MicMute { get; set; }
        private bool micPermission;
    }
}

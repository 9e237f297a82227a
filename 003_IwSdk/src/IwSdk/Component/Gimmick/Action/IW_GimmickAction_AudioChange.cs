/*
 * Describes a ChangeSound gimmick action. It holds the target IW_Sound, the kind of change, a
 * clip, a volume, loop and play-start flags, an index and a writable serial id. Reset restores
 * only part of these, and the action opts out of receiver correction.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_AudioChange : IW_GimmickActionCluster
    {
        [SerializeField]
        public IW_Sound _soundData   = null;
        [SerializeField]
        public IW_Sound.eSET_TYPE _setType      = IW_Sound.eSET_TYPE.NONE;
        [SerializeField]
        public AudioClip _setAudioClip = null;
        [SerializeField]
        public float _setVolume    = 1.0f;
        [SerializeField]
        public bool  _setClipLoop  = false;
        [SerializeField]
        public bool  _clipPlayStart= false;
        [SerializeField]
        public int   _index        = 0;

        // Volumeに加算するのをコリゴリと処理するための
        [SerializeField]
        private uint serialId_;
        public uint SerialId
        {
            get
            {
                return serialId_;
            }
            set
            {
                serialId_ = value;
            }
        }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.ChangeSound;
        }

        protected override void OnReset()
        {
            base.OnReset();
            _soundData    = null;
            _setType      = IW_Sound.eSET_TYPE.NONE;
            _setAudioClip = null;
            // _setClipLoop, _clipPlayStart, _index and the serial id keep their values through
            // reset.
            _setVolume    = 1.0f;
        }
        /// <summary>
        /// Returns false for any gimmick and trigger passed in.
        /// </summary>
        public override bool CorrectReceiver(IW_GimmickBase gimmic, IW_GimmickTriggerCluster trigger)
		{
            // Reset影響下からはずすぅ
            return false;
		}
    }
}

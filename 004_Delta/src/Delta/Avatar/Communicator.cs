/*
 * Holds a heartbeat id and sends it for an avatar over RPC, while also applying it to that
 * avatar's sync object locally. SendCommunicationHeart uses the local player's synced avatar when
 * no target is passed.
 */
using Delta.Core.Utility;
using Delta.Network.RealTime;
using UnityEngine;

namespace Delta.Avatar
{
    public class Communicator 
    {
        // 心拍のID
        public enum HeartId
        {
            None = 0,
            Talk,       // 会話
        }

        // フラグ
        private bool enabled_;
        /// <summary>
        /// SendCommunicationHeart does not check this flag.
        /// </summary>
        public bool enabled
        {
            get
            {
                return this.enabled_;
            }
            set
            {
                this.enabled_ = value;
            }
        }

        // n秒周期のイベントのID
        private HeartId heartId_;
        public HeartId heartId
        {
            get
            {
                return this.heartId_;
            }
            set
            {
                this.heartId_ = value;
            }
        }

        /// <summary>
        /// 心拍情報の送信
        /// </summary>
        public void SendCommunicationHeart(MunObjSync sync = null )
        {
            // With no avatar passed and no self avatar registered, sync stays null and both calls
            // below are skipped.
            if ( sync == null )
            {
                sync = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            }

            // RPCで心拍情報送信
            sync?.RpcSend_CommunicationHeart(this.heartId_ );

            // 送信時にセリフを出す(各クライアントごとに出されるタイミングが多少違うみたいなので明示的に送信時に更新)
            sync?.SetCommunicatorHeartId( this.heartId_ );

        }

    }

}

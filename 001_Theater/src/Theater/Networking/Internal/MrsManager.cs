/*
 * Unity component that owns the lifetime of the native mrs library. Awake initializes the core and
 * the room client, then sets the send-queue size and CRC32 option. Update pumps the library every
 * frame and flushes pending RPC requests at most once per SendInterval seconds. OnDestroy
 * disconnects, clears pending RPCs and finalizes in reverse order of initialization.
 */
using mrs;
using UnityEngine;

namespace Theater.Networking.Internal {
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class MrsManager: MonoBehaviour {
        // mrs_mru_set_sendq_size に渡す定数
        private const uint MRU_SENDQ_SIZE = 2048;
        
        // mrs_mru_set_crc32_enabled に渡す定数
        private const bool MRU_CRC32_ENABLED = false;
        
        private float lastSendTime;
        public float SendInterval = 0.02f;

        private void Awake()
        {
            Mrs.mrs_initialize();
            MrsRoomClient.mrs_room_client_initialize();

            Mrs.mrs_mru_set_sendq_size(MRU_SENDQ_SIZE);
            Mrs.mrs_mru_set_crc32_enabled(MRU_CRC32_ENABLED);
        }

        private void Update()
        {
            Mrs.mrs_update();
            var time = Time.realtimeSinceStartup;
            // A false return from SendRPCRequest leaves lastSendTime unchanged, so the next frame
            // retries at once.
            if(time - lastSendTime > SendInterval) {
                if(MrsNetworkCore.SendRPCRequest()) {
                    lastSendTime = time;
                }
            }
        }

        private void OnDestroy()
        {
            if(MrsNetworkCore.IsConnected) {
                MrsNetwork.DisconnectServer();
            }
            MrsNetworkCore.ClearRPCRequest();
            MrsRoomClient.mrs_room_client_finalize();
            Mrs.mrs_finalize();
        }

        private void OnApplicationPause(bool pause) {
            if(!pause) Mrs.mrs_update_keep_alive();
        }
    }
}

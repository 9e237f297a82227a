/*
 * Static wrappers over MrsNetworkCore's connection, room and recording calls; the new modifier
 * hides the base members of the same names, and ConnectServer and JoinRoom pass on the core's
 * success flag.
 */
using UnityEngine;
using mrs;

namespace Theater
{
    public class MrsNetwork : MrsNetworkCore
    {
        public static bool ConnectServer(Mrs.MrsConnectionType type, string host, ushort port, uint timeoutMsec)
        {
            if (MrsNetworkCore.ConnectServer(type, host, port, timeoutMsec))
            {
                return true;
            }

            return false;
        }

        public static new void DisconnectServer()
        {
            MrsNetworkCore.DisconnectServer();
        }

        public static bool JoinRoom(ulong roomID, JoinPlayerSettings playerSettings)
        {
            if (MrsNetworkCore.JoinRoom(roomID, playerSettings))
            {
                return true;
            }

            return false;
        }

        public static new void LeaveRoom()
        {
            MrsNetworkCore.LeaveRoom();
        }


        public static new void StartRecording()
        {
            MrsNetworkCore.StartRecording();
        }

        /// <summary>
        /// When no filename is given, an empty string is passed to the core unchanged.
        /// </summary>
        public static new void EndRecording(string filename = "")
        {
            MrsNetworkCore.EndRecording(filename);
        }
    }
}

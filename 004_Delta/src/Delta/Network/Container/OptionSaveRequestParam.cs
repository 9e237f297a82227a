/*
 * Serializable set of eleven independent boolean flags: two public-status switches for online and
 * friend status, and nine receive switches for rooms, messages, friend requests, invitations,
 * ticket lotteries and circle requests.
 */
using System;

namespace Delta.Network.Container
{
    [Serializable]
    public struct OptionSaveRequestParam
    {
        public bool onlinePublicStatus;
        public bool friendPublicStatus;
        public bool receiveToAll;
        public bool receiveOpenRoom;
        public bool receiveOpenTicketRoom;
        public bool receiveDirectMessage;
        public bool receiveFriendRequest;
        public bool receiveInviteRoom;
        public bool receiveTicketLottery;
        public bool receiveInviteCircle;
        public bool receiveCircleRequest;
    }
}

/*
 * Serializable set of six boolean switches, one per notification kind, such as information, direct
 * messages, friend requests and circle invitations.
 */
using System;

namespace Delta.Core.Utility
{
    [Serializable]
    public struct NotificationService
    {
        public bool infomation;
        public bool eventOpening;
        public bool recvDirectMessage;
        public bool recvFriendRequest;
        public bool circleInvitation;
        public bool circleMembershipAppl;
    }
}

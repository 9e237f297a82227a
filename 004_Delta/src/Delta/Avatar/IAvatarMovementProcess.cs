/*
 * Movement step contract: implementations adjust the passed position in place through ref.
 */
using UnityEngine;

namespace Delta.Avatar
{
    public interface IAvatarMovementProcess
    {
        void Processing(ref Vector3 movePosition, object param, IKController iKController, bool isControllerHit);
    }
}

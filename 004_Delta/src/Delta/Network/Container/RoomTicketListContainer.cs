/*
 * A MonoBehaviour with empty Start and Update, so attaching it adds no behavior.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class RoomTicketListContainer : MonoBehaviour
    {
        void Start()
        {
        }

        void Update()
        {
        }
    }
}

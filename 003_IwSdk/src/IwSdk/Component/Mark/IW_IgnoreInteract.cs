/*
 * Has no members; other code can only check whether it is attached.
 */
using UnityEngine;

namespace IwSdk.Component.Mark
{
    public class IW_IgnoreInteract : MonoBehaviour
    {
    }
}

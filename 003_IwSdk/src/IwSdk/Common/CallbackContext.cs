/*
 * Empty base type, so a store can hold any request-specific context subclass.
 */
namespace IwSdk.Common
{
    using UnityEngine;
    using IwSdk.Common.Constant;
    using IwSdk.Common;

    public class CallbackContext
    {
    }
}

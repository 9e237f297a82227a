using UnityEngine;

namespace IwSdk.Component.Utility
{
    /// <summary>
    /// Marks an object that the selection outline of a parent gimmick leaves out.
    /// </summary>
    public class IW_OutlineSuppression : MonoBehaviour
    {
    }
}

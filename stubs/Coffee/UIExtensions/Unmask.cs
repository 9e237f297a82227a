// Stands in for UI Extensions' Unmask component (cuts a hole in a parent mask; nothing is drawn here).
using UnityEngine;

namespace Coffee.UIExtensions
{
    public class Unmask : MonoBehaviour
    {
    }
}

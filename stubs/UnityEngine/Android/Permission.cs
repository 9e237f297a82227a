// Stand-in for UnityEngine.Android.Permission: this is no Android device; permissions asked for are granted and kept.
using System.Collections.Generic;

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA", Microphone = "android.permission.RECORD_AUDIO";
        private static readonly HashSet<string> granted = new HashSet<string>();
        public static bool HasUserAuthorizedPermission(string permission) { return granted.Contains(permission); }
    }
}

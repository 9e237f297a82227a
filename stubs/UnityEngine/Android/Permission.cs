// Stand-in for UnityEngine.Android.Permission: this is no Android device; permissions asked for are granted and kept.
using System.Collections.Generic;

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA", Microphone = "android.permission.RECORD_AUDIO";
        public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION", CoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE", ExternalStorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";
        private static readonly HashSet<string> granted = new HashSet<string>();
        public static bool HasUserAuthorizedPermission(string permission) { return granted.Contains(permission); }
        public static void RequestUserPermission(string permission) { granted.Add(permission); }
        public static void RequestUserPermissions(string[] permissions) { foreach (var p in permissions) granted.Add(p); }
    }
}

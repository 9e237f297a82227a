/*
 * Exposes the library's version keys, looks up a version number by key through the native library,
 * and returns a fixed client version string.
 */
using mrs;

namespace Theater.Networking.Internal {
    public class MrsInternalVersion
    {
        public static string MRS_VERSION_KEY = Mrs.MRS_VERSION_KEY;
        public static string MRS_ROOM_VERSION_KEY = MrsRoom.MRS_ROOM_VERSION_KEY;
        static string MRS_CLIENT_VERSION = "1.3.1";

        public static uint GetVersion(string key) {
            return Mrs.mrs_get_version(key);
        }
        public static string GetMrsClientVersion() {
            return MRS_CLIENT_VERSION;
        }
    }
}

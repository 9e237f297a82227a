/*
 * Turns the MunObjSync.NearcastType members for the avatar transform, camera, hands, feet and
 * parent info into ushort constants, so they can serve as numeric keys while keeping the enum's
 * values.
 */
namespace Delta.Network.RealTime
{
    /// <summary>
    /// Keys of the avatar's priority factors (MunObjSync's IWPriorityFactor): the nearcast offsets
    /// of the values they weigh.
    /// </summary>
    public static class PFType
    {
        /// <summary>
        /// As const fields these values are copied into callers at compile time, so a change to
        /// NearcastType reaches other assemblies only after they are rebuilt.
        /// </summary>
        public const ushort AVATAR_TRANSFORM = (ushort)MunObjSync.NearcastType.AVATAR_TRANSFORM;
        public const ushort CAMERA_POS = (ushort)MunObjSync.NearcastType.CAMERA_POS;
        public const ushort CAMERA_ROT = (ushort)MunObjSync.NearcastType.CAMERA_ROT;
        public const ushort LEFT_HAND_POS = (ushort)MunObjSync.NearcastType.LEFT_HAND_POS;
        public const ushort LEFT_HAND_ROT = (ushort)MunObjSync.NearcastType.LEFT_HAND_ROT;
        public const ushort RIGHT_HAND_POS = (ushort)MunObjSync.NearcastType.RIGHT_HAND_POS;
        public const ushort RIGHT_HAND_ROT = (ushort)MunObjSync.NearcastType.RIGHT_HAND_ROT;
        public const ushort LEFT_FOOT_POS = (ushort)MunObjSync.NearcastType.LEFT_FOOT_POS;
        public const ushort LEFT_FOOT_ROT = (ushort)MunObjSync.NearcastType.LEFT_FOOT_ROT;
        public const ushort RIGHT_FOOT_POS = (ushort)MunObjSync.NearcastType.RIGHT_FOOT_POS;
        public const ushort RIGHT_FOOT_ROT = (ushort)MunObjSync.NearcastType.RIGHT_FOOT_ROT;
        public const ushort PARENT_INFO = (ushort)MunObjSync.NearcastType.PARENT_INFO;
    }
}

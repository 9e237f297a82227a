namespace Delta.RoomChange
{
    /// <summary>
    /// Values of a room's volumeControlType: Delta caps other sounds by the room's per-cause
    /// volumes, Normal by the per-connection ones.
    /// </summary>
    public enum VolumeControlTypeDelta
    {
        Normal = 0,
        Delta = 1,
    }
}

/*
 * Six camera view kinds, numbered 0 to 5 from Fps to Fixed.
 */
namespace Delta.Device
{
    public enum CameraViewType
    {
        Fps = 0,
        Tps = 1,
        InCamera = 2,
        OutCamera = 3,
        Free = 4,
        Fixed = 5,
    }
}

/*
 * Camera modes numbered 0 to 5, followed by NumMode, whose value 6 equals the count of modes
 * before it, and then None.
 */
namespace Delta.Device
{
    public enum CameraMode
    {
        Normal = 0,
        Authority = 1,
        Photo = 2,
        ViewProduct = 3,
        NoMove = 4,
        Housing = 5,
        NumMode = 6,
        None = 7,
    }
}

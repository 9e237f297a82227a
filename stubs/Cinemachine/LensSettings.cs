// Stands in for Cinemachine's LensSettings.
namespace Cinemachine
{
    public struct LensSettings
    {
        public static LensSettings Default = new LensSettings { FieldOfView = 40f };

        public float FieldOfView;
    }
}

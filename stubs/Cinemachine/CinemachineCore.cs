// Stands in for Cinemachine's CinemachineCore (its static camera-updated event).
namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        public static CinemachineBrain.BrainEvent CameraUpdatedEvent = new CinemachineBrain.BrainEvent();
    }
}

// Stands in for SRDebugger's IDebugTriggerService (the trigger's place on the screen).
namespace SRDebugger.Services
{
    public interface IDebugTriggerService
    {
        PinAlignment Position { get; set; }
    }
}

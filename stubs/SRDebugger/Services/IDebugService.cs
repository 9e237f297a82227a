// Stands in for SRDebugger's IDebugService (the calls the code makes).
namespace SRDebugger.Services
{
    public interface IDebugService
    {
        bool IsTriggerEnabled { get; set; }
        bool IsDebugPanelVisible { get; }
        void ShowDebugPanel(bool requireEntryCode = true);
    }
}

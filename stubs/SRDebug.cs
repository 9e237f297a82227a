// Stands in for SRDebugger's SRDebug entry point (a debug panel: plain). Init makes the debug and
// trigger services and registers them with SRServiceManager.
using SRDebugger.Services;
using SRF.Service;

public static class SRDebug
{
    public static IDebugService Instance { get; private set; }

    public static void Init()
    {
        if (Instance != null) return;
        var service = new DebugService();
        SRServiceManager.RegisterService<IDebugService>(service);
        SRServiceManager.RegisterService<IDebugTriggerService>(service);
        Instance = service;
    }

    private sealed class DebugService : IDebugService, IDebugTriggerService
    {
        public bool IsTriggerEnabled { get; set; } = true;
        public bool IsDebugPanelVisible { get; private set; }
        public SRDebugger.PinAlignment Position { get; set; }

        public void ShowDebugPanel(bool requireEntryCode = true)
        {
            IsDebugPanelVisible = true;
        }
    }
}

namespace Delta.Core.Utility
{
    /// <summary>
    /// Remembers whether a runtime permission (microphone, camera) was already asked for, so it is
    /// asked once per foreground session; AppStarter clears it when the app resumes.
    /// </summary>
    public static class RuntimePermissionHelper
    {
        public static bool permissionRequested;
    }
}

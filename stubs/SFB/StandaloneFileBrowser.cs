// Stands in for Standalone File Browser's native file dialogs (a device: plain). No one is there to
// pick, so a dialog answers with what Answer holds: no path, as if cancelled, unless set.
using System;

namespace SFB
{
    public class StandaloneFileBrowser
    {
        /// <summary>The paths the next dialogs answer with; none (cancelled) by default.</summary>
        public static string[] Answer = new string[0];

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb(multiselect || Answer.Length < 2 ? Answer : new[] { Answer[0] });
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            cb(Answer.Length > 0 ? Answer[0] : string.Empty);
        }
    }
}

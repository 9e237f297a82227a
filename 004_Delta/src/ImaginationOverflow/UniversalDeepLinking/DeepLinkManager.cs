// Stands in for Universal Deep Linking's DeepLinkManager on a desktop player, where the system opens
// the app with the link as a command-line argument. A link that arrives before anyone listens is
// kept and handed to the first listener.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImaginationOverflow.UniversalDeepLinking
{
    public class DeepLinkManager
    {
        public static DeepLinkManager Instance { get; } = new DeepLinkManager();

        private readonly List<LinkActivation> pending;
        private LinkActivationHandler linkActivated;

        private DeepLinkManager()
        {
            pending = Environment.GetCommandLineArgs().Skip(1)
                .Where(a => Uri.TryCreate(a, UriKind.Absolute, out var u) && !u.IsFile)
                .Select(a => new LinkActivation(a)).ToList();
        }

        public event LinkActivationHandler LinkActivated
        {
            add
            {
                linkActivated += value;
                foreach (var link in pending) value(link);
                pending.Clear();
            }
            remove
            {
                linkActivated -= value;
            }
        }

        public void ManuallyTriggerDeepLink(string url)
        {
            var link = new LinkActivation(url);
            if (linkActivated == null) pending.Add(link);
            else linkActivated(link);
        }
    }
}

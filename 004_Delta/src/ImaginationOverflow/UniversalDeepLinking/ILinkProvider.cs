/*
 * Contract for a link source: Initialize reports success, LinkReceived delivers link strings, and
 * PollInfoAfterPause checks again after a pause.
 */
using System;

namespace ImaginationOverflow.UniversalDeepLinking
{
    public interface ILinkProvider
    {
        bool Initialize();
        event Action<string> LinkReceived;
        void PollInfoAfterPause();
    }
}

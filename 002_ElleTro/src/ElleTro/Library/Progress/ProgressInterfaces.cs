/*
 * Declares cancel modes and the contract a progress display implements to accept managers, status
 * text and numeric progress.
 */
using System;

namespace ElleTro.Library.Progress
{
    public enum CancelModes : int
    {
        NonCancelable = 0,
        Cancelable = 1,
        Abortable = 2,
        /// <summary>No cancel at all: the same popup as NonCancelable.</summary>
        None = NonCancelable
    }

    public interface ProgressDisplay
    {
        void RegisterManager(ProgressManager mgr);
        void UnregisterManager(ProgressManager mgr);
        void SetProgressText(string text);
        void SetProgressValue(double val);
    }
}

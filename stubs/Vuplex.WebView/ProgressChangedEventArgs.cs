// Stand-in for Vuplex.WebView (an embedded browser), plain: a page load's progress.
using System;

namespace Vuplex.WebView
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(ProgressChangeType type, float progress)
        {
            Type = type;
            Progress = progress;
        }

        public ProgressChangeType Type { get; private set; }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public float Progress { get; private set; }
    }
}

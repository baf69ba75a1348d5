using System;

namespace WelteRex.Device.UI
{
    /// <summary>
    /// Progress of a flash step in percent.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; private set; }
    }
}

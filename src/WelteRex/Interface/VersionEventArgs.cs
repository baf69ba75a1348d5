/*
 * Carries a version-event message; Cancel starts true until a handler sets it to false.
 */
using System;

namespace WelteRex.Interface
{
    public class VersionEventArgs : EventArgs
    {
        public string Message { get; set; }
        public bool Cancel { get; set; }

        public VersionEventArgs(string message)
        {
            this.Message = message;
            this.Cancel = true;
        } 
    }
}

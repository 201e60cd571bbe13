// Stand-in for the session state detector library that the 003 main form uses; the library itself
// can't be had. It follows SystemEvents.SessionSwitch.
using System;
using Microsoft.Win32;

namespace CSDetectWindowsSessionState
{
    public class WindowsSession
    {
        private bool m_locked;

        public event EventHandler<SessionSwitchEventArgs> StateChanged;

        public WindowsSession()
        {
            SystemEvents.SessionSwitch += OnSessionSwitch;
        }

        public bool IsLocked()
        {
            return m_locked;
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock)
                m_locked = true;
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
                m_locked = false;
            StateChanged?.Invoke(this, e);
        }
    }
}

/*
 * Relays Windows suspend and resume notifications to application code through two static events.
 * Init registers a window's handle for suspend/resume notifications and then hooks that window's
 * message procedure. WndProc maps incoming power event codes to WindowsSuspends or WindowsResumes.
 * Because the events and WndProc are static, every subscriber hears notifications from any
 * initialized instance. The finalizer releases the registration and removes the hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SyncManager.Helper
{
    public class SuspendHelper
    {
        /// <summary>
        /// Power event codes compared against wParam; WndProc uses only standby, query-suspend,
        /// suspend and resume-suspend.
        /// </summary>
        private const int PBT_APMQUERYSUSPEND = 0;
        private const int PBT_APMRESUMESUSPEND = 7;
        private const int PBT_APMQUERYSTANDBY = 1;
        private const int PBT_APMQUERYSUSPENDFAILED = 2;
        private const int PBT_APMQUERYSTANDBYFAILED = 3;
        private const int PBT_APMSUSPEND = 4;
        private const int PBT_APMSTANDBY = 5;
        private const int PBT_APMRESUMECRITICAL = 6;
        private const int PBT_APMRESUMESTANDBY = 8;
        private const int PBTF_APMRESUMEFROMFAILURE = 0x00000001;
        private const int PBT_APMBATTERYLOW = 9;
        private const int PBT_APMPOWERSTATUSCHANGE = 10;
        private const int PBT_APMOEMEVENT = 11;
        private const int PBT_APMRESUMEAUTOMATIC = 18;

        [DllImport(dllName: "user32.dll")]
        public static extern IntPtr RegisterSuspendResumeNotification(IntPtr hRecipient, uint Flags);

        [DllImport(dllName: "user32.dll")]
        public static extern bool UnregisterPowerSettingNotification(IntPtr Handle);

        /// <summary>
        /// Zero means not registered; Init sets it, and the finalizer only releases a nonzero
        /// value.
        /// </summary>
        private IntPtr _suspendHandle = IntPtr.Zero;

        public static event EventHandler WindowsSuspends;
        public static event EventHandler WindowsResumes;

        private HwndSource source;
        private HwndSourceHook sourceHook;

        /// <summary>
        /// Each release step has its own try, so a failure in the first still lets the hook be
        /// removed.
        /// </summary>
        ~SuspendHelper()
        {
            if (_suspendHandle != IntPtr.Zero)
            {
                try
                {
                    UnregisterPowerSettingNotification(Handle: _suspendHandle);
                }
                catch (Exception)
                {
                }
            }

            try
            {
                if (source != null && sourceHook != null)
                {
                    source.RemoveHook(hook: sourceHook);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns false for a null window, a zero or failed registration, or a failed hook.
        /// Registration comes first, so a hook failure leaves the handle registered until
        /// finalization.
        /// </summary>
        public bool Init(Window windowInstance)
        {
            if (windowInstance == null) return false;

            try
            {
                // Flags 0 makes the recipient a window handle, so notifications arrive as messages
                // to that window.
                _suspendHandle = RegisterSuspendResumeNotification(hRecipient: new WindowInteropHelper(window: windowInstance).Handle, Flags: 0);
            }
            catch (Exception e)
            {
                return false;
            }

            if (_suspendHandle == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                source = HwndSource.FromHwnd(hwnd: new WindowInteropHelper(window: windowInstance).Handle);
                sourceHook = new HwndSourceHook(WndProc);
                source.AddHook(hook: sourceHook);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
            IntPtr lParam, ref Boolean handled)
        {
            // Only wParam of messages 0x0218 or 0x0048 is read; other messages pass straight
            // through.
            if (msg == 0x0218 || msg == 0x0048)
            {
                switch (wParam.ToInt32())
                {
                    // Standby, query-suspend and suspend all raise WindowsSuspends; only
                    // resume-suspend raises WindowsResumes.
                    case PBT_APMSTANDBY:
                    case PBT_APMQUERYSUSPEND:
                    case PBT_APMSUSPEND:
                        WindowsSuspends?.Invoke(sender: null, e: new EventArgs());
                        break;

                    case PBT_APMRESUMESUSPEND:
                        WindowsResumes?.Invoke(sender: null, e: new EventArgs());
                        break;
                }
            }

            // handled is never set and zero is returned, so the window's other handlers still see
            // every message.
            return IntPtr.Zero;
        }
    }
}

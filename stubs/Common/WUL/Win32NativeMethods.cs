// Stand-in for the WUL Win32 wrappers (WUL.Forms.Win32NativeMethods): window messages go to this process's windows through Mono's message layer.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WUL.Forms
{
    public static class Win32NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        private static readonly MethodInfo xplatSend = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI")
            .GetMethod("SendMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Message).MakeByRefType() }, null);

        /// <summary>Delivers the message to a window of this process and returns its result; 0 for any other handle.</summary>
        public static IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            IntPtr handle = hWnd.Handle;
            if (handle == IntPtr.Zero || NativeWindow.FromHandle(handle) == null)
            {
                return IntPtr.Zero;
            }
            object[] args = { Message.Create(handle, msg, wParam, lParam) };
            Control target = null;
            try { target = Control.FromHandle(handle); } catch (InvalidCastException) { } // a window that is no Control
            // Mono only posts a message sent from another thread; Win32 waits for the window to handle it.
            if (target != null && target.InvokeRequired)
            {
                target.Invoke((MethodInvoker)(() => xplatSend.Invoke(null, args)));
            }
            else
            {
                xplatSend.Invoke(null, args);
            }
            return ((Message)args[0]).Result;
        }

        /// <summary>X11 has no painting lock: the window keeps painting.</summary>
        public static bool LockWindowUpdate(HandleRef hWnd)
        {
            return true;
        }
    }
}

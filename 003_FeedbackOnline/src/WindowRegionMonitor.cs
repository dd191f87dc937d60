/*
 * Polls a fixed area of a window on a timer and reports once, through a callback, whether it
 * turned non-white before a deadline. Each tick captures the area from the screen, checks the
 * deadline from Start, then scans pixels; the first outcome stops the timer and calls back with
 * true for non-white or false for timeout.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;

namespace FeedbackOnline
{
    public class WindowRegionMonitor
    {
        private readonly Rectangle regionInWindow;
        private readonly System.Timers.Timer timer;
        /// <summary>
        /// Called at most once per Start, with true when content appears and false on timeout.
        /// </summary>
        private readonly Action<bool> onNonWhiteImageDetected;
        private IntPtr formHandle;
        /// <summary>
        /// Deadline in milliseconds measured from the last Start, not per tick.
        /// </summary>
        private double timeOutMs;
        private DateTime startTime;
        /// <summary>
        /// An int rather than a bool so Interlocked.Exchange can claim the single report across
        /// overlapping ticks; reset to 0 by Start.
        /// </summary>
        private int reported;


        /// <summary>
        /// Field order matches the Win32 RECT layout that GetWindowRect fills.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        public WindowRegionMonitor(IntPtr formhandle,Rectangle regionInWindow, double intervalMs, double intervalTimeOut, Action<bool> callback)
        {
            this.regionInWindow = regionInWindow;
            this.onNonWhiteImageDetected = callback;
            this.formHandle = formhandle;
            this.timeOutMs = intervalTimeOut;
            timer = new System.Timers.Timer(intervalMs);
            timer.Elapsed += Timer_Elapsed;
            timer.AutoReset = true;
        }

        public void Start()
        {
            startTime = DateTime.Now;
            reported = 0;
            timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the callback does not run on the UI thread. The timeout
        /// is checked before the pixels, so a non-white capture taken after the deadline still
        /// reports false. Ticks may overlap; only the first result is reported, once.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
          
            Bitmap bmp = CaptureWindowRegion(formHandle,regionInWindow);
            if ((DateTime.Now - startTime).TotalMilliseconds > timeOutMs)
            {
                timer.Stop();
                if (Interlocked.Exchange(ref reported, 1) == 0) onNonWhiteImageDetected?.Invoke(false);
                bmp.Dispose();
                return;
            }
            if (IsWhiteImage(bmp) == false)
            {
                timer.Stop();
                if (Interlocked.Exchange(ref reported, 1) == 0) onNonWhiteImageDetected?.Invoke(true);
            }

            bmp.Dispose();
        }

        private static bool IsWhiteImage(Bitmap bmp)
        {
            // A pixel counts as white only if all three channels are at least 250; for example
            // (252, 255, 249) fails on blue and ends the scan at once.
            int whitePixelThreshold = 250;
            // 检查图像是否是白色
            // 遍历图像中的每个像素
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    // 获取当前像素的颜色
                    Color pixel = bmp.GetPixel(x, y);

                    // 检查像素是否是白色
                    if (pixel.R < whitePixelThreshold || pixel.G < whitePixelThreshold || pixel.B < whitePixelThreshold)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        
        private static Bitmap CaptureWindowRegion(IntPtr handle, Rectangle regionInWindow)
        {
            RECT rect;
            GetWindowRect(handle, out rect);
            int windowLeft = rect.Left;
            int windowTop = rect.Top;

            // GetWindowRect gives screen coordinates of the outer window, so the region is an
            // offset from its top-left corner: a window at (100, 50) with region (10, 20, 200, 30)
            // captures screen (110, 70), 200 by 30.
            Rectangle regionOnScreen = new Rectangle(
                windowLeft + regionInWindow.X,
                windowTop + regionInWindow.Y,
                regionInWindow.Width,
                regionInWindow.Height);

            Bitmap bitmap = new Bitmap(regionOnScreen.Width, regionOnScreen.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(regionOnScreen.Location, Point.Empty, regionOnScreen.Size);
            }
            return bitmap;
        }
    }
}

/*
 * Entry point that starts the form only when arguments are given and no other instance holds the
 * named mutex, then loads languages, applies the skin chosen by /theme, sets up the timestamped
 * log file and runs the form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WMM.Common;
using WUL.Ctrls;
using WUL.Engine;

namespace FeedbackOnline
{
    static class Program
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced, and owned, for the life of the
        /// process.
        /// </summary>
        private static Mutex mutex;
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }
            bool createdNew;
            string mutexname = "dr.fone_chatbot";
            mutex = new Mutex(true, mutexname, out createdNew);
            if (!createdNew)
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            WUL.Localization.ML.LoadDefaultLanguages("*.dat");
            WUL.Localization.ML.LoadLangResById("ENU");
            string skinName = "Light";
            // The last /theme with a following value wins; for example /theme Dark gives Dark, a
            // trailing /theme keeps Light, and an empty value becomes Default.
            for (int i = 0; i < args.Length; i++)
            {
                string item = args[i];

                if (item == "/theme" && i + 1 < args.Length)
                {
                    skinName = args[i+1];
                }
                if (String.IsNullOrEmpty(skinName))
                {
                    skinName = "Default";
                }
            }
            SkinEngine.ChangeSkin(skinName);
            InitLog();
            var form = new FeedbackForm(args);
            Application.Run(form);
        }

        private static void InitLog()
        {
            string logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string logFile = Path.Combine(logPath, "Syromex", "dr.fone", "log", "Chatbot.log");

            TimeTextWriterTraceListener textListener = new TimeTextWriterTraceListener(logFile);
            // The DateTime flag makes TimeTextWriterTraceListener prefix each written line with
            // the current time.
            textListener.TraceOutputOptions = textListener.TraceOutputOptions | System.Diagnostics.TraceOptions.DateTime;
            // AutoFlush writes each entry to the file at once.
            Trace.AutoFlush = true;
            Trace.Listeners.Add(textListener);
            var exePath = Application.ExecutablePath;
            Loger.Trace(String.Format("\r\n---------------------------------------------------\r\nProcess: {0}", exePath));
        }
    }
}

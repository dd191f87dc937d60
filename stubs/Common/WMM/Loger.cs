// Stand-in for the WMM logging library (WMM.Common.Loger, LogLevel): writes each entry as a Trace line.
using System;
using System.Diagnostics;

namespace WMM.Common
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Information,
        Error
    }

    public static class Loger
    {
        public static void WriteLine(string message)
        {
            WriteLine(message, LogLevel.Info);
        }

        public static void WriteLine(string message, LogLevel level)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("[{0}] {1}", level, message));
        }

        public static void Trace(string message)
        {
            WriteLine(message, LogLevel.Trace);
        }

        public static void WriteError(string message)
        {
            WriteLine(message, LogLevel.Error);
        }

        public static void Write(Exception ex)
        {
            WriteLine(ex.ToString(), LogLevel.Error);
        }
    }
}

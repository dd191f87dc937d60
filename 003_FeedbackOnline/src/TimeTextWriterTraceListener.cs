/*
 * Trace listener that writes to a file and, when the DateTime option is set, prefixes each
 * WriteLine with the local time; Write calls pass through unstamped.
 */
using System;
using System.Diagnostics;

namespace FeedbackOnline
{
    class TimeTextWriterTraceListener : TextWriterTraceListener
    {
        public TimeTextWriterTraceListener(string fileName) : base(fileName)
        {

        }

        public override void WriteLine(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            try
            {
                // Lines containing ======== are written without a timestamp; any write failure is
                // swallowed.
                if ((TraceOutputOptions & TraceOptions.DateTime) == TraceOptions.DateTime && message.IndexOf("========") == -1)
                {
                    base.Write(DateTime.Now.ToString());
                    base.Write(" ");
                }
                base.WriteLine(message);
            }
            catch
            {//ignore
            }

        }
    }
}

using System.Diagnostics;

namespace Alvotor.Logging
{
    /// <summary>
    /// One per process. Each message is written as one line to System.Diagnostics.Trace, so any
    /// TraceListener the program adds receives it.
    /// </summary>
    public class Logger
    {
        private static readonly Logger _singleton = new Logger();

        private Logger()
        {
        }

        public static Logger GetInstance()
        {
            return _singleton;
        }

        public void Log(LogMessage message)
        {
            if (message == null) return;
            Trace.WriteLine(message.ToString());
        }
    }
}

using System;

namespace Alvotor.Logging
{
    /// <summary>
    /// Levels rise in importance, so callers drop a message whose level is below their filter.
    /// </summary>
    public enum LogLevel
    {
        Info,
        Warning,
        Error,
        Critical
    }

    public class LogMessage
    {
        public DateTime Time { get; private set; }
        public LogMessageSource Source { get; private set; }
        public string Message { get; private set; }
        public LogLevel Level { get; private set; }

        public LogMessage(LogMessageSource source, string message, LogLevel level)
        {
            Time = DateTime.Now;
            Source = source;
            Message = message;
            Level = level;
        }

        public override string ToString()
        {
            return Time.ToString("o") + " " + Level + " " + Source + ": " + Message;
        }
    }
}

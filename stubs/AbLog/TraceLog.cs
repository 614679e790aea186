// Stand-in for the AbLog library: a logger writing through System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using AbLog.Commons.Interfaces;

namespace AbLog
{
    /// <summary>Writes each log call through <see cref="Trace"/> with a timestamp and level.</summary>
    public class TraceLog : IAbLog
    {
        /// <inheritdoc/>
        public void Info(string message) => Write("INFO", message, null);

        /// <inheritdoc/>
        public void Info(string message, Exception exception) => Write("INFO", message, exception);

        /// <inheritdoc/>
        public void Debug(string message) => Write("DEBUG", message, null);

        /// <inheritdoc/>
        public void Error(string message, Exception exception) => Write("ERROR", message, exception);

        private static void Write(string level, string message, Exception exception)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{(exception == null ? string.Empty : Environment.NewLine + exception)}");
        }
    }
}

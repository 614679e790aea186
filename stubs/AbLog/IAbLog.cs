// Stand-in for the AbLog library: the logger interface the program writes to.
using System;

namespace AbLog.Commons.Interfaces
{
    /// <summary>A logger with the levels the program uses.</summary>
    public interface IAbLog
    {
        /// <summary>Logs an informational message.</summary>
        void Info(string message);

        /// <summary>Logs an informational message with an exception.</summary>
        void Info(string message, Exception exception);

        /// <summary>Logs a debug message.</summary>
        void Debug(string message);

        /// <summary>Logs an error with its exception.</summary>
        void Error(string message, Exception exception);
    }
}

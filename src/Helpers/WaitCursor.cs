using System;
using System.Windows.Input;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// Overrides the mouse cursor of the application until disposed, then restores the previous one.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previousCursor;

        /// <summary>
        /// Shows the wait cursor.
        /// </summary>
        public WaitCursor(IAbLog log) : this(log, Cursors.Wait)
        {
        }

        /// <summary>
        /// Shows the given cursor.
        /// </summary>
        public WaitCursor(IAbLog log, Cursor cursor)
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
            log?.Debug($"Cursor overridden with {cursor}.");
        }

        /// <summary>
        /// Restores the cursor that was overridden before.
        /// </summary>
        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}

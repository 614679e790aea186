using System;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// The FLASHW_* flags of FlashWindowEx.
    /// </summary>
    [Flags]
    public enum FlashWindowFlags : uint
    {
        /// <summary>Stops flashing.</summary>
        None = 0,
        /// <summary>Flashes the window caption.</summary>
        Caption = 1,
        /// <summary>Flashes the taskbar button.</summary>
        Tray = 2,
        /// <summary>Flashes until the window comes to the foreground.</summary>
        UntilActivated = 0xC,
    }
}

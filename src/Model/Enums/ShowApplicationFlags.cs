using System;

namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// How to bring the application to the user's attention.
    /// </summary>
    [Flags]
    public enum ShowApplicationFlags
    {
        FlashTaskbar = 1,
        FlashWindow = 2,
        FlashBoth = FlashTaskbar | FlashWindow,
        Activate = 4
    }
}

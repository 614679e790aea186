using System.Diagnostics;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// Opens web addresses in the user's default browser.
    /// </summary>
    public static class InternetHelper
    {
        /// <summary>
        /// Lets the shell open the address with its registered handler.
        /// </summary>
        public static void OpenUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}

using EasyFirewall.Model.Enums;

namespace EasyFirewall.Messages
{
    /// <summary>
    /// Asks to bring the main window to the user's attention.
    /// </summary>
    public class ShowApplication
    {
        /// <summary>
        /// How to show the window.
        /// </summary>
        public ShowApplicationFlags Flags { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public ShowApplication(ShowApplicationFlags flags)
        {
            Flags = flags;
        }
    }
}

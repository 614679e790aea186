namespace EasyFirewall.Messages
{
    /// <summary>
    /// Tells that the main window's size has changed.
    /// </summary>
    public class MainWindowSizeChanged
    {
        /// <summary>
        /// The new height of the window.
        /// </summary>
        public double Height { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public MainWindowSizeChanged(double height)
        {
            Height = height;
        }
    }
}

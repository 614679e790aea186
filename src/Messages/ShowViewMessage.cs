using EasyFirewall.Model.Enums;

namespace EasyFirewall.Messages
{
    /// <summary>
    /// Asks to show a main view.
    /// </summary>
    public class ShowViewMessage
    {
        /// <summary>
        /// The view to show.
        /// </summary>
        public EasyFirewallView ViewName { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public ShowViewMessage(EasyFirewallView viewName)
        {
            ViewName = viewName;
        }
    }
}

using System;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.Messages
{
    /// <summary>
    /// Asks to show a tray notification, optionally about a group of new rules.
    /// </summary>
    public class ShowNotificationMessage
    {
        /// <summary>
        /// The resource key of the notification text.
        /// </summary>
        public string NotificationTextResKey { get; }

        /// <summary>
        /// The new rules to accept or decline, or null.
        /// </summary>
        public FirewallAppRuleGroupViewModel NewFirewallRules { get; }

        /// <summary>
        /// Stores the "do not show again" choice, or null when not offered.
        /// </summary>
        public Action<bool> DoNotShowAgainSetter { get; }

        /// <summary>
        /// How long the notification stays, in milliseconds.
        /// </summary>
        public int NotificationDuration { get; }

        /// <summary>
        /// The arguments the text is formatted with.
        /// </summary>
        public object[] FormatArgs { get; }

        /// <summary>
        /// Whether to offer the accept and decline buttons.
        /// </summary>
        public bool ShowRuleReactionButtons => NewFirewallRules != null;

        /// <summary>
        /// Whether to offer the "do not show again" check box.
        /// </summary>
        public bool ShowDoNotShowAgainCheckBox => DoNotShowAgainSetter != null;

        /// <summary>
        /// Creates the message.
        /// </summary>
        public ShowNotificationMessage(string notificationTextResKey, FirewallAppRuleGroupViewModel newFirewallRules = null, Action<bool> callback = null, int timeoutMillis = 15000, params object[] formatArgs)
        {
            NotificationTextResKey = notificationTextResKey;
            NewFirewallRules = newFirewallRules;
            DoNotShowAgainSetter = callback;
            NotificationDuration = timeoutMillis;
            FormatArgs = formatArgs;
        }
    }
}

using System;
using WindowsFirewallHelper;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// A firewall rule with what this tool adds to it.
    /// </summary>
    public interface IFirewallRuleEx : IFirewallRule
    {
        /// <summary>
        /// The rule's unique ID.
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// Whether the rule is a Windows default rule.
        /// </summary>
        bool IsDefaultRule { get; }

        /// <summary>
        /// The friendly name of the rule's application.
        /// </summary>
        string ApplicationFriendlyName { get; }

        /// <summary>
        /// The text searched in lists.
        /// </summary>
        string SearchableContent { get; }

        /// <summary>
        /// When the rule was first seen.
        /// </summary>
        DateTime DateCaptured { get; }

        /// <summary>
        /// Whether this tool can edit the rule.
        /// </summary>
        bool IsEditable { get; }
    }
}

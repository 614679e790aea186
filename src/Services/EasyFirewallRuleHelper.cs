using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.ViewModel.ViewModels;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;
using WindowsFirewallHelper;

namespace EasyFirewall.Services
{
    /// <summary>
    /// Provides an instance-based implementation of <see cref="IFirewallRuleHelper"/> 
    /// that delegates all firewall rule manipulation and inspection operations to 
    /// <see cref="FirewallRuleHelper"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class serves as an abstraction layer over the static helper 
    /// <see cref="FirewallRuleHelper"/>, allowing components to depend on an interface 
    /// rather than directly accessing static methods. It supports testability, 
    /// modularity, and cleaner separation of concerns within WPF ViewModels and services.
    /// </para>
    /// <para>
    /// Every method forwards its work directly to <see cref="FirewallRuleHelper"/> without
    /// adding extra logic, validation, or state. This ensures predictable behavior while 
    /// enabling deeper layering or mocking in unit tests.
    /// </para>
    /// </remarks>
    public class EasyFirewallRuleHelper : IFirewallRuleHelper
    {
        /// <summary>
        /// Held only to hand on to the helper calls that take a logger.
        /// </summary>
        private readonly IAbLog _log;

        /// <inheritdoc/>
        public FirewallProfiles AllValidProfiles => FirewallRuleHelper.AllValidProfiles;

        /// <inheritdoc/>
        public ISet<FirewallProtocol> SupportedProtocols => FirewallRuleHelper.SupportedProtocols;

        /// <inheritdoc/>
        public EasyFirewallRuleHelper(IAbLog log)
        {
            _log = log;
        }

        /// <inheritdoc/>
        public void DeleteRule(IFirewallRule rule)
            => FirewallRuleHelper.DeleteRule(rule as FirewallRuleViewModel);

        /// <inheritdoc/>
        public IEnumerable<IFirewallRule> GetFirewallRules(bool ignoreApplicationNameNull = false)
            => FirewallRuleHelper.GetFirewallRules(_log, ignoreApplicationNameNull);

        /// <inheritdoc/>
        public ISet<string> GetWindowsDefaultFirewallRuleIds()
            => FirewallRuleHelper.GetWindowsDefaultFirewallRuleIds(_log);

        /// <inheritdoc/>
        public void ModifyAction(bool allow, IFirewallRule rule)
            => FirewallRuleHelper.ModifyAction(allow, rule as FirewallRuleViewModel);

        /// <inheritdoc/>
        public void SaveModifiedRule(IFirewallRule rule)
            => FirewallRuleHelper.SaveModifiedRule(rule as FirewallRuleViewModel, _log);

        /// <inheritdoc/>
        public bool UsesOnlySupportedConditions(IFirewallRule rule)
            => FirewallRuleHelper.UsesOnlySupportedConditions(rule as FirewallRuleViewModel);
    }
}

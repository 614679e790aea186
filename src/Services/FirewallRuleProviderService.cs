using System.Collections.Generic;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.ViewModel.ViewModels;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.Services
{
    /// <summary>
    /// Provides a lazily evaluated snapshot of the firewall's current rules, supporting
    /// manual refresh to incorporate changes made outside the application.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Retrieving firewall rules is a potentially time-consuming operation that may involve querying
    /// registry entries or interacting with Windows Firewall APIs. To avoid doing this work repeatedly,
    /// this service defers the initial retrieval until the rule collection is first needed.
    /// </para>
    /// 
    /// <para>
    /// The list is not automatically updated when new firewall rules are created through the UI. However,
    /// calling <see cref="RefreshRules"/> will fetch the latest state and reflect any modifications made
    /// by the user or by external processes.
    /// </para>
    /// </remarks>
    public class FirewallRuleProviderService : IFirewallRuleProvider
    {
        private readonly IAbLog _log;

        /// <summary>
        /// Filled only by RefreshRules; the same list object is returned to callers, so a refresh
        /// changes what they already hold.
        /// </summary>
        private readonly List<FirewallRuleViewModel> _allRules = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="FirewallRuleProviderService"/> class.
        /// </summary>
        /// <param name="log">The logger passed on when retrieving firewall rules.</param>
        public FirewallRuleProviderService(IAbLog log)
        {
            _log = log;
        }

        /// <inheritdoc/>
        public IEnumerable<FirewallRuleViewModel> FirewallRules
        {
            get
            {
                // An empty list counts as "not loaded yet", so when the firewall really has no
                // rules, every read queries it again.
                if (_allRules.Count <= 0)
                {
                    RefreshRules();
                }
                return _allRules;
            }
        }

        /// <inheritdoc/>
        public void RefreshRules(bool ignoreApplicationNameNull = true)
        {
            // Cleared first so the list holds no stale or duplicate rules; if the query throws,
            // the list stays empty and the next read tries again.
            _allRules.Clear();
            _allRules.AddRange(FirewallRuleHelper.GetFirewallRules(_log, ignoreApplicationNameNull));
        }
    }
}

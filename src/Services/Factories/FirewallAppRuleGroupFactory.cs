/*
 * Turns firewall rule view models into per-application group view models, all sharing the same
 * acknowledge, decline and navigate commands. Rules are first filtered, then optionally split by
 * whether they changed from block to allow. Within each split they are grouped by application
 * friendly name, giving one group view model per name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyFirewall.ViewModel.Commands;
using EasyFirewall.ViewModel.ViewModels;
using IAbLang = AbLanguage.Interface.ILanguage;

namespace EasyFirewall.Services.Factories
{
    public class FirewallAppRuleGroupFactory
    {
        private readonly AcknowledgeAppRuleGroupCommand _acknowledgeRulesCommand;
        private readonly DeclineAppRuleGroupCommand _declineRulesCommand;
        private readonly NavigateToAppRulesCommand _navigateToRulesCommand;

        public FirewallAppRuleGroupFactory(AcknowledgeAppRuleGroupCommand acknowledgeRulesCommand, DeclineAppRuleGroupCommand declineRulesCommand, NavigateToAppRulesCommand navigateToRulesCommand)
        {
            _acknowledgeRulesCommand = acknowledgeRulesCommand;
            _declineRulesCommand = declineRulesCommand;
            _navigateToRulesCommand = navigateToRulesCommand;
        }

        /// <summary>
        /// Runs lazily through yield, so filtering and grouping happen only when the result is
        /// enumerated, and they happen again on every enumeration.
        /// </summary>
        public IEnumerable<FirewallAppRuleGroupViewModel> CreateGroupsFromRules(
            IEnumerable<FirewallRuleViewModel> rules,
            bool groupByChangeType = false,
            Func<FirewallRuleViewModel, bool> filter = null)
        {
            if (null == filter)
            {
                filter = DefaultRuleFilter;
            }

            IEnumerable<IGrouping<bool, FirewallRuleViewModel>> typeGroups =
                rules.Where(filter)
                     .GroupBy(r => groupByChangeType && r.ChangedFromBlockToAllow);

            foreach (IGrouping<bool, FirewallRuleViewModel> ruleTypeGroup in typeGroups)
            {
                foreach (IGrouping<string, FirewallRuleViewModel> nameGroup in ruleTypeGroup.GroupBy(r => r.ApplicationFriendlyName))
                {
                    yield return CreateGroupFromGrouping(nameGroup);
                }
            }
        }

        public FirewallAppRuleGroupViewModel CreateGroupFromGrouping(IGrouping<string, FirewallRuleViewModel> ruleGroup)
        {
            return new FirewallAppRuleGroupViewModel(ruleGroup, _acknowledgeRulesCommand, _declineRulesCommand, _navigateToRulesCommand);
        }

        public bool DefaultRuleFilter(FirewallRuleViewModel rule)
        {
            // Keeps only Allow rules that are recent or changed from block to allow, so a Block
            // rule never passes.
            return (rule.IsRecent || rule.ChangedFromBlockToAllow) 
                && rule.Action == WindowsFirewallHelper.FirewallAction.Allow;
        }
    }
}

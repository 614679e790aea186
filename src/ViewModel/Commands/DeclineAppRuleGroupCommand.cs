using AbCommons.Commands;
using EasyFirewall.Interfaces;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.ViewModel.Commands
{
    /// <summary>
    /// Declines (blocks) the new rules of an application's rule group.
    /// </summary>
    public class DeclineAppRuleGroupCommand : BaseCommand<FirewallAppRuleGroupViewModel>
    {
        private readonly IFirewallRuleWatcher _ruleWatcher;

        /// <summary>
        /// Creates the command.
        /// </summary>
        public DeclineAppRuleGroupCommand(IFirewallRuleWatcher ruleWatcher)
        {
            _ruleWatcher = ruleWatcher;
        }

        /// <inheritdoc/>
        public override void Execute(FirewallAppRuleGroupViewModel parameter)
        {
            _ruleWatcher.DeclineNewRules(parameter.Rules);
        }
    }
}

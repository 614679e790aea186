using AbCommons.Commands;
using EasyFirewall.Interfaces;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.ViewModel.Commands
{
    /// <summary>
    /// Accepts the new rules of an application's rule group.
    /// </summary>
    public class AcknowledgeAppRuleGroupCommand : BaseCommand<FirewallAppRuleGroupViewModel>
    {
        private readonly IFirewallRuleWatcher _ruleWatcher;

        /// <summary>
        /// Creates the command.
        /// </summary>
        public AcknowledgeAppRuleGroupCommand(IFirewallRuleWatcher ruleWatcher)
        {
            _ruleWatcher = ruleWatcher;
        }

        /// <inheritdoc/>
        public override void Execute(FirewallAppRuleGroupViewModel parameter)
        {
            _ruleWatcher.AcknowledgeNewRules(parameter.Rules);
        }
    }
}

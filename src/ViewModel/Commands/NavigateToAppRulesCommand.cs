using AbCommons.Commands;
using Easy.MessageHub;
using EasyFirewall.Messages;
using EasyFirewall.Model.Enums;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.ViewModel.Commands
{
    /// <summary>
    /// Shows the rule list filtered to the rules of an application's rule group.
    /// </summary>
    public class NavigateToAppRulesCommand : BaseCommand<FirewallAppRuleGroupViewModel>
    {
        private readonly IMessageHub _messageHub;

        /// <summary>
        /// Creates the command.
        /// </summary>
        public NavigateToAppRulesCommand(IMessageHub messageHub)
        {
            _messageHub = messageHub;
        }

        /// <inheritdoc/>
        public override void Execute(FirewallAppRuleGroupViewModel parameter)
        {
            // The view is switched first so that it can receive the filter.
            _messageHub.Publish(new ShowViewMessage(EasyFirewallView.RuleListView));
            _messageHub.Publish(new ShowFilteredRules(parameter.ApplicationName, RuleGrouping.ApplicationName, RuleFilter.All));
        }
    }
}

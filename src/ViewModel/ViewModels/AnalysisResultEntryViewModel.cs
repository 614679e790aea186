/*
 * Wraps one rule that a rule-list analyzer flagged. It pairs the rule with the analyzer that
 * reported it and adds a bindable selection flag. Log and message hub are handed straight to the
 * base view model.
 */
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Interfaces;
using EasyFirewall.ViewModel.ViewModels.Base;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class AnalysisResultEntryViewModel : BaseViewModel, ISelectable
    {
        private bool _isSelected;

        /// <summary>
        /// Gets the affected rule.
        /// </summary>
        public IFirewallRuleEx Rule { get; }

        /// <summary>
        /// Gets the rule analyzer this results stems from.
        /// </summary>
        public IRuleListAnalyzer Analyzer { get; }

        /// <summary>
        /// Satisfies ISelectable, so list controls can bind selection state for each entry
        /// individually.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public AnalysisResultEntryViewModel(IFirewallRuleEx rule, IRuleListAnalyzer analyzer, IMessageHub messageHub, IAbLog log)
            : base(log, messageHub)
        {
            this.Rule = rule;
            this.Analyzer = analyzer;
        }
    }
}

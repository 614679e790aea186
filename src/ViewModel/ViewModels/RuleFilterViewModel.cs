/*
 * Specialises the generic entry filter for firewall rule view models, passing the filter kind,
 * predicate and language service straight to the base constructor.
 */
using EasyFirewall.Model.Enums;
using AbLanguage.Interface;
using System;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class RuleFilterViewModel : EntryFilterViewModel<RuleFilter, FirewallRuleViewModel>
    {
        public RuleFilterViewModel(RuleFilter filterType, Predicate<FirewallRuleViewModel> predicate, ILanguage language) : base(filterType, predicate, language)
        {
        }
    }
}

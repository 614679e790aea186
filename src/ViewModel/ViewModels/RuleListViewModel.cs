using AbCommons.Commands;
using AbGui.Controls.Dialogs.AbMessageBox;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.Model.Enums;
using EasyFirewall.View.Views;
using EasyFirewall.ViewModel.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WindowsFirewallHelper;

namespace EasyFirewall.ViewModel.ViewModels
{
    /// <summary>
    /// The list of firewall rules: filtering, grouping, searching, and changing, editing and
    /// creating rules.
    /// </summary>
    public class RuleListViewModel : BaseViewModel
    {
        private readonly List<FirewallRuleViewModel> _rules = new List<FirewallRuleViewModel>();
        private readonly IFirewallRuleHelper _ruleHelper;
        private readonly ILanguage _language;
        private readonly Dispatcher _dispatcher;
        private readonly Dictionary<RuleFilter, RuleFilterViewModel> _availableFilters = new Dictionary<RuleFilter, RuleFilterViewModel>();
        private readonly Dictionary<RuleGrouping, RuleGroupViewModel> _availableGroupings = new Dictionary<RuleGrouping, RuleGroupViewModel>();
        #region Properties
        private RuleFilterViewModel _activeFilter;
        private RuleGroupViewModel _activeGrouping;
        private string _searchText;

        /// <summary>
        /// The rules, filtered and grouped.
        /// </summary>
        public ICollectionView Rules { get; }

        /// <summary>
        /// The selected rules; a new list on every read.
        /// </summary>
        public IList<object> SelectedRules => _rules.Where(r => r.IsSelected).ToList<object>();

        /// <summary>
        /// The filters to choose from.
        /// </summary>
        public IEnumerable<RuleFilterViewModel> AvailableFilters => _availableFilters.Values;

        /// <summary>
        /// The groupings to choose from.
        /// </summary>
        public IEnumerable<RuleGroupViewModel> AvailableGroupings => _availableGroupings.Values;

        /// <summary>
        /// The text the rules' searchable content must contain.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set => SetPropertyAndRefreshRules(ref _searchText, value);
        }

        /// <summary>
        /// The filter in use.
        /// </summary>
        public RuleFilterViewModel ActiveFilter
        {
            get => _activeFilter;
            set => SetPropertyAndRefreshRules(ref _activeFilter, value);
        }

        /// <summary>
        /// The grouping in use.
        /// </summary>
        public RuleGroupViewModel ActiveGrouping
        {
            get => _activeGrouping;
            set
            {
                if (SetProperty(ref _activeGrouping, value))
                {
                    Rules.GroupDescriptions.Clear();
                    Rules.GroupDescriptions.Add(value.Group);
                }
            }
        }

        /// <summary>
        /// Sets the selection of a group's rules; the parameter is { group items, new state }.
        /// </summary>
        public ICommand SetRuleIsSelectedCommand { get; }

        /// <summary>
        /// Allows (parameter 0) or blocks (parameter 1) the selected rules.
        /// </summary>
        public ICommand SetActionCommand { get; }

        /// <summary>
        /// Edits the one selected rule in the wizard.
        /// </summary>
        public ICommand EditRuleCommand { get; }

        /// <summary>
        /// Creates a new rule in the wizard.
        /// </summary>
        public ICommand CreateRuleCommand { get; }
        #endregion
        /// <summary>
        /// Creates the view model and starts reading the rules.
        /// </summary>
        public RuleListViewModel(IFirewallRuleHelper ruleHelper,
                                 ILanguage language,
                                 IMessageHub messageHub,
                                 IAbLog logger, Dispatcher dispatcher) : base(logger, messageHub)
        {
            #region Fields
            _ruleHelper = ruleHelper;
            _language = language;
            _dispatcher = dispatcher;
            #endregion
            #region Commands
            SetRuleIsSelectedCommand = new RelayCommand(SetRuleIsSelected);
            SetActionCommand = new RelayCommand(async index => await SetActionOfSelectedRules((int)index == 0),
                index => index is 0 or 1);
            EditRuleCommand = new RelayCommand(async _ => await ShowRuleWizard(_rules.Single(r => r.IsSelected)),
                _ => _rules.Count(r => r.IsSelected) == 1 && _rules.Find(r => r.IsSelected).IsEditable);
            CreateRuleCommand = new RelayCommand(async _ => await ShowRuleWizard(null));
            #endregion

            Rules = CollectionViewSource.GetDefaultView(_rules);

            InitFilters();
            InitGroupings();

            // Assigned after InitFilters, so the filter never runs without an active filter.
            Rules.Filter = FilterRules;

            #region Message subscriptions
            _messageHub.Subscribe<ShowFilteredRules>(ShowFilteredRules);
            _messageHub.Subscribe<LatestFirewallRulesChanged>(async _ => await RefreshRules());
            #endregion

            _ = RefreshRules();
        }

        #region Fetch rules
        /// <summary>
        /// Reads the rules again off the UI thread, then shows them on it. The list reads its own
        /// rules, so the rule provider's list, which the analyzers read meanwhile, stays untouched.
        /// </summary>
        private async Task RefreshRules()
        {
            try
            {
                var rules = await Task.Run(() => _ruleHelper.GetFirewallRules(true).Cast<FirewallRuleViewModel>().ToList());

                _dispatcher.Invoke(() =>
                {
                    _rules.Clear();
                    _rules.AddRange(rules);
                    _log?.Info($"Refreshed rule list with {_rules.Count} rules.");
                    Rules.Refresh();
                    InvokePropertyChanged(nameof(SelectedRules));
                });
            }
            catch (Exception e)
            {
                _log?.Error("Unexpected error while (re-)populating the list of rules.", e);
            }
        }
        #endregion Fetch rules

        #region Grouping and Filtering
        private void InitFilters()
        {
            AddRuleFilter(RuleFilter.All, _ => true);
            AddRuleFilter(RuleFilter.Allowed, r => r.Action == FirewallAction.Allow);
            AddRuleFilter(RuleFilter.Blocked, r => r.Action == FirewallAction.Block);

            ActiveFilter = _availableFilters[RuleFilter.All];
        }

        private void InitGroupings()
        {
            AddRuleGrouping(RuleGrouping.ApplicationName, nameof(FirewallRuleViewModel.ApplicationName));
            AddRuleGrouping(RuleGrouping.Direction, nameof(FirewallRuleViewModel.Direction));

            ActiveGrouping = _availableGroupings[RuleGrouping.ApplicationName];
        }

        private bool FilterRules(object obj)
        {
            var rule = (FirewallRuleViewModel)obj;

            if (!ActiveFilter.Predicate(rule))
            {
                return false;
            }

            return string.IsNullOrWhiteSpace(SearchText)
                || rule.SearchableContent.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion Grouping and Filtering

        #region Commands
        private void SetRuleIsSelected(object groupAndState)
        {
            // A row's check box passes no parameter: its rule is already changed by its binding,
            // only the group headers and the action choice must read the selection again.
            if (groupAndState is object[] parameters && parameters[0] is IList<object> groupRules
                && parameters[1] is bool isSelected)
            {
                foreach (var rule in groupRules.Cast<FirewallRuleViewModel>())
                {
                    rule.IsSelected = isSelected;
                }
            }

            InvokePropertyChanged(nameof(SelectedRules));
        }

        private async Task SetActionOfSelectedRules(bool allow)
        {
            // Only rules whose action differs are written.
            var rules = _rules.Where(r => r.IsSelected && (r.Action == FirewallAction.Allow) != allow).ToList();
            _log?.Info($"[CMD] Setting the action of {rules.Count} rule(s) to {(allow ? "allow" : "block")}...");

            await Task.Run(() =>
            {
                foreach (var rule in rules)
                {
                    try
                    {
                        _ruleHelper.ModifyAction(allow, rule);
                    }
                    catch (Exception e)
                    {
                        _log?.Error(e.Message, e.InnerException);
                    }
                }
            });

            Rules.Refresh();
            InvokePropertyChanged(nameof(SelectedRules));
        }

        /// <summary>
        /// Shows the wizard, editing <paramref name="ruleToEdit"/> or creating a rule when it is
        /// null, and reads the rules again when it closes with OK.
        /// </summary>
        private async Task ShowRuleWizard(FirewallRuleViewModel ruleToEdit)
        {
            var wizardView = new RuleCreationWizardView();
            if (ruleToEdit != null)
            {
                ((RuleCreationWizardViewModel)wizardView.DataContext).NewRule = ruleToEdit;
            }

            var result = await AbMessageBox.ShowInternalAsync(wizardView);
            if (result == MessageBoxResult.OK)
            {
                await RefreshRules();
            }
        }
        #endregion

        private void ShowFilteredRules(ShowFilteredRules message)
        {
            SearchText = message.AppFilter;
            ActiveGrouping = _availableGroupings[message.Grouping];
            ActiveFilter = _availableFilters[message.Filter];
        }

        #region Utility
        /// <summary>
        /// Sets a property and refreshes the list of rules if the value actually changed.
        /// </summary>
        private bool SetPropertyAndRefreshRules<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            var retVal = SetProperty(ref storage, value, propertyName);

            if (retVal)
            {
                Rules.Refresh();
            }

            return retVal;
        }

        private void AddRuleFilter(RuleFilter filterType, Predicate<FirewallRuleViewModel> predicate)
        {
            _availableFilters.Add(filterType, new RuleFilterViewModel(filterType, predicate, _language));
        }

        private void AddRuleGrouping(RuleGrouping grouping, string propertyName)
        {
            _availableGroupings.Add(grouping, new RuleGroupViewModel($"EasyFirewall.RuleList.Grouping.{grouping}",
                new PropertyGroupDescription(propertyName), _language));
        }
        #endregion Utility
    }
}

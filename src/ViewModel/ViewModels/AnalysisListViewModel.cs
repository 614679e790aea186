/*
 * Shows firewall rule analysis results as a filtered, grouped WPF collection view and runs delete
 * and correct commands on the selected entries. Analysis runs are started through the result
 * provider, and when a run completes the list is rebuilt on the dispatcher from the provider's
 * latest results. Filtering combines the active problem-type filter with a case-insensitive search
 * over each rule's searchable content, and changing either one refreshes the view. Message-hub
 * subscriptions let other code request a filtered view or trigger a refetch after rules change,
 * and acknowledgement messages are published when results are shown or the filter changes.
 */
using AbCommons.Commands;
using AbLanguage.Interface;
using AbLanguage.Model;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.Model.Enums;
using EasyFirewall.View.Converters;
using EasyFirewall.ViewModel.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using WindowsFirewallHelper;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class AnalysisListViewModel : BaseViewModel
    {
        /// <summary>
        /// The collection view wraps this same list, so it is only replaced inside
        /// RefreshEntriesDisplay on the dispatcher. Because a List raises no change notifications,
        /// the view sees new contents only through Refresh.
        /// </summary>
        private readonly List<AnalysisResultEntryViewModel> _analysisResults = new List<AnalysisResultEntryViewModel>();
        private readonly IAnalysisResultProvider _resultProvider;
        private readonly IUserPromptService _userPromptService;
        private readonly IFirewallRuleHelper _ruleHelper;
        private readonly ILanguage _language;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// ShowFilteredResults indexes this dictionary directly, so a message carrying a filter
        /// that InitFilters did not add would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<AnalysisResultFilter, AnalysisResultFilterViewModel> _availableFilters = new Dictionary<AnalysisResultFilter, AnalysisResultFilterViewModel>();
        private readonly object _resultsLock = new object();
        #region Properties
        /// <summary>
        /// Each RefreshEntries call replaces this source. CorrectSelectedRules also passes its
        /// token to resolution actions, so a refresh that starts while an analysis is still running
        /// can cancel a correction as well.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private AnalysisResultFilterViewModel _activeFilter;
        private string _searchText;
        private Task _analysisTask;

        public ICollectionView AnalysisResults { get; }

        public IEnumerable<AnalysisResultFilterViewModel> AvailableFilters => _availableFilters.Values;

        public string SearchText
        {
            get => _searchText;
            set => SetPropertyAndRefreshEntries(ref _searchText, value);
        }

        public AnalysisResultFilterViewModel ActiveFilter
        {
            get => _activeFilter;
            set
            {
                // The first assignment, made from InitFilters, neither acknowledges problems nor
                // records telemetry. Only later filter switches do.
                var hadNoFilter = _activeFilter == null;
                if (SetPropertyAndRefreshEntries(ref _activeFilter, value) && !hadNoFilter)
                {
                    AcknowledgeCurrentlyFilteredProblems();
                    TelemetryHelper.RecordEvent("ruleAnalysis",
                        $"filterBy.{_activeFilter}",
                        log: _log);
                }
            }
        }

        public ICommand DeleteRulesCommand { get; }
        public ICommand CorrectRulesCommand { get; }
        public ICommand SetEntryIsSelectedCommand { get; }
        public ICommand AcknowledgeProblemsOnShowCommand { get; }
        #endregion
        public AnalysisListViewModel(IAnalysisResultProvider resultProvider,
                                     IUserPromptService userPromptService,
                                     IFirewallRuleHelper ruleHelper,
                                     ILanguage language,
                                     IMessageHub messageHub,
                                     IAbLog logger, Dispatcher dispatcher) : base(logger, messageHub)
        {
            #region Fields
            _resultProvider = resultProvider;
            _userPromptService = userPromptService;
            _ruleHelper = ruleHelper;
            _language = language;
            _dispatcher = dispatcher;
            #endregion
            #region Message subscriptions
            _messageHub.Subscribe<ShowRuleAnalysis>(ShowFilteredResults);

            // Any change to the rule store forces a refetch of the rules and notifies about
            // changed results.
            _messageHub.Subscribe<LatestFirewallRulesChanged>(_ => 
                RefreshEntries(AnalysisStartOptions.ForceRefetchRules | AnalysisStartOptions.NotifyOnChangedResults));
            #endregion
            #region Commands
            SetEntryIsSelectedCommand = new RelayCommand(SetEntryIsSelected);
            // The CanExecute check scans the whole list. At least one selected entry must have an
            // analyzer that allows correction.
            CorrectRulesCommand = new RelayCommand(async _ => await CorrectSelectedRules(), 
                _ => _analysisResults.Exists(r => r.IsSelected && r.Analyzer.AllowsCorrection));
            DeleteRulesCommand = new RelayCommand(async _ => await DeleteSelectedRules(),
                _ => _analysisResults.Exists(r => r.IsSelected));
            AcknowledgeProblemsOnShowCommand = new RelayCommandGeneric<DependencyPropertyChangedEventArgs>(AcknowledgeProblemsOnShow);
            #endregion

            // Starts the initial analysis without forcing a rule refetch. The list is filled only
            // by the continuation in RefreshEntries once the run completes.
            RefreshEntries(AnalysisStartOptions.NotifyOnChangedResults);

            _language.LanguageChanged += _ => RefreshEntriesDisplay();

            // The view must exist before InitFilters runs, because setting ActiveFilter calls
            // AnalysisResults.Refresh through SetPropertyAndRefreshEntries.
            AnalysisResults = CollectionViewSource.GetDefaultView(_analysisResults);

            InitFilters();
            InitGrouping();

            AnalysisResults.Filter = FilterResults;
        }

        #region Fetch analysis results

        /// <summary>
        /// Begins the (re-)fetching and analysis of rules in the firewall rule store.
        /// If a re-fetch is already being performed, the previous one is canceled.
        /// </summary>
        /// <param name="startOptions">Defines what to run for this analysis run</param>
        private void RefreshEntries(AnalysisStartOptions startOptions)
        {
            // cancel previous analysis task
            if (_analysisTask?.IsCompleted == false)
            {
                // A source is cancelled only while its task is still running, but it is always
                // disposed and replaced. Because the continuation uses OnlyOnRanToCompletion, a
                // cancelled or faulted run leaves the displayed list unchanged.
                _cancellationTokenSource?.Cancel();
            }
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            // refetch analysis results
            _analysisTask = _resultProvider.StartAnalysis(_cancellationTokenSource.Token, startOptions)
            // reset list of analysis result entries only after the analysis is complete and was NOT cancelled
                .ContinueWith(t => RefreshEntriesDisplay(), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Call on UI thread, as it executes collection modifications
        /// </summary>
        private void RefreshEntriesDisplay()
        {
            // The continuation runs off the UI thread, so the list replacement is marshalled
            // synchronously onto the dispatcher.
            _dispatcher.Invoke(() =>
            {
                try
                {
                    // The deferral holds back view refreshes until the list has been fully
                    // replaced.
                    using (AnalysisResults.DeferRefresh())
                    {
                        lock (_resultsLock)
                        {
                            _analysisResults.Clear();
                            _analysisResults.AddRange(_resultProvider.LatestResults);
                            _log?.Info($"Refreshed analysis list with {_analysisResults.Count} rules.");
                        }
                    }

                    AnalysisResults.Refresh();
                }
                catch (Exception e)
                {
                    _log?.Error("Unexpected error while (re-)populating list of analysis results.", e);
                }
                // PropertyChanged is raised even when repopulating failed, because it sits outside
                // the try block.
                InvokePropertyChanged(nameof(AnalysisResults));
            });
        }
        #endregion Fetch analysis results

        #region Grouping and Filtering
        private void InitFilters()
        {
            _availableFilters.Clear();

            // All accepts every entry. Each of the other filters matches one AnalysisProblemType
            // by its analyzer.
            AddResultFilter(AnalysisResultFilter.All, _ => true);
            AddResultFilter(AnalysisResultFilter.DuplicateRules,
                r => r.Analyzer.ProblemType == AnalysisProblemType.DuplicateRules);
            AddResultFilter(AnalysisResultFilter.InvalidApplicationPath,
                r => r.Analyzer.ProblemType == AnalysisProblemType.InvalidApplicationPath);
            AddResultFilter(AnalysisResultFilter.ContradictoryActions,
                r => r.Analyzer.ProblemType == AnalysisProblemType.ContradictoryActions);

            // ActiveFilter starts as the first value the dictionary enumerates, and this
            // assignment also refreshes the view.
            ActiveFilter = _availableFilters.Values.FirstOrDefault();
        }

        private void InitGrouping()
        {
            // A null property path hands the whole entry to the converter. Anonymous objects
            // compare by all their property values, so two entries share a group only when both
            // the group criterion and the composed name string are equal. For example, two entries
            // with the same criterion whose friendly names differ end up in separate groups.
            AnalysisResults.GroupDescriptions.Add(new PropertyGroupDescription(null, 
                new RelayConverter<AnalysisResultEntryViewModel, object, int>((entry, _, __, ___) =>
            {
                string resultNameSuffix = _language.GetEnumTranslation(entry.Analyzer.ProblemType, separator: ", ");
                return new
                {
                    GroupByValue = entry.Analyzer.GetResultGroupCriterion(entry.Rule),
                    RuleNameMaybe = $"{entry.Rule.ApplicationFriendlyName} ({resultNameSuffix})"
                };
            })));
        }

        /// <summary>
        /// When ActiveFilter is null, every entry is hidden. A blank or whitespace-only search
        /// shows everything the filter allows. Otherwise a search for "fire" matches content
        /// containing "Firefox", since the comparison ignores case under the current culture.
        /// </summary>
        private bool FilterResults(object obj)
        {
            var entry = (AnalysisResultEntryViewModel)obj;

            if (!(ActiveFilter?.Predicate(entry) ?? false))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(SearchText))
            {
                return true;
            }

            return entry.Rule.SearchableContent.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion Grouping and Filtering

        #region Commands
        private void SetEntryIsSelected(object groupAndState)
        {
            // Expects an object[] whose first element is the group's entries as IList<object> and
            // whose second element is the new bool state. Any other shape changes no selection but
            // still raises PropertyChanged.
            if (groupAndState is object[] parameters && parameters.First() is IList<object> resultEntries 
                && parameters[1] is bool isSelected)
            {
                var entryList = resultEntries.Cast<AnalysisResultEntryViewModel>();
                // Every entry is treated as belonging to the first entry's analyzer. Selecting a
                // group of 3 duplicates marks only entries 2 and 3, so one copy stays unselected,
                // while deselecting clears all three.
                var analyzer = entryList.First().Analyzer;
                // Skip first entry in case we select since a rule may not be applicable for auto-selection (e.g. duplicate rules)
                if (isSelected && analyzer.ProblemType == AnalysisProblemType.DuplicateRules)
                {
                    entryList = entryList.Skip(1);
                }

                foreach (var entry in entryList)
                {
                    entry.IsSelected = isSelected;
                }
            }

            InvokePropertyChanged(nameof(AnalysisResults));
        }

        private async Task CorrectSelectedRules()
        {
            // Selected, correctable entries are grouped by analyzer instance, and each group is
            // passed to that analyzer's first resolution action.
            var groupedResults = _analysisResults.Where(e => e.IsSelected && e.Analyzer.AllowsCorrection)
                .GroupBy(e => e.Analyzer);

            foreach (var results in groupedResults)
            {
                var analyzer = results.Key;
                var resolutionAction = analyzer.ResolutionActions.FirstOrDefault().Value;
                var rules = results.Select(e => e.Rule);
                
                var analyzerResult = await resolutionAction(rules, _cancellationTokenSource.Token);
                // A cancelled result stops processing of the remaining groups and skips telemetry
                // for this group. A forced refetch still follows afterwards.
                if (analyzerResult.State == RuleListAnalyzerState.Cancelled)
                {
                    break;
                }
                
                TelemetryHelper.RecordEvent("analysis", $"correctRules.{analyzer.ProblemType.ToString()}",
                    value: rules.Count(), log: _log);
            }

            RefreshEntries(AnalysisStartOptions.ForceRefetchRules);
        }

        private async Task DeleteSelectedRules()
        {
            bool? userHasConfirmed = null;

            // Groups are keyed by application name together with problem type, joined by a pipe.
            string groupedByApplication(AnalysisResultEntryViewModel e) => $"{e.Rule.ApplicationName}|{e.Analyzer.ProblemType}";
            // If all entries of a group are selected and deleting all of them is not safe, ask with a warning
            if (_analysisResults.GroupBy(groupedByApplication)
                .Where(g => g.Any(e => e.IsSelected)).Any(g => g.Count() == g.Count(e => e.IsSelected) && !g.First().Analyzer.DeleteAllIsSafe))
            {
                userHasConfirmed = await _userPromptService.AskUserToConfirmFromResource(".DeleteAllRules", true, UserPromptType.Warning);
            }
            else
            {
                userHasConfirmed = await _userPromptService.AskUserToConfirmFromResource(".DeleteRule", true, UserPromptType.Confirmation);
            }

            // A null or false answer deletes nothing.
            if (userHasConfirmed == true)
            {
                // The selection is snapshotted so the set being deleted stays fixed while the work
                // runs on a background thread.
                var selectedEntries = _analysisResults.Where(e => e.IsSelected).ToList();
                _log?.Info($"[CMD] Deleting {selectedEntries.Count} rule(s)...");
                _messageHub.Publish(new ShowRuleDeleteDialog());

                await Task.Run(() =>
                {
                    foreach (var result in selectedEntries)
                    {
                        try
                        {
                            // A failure on one rule is logged, and the loop continues with the
                            // remaining rules.
                            _ruleHelper.DeleteRule(result.Rule);
                        }
                        catch (Exception e)
                        {
                            _log?.Error(e.Message, e.InnerException);
                        }
                    }

                    // This starts a new analysis from the background thread but does not wait for
                    // it. The list is rebuilt later through the dispatcher.
                    RefreshEntries(AnalysisStartOptions.ForceRefetchRules);
                });

                _messageHub.Publish(new ShowRuleDeleteDialog());

                TelemetryHelper.RecordEvent("analysis", "deleteRules", value: selectedEntries.Count, log: _log);
            }
        }
        #endregion

        private void ShowFilteredResults(ShowRuleAnalysis searchObj)
        {
            // Search text is replaced only when the message carries non-blank text. The filter,
            // however, is applied for every non-null message.
            if (!string.IsNullOrWhiteSpace(searchObj?.SearchText))
            {
                SearchText = searchObj.SearchText;
            }

            if (searchObj != null)
            {
                ActiveFilter = _availableFilters[searchObj.Filter];
            }
        }

        private void AcknowledgeProblemsOnShow(DependencyPropertyChangedEventArgs isVisibleChangedEventArgs)
        {
            // NewValue arrives boxed, so Equals(true) acknowledges only when visibility changes to
            // true.
            if (isVisibleChangedEventArgs.NewValue.Equals(true))
            {
                AcknowledgeCurrentlyFilteredProblems();
            }
        }

        /// <summary>
        /// Call this once a user has viewed the list of analysis results.
        /// </summary>
        private void AcknowledgeCurrentlyFilteredProblems()
        {
            AnalysisProblemType? filteredProblemType = null;
            // The cast relies on each AnalysisResultFilter other than All sharing its numeric
            // value with the matching AnalysisProblemType. A null type acknowledges problems of
            // every type.
            if (ActiveFilter.FilterType != AnalysisResultFilter.All)
            {
                filteredProblemType = (AnalysisProblemType) ActiveFilter.FilterType;
            }
            _messageHub.Publish(new AnalysisResultsAcknowledged(filteredProblemType));
        }

        #region Utility
        /// <summary>
        /// Set a property and refresh the list of analysis result entries if the value actually changed.
        /// </summary>
        /// <param name="storage">The property to set.</param>
        /// <param name="value">New property value to set</param>
        /// <param name="propertyName">The name of the property calling this (auto-filled by default).</param>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <returns>True if the value actually changed, else false.</returns>
        private bool SetPropertyAndRefreshEntries<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // SetProperty raises PropertyChanged and returns true only when the value changed. In
            // that case Refresh re-runs FilterResults over every entry.
            var retVal = SetProperty(ref storage, value, propertyName);

            if (retVal)
            {
                AnalysisResults.Refresh();
            }

            return retVal;
        }
    
        private void AddResultFilter(AnalysisResultFilter filterType, Predicate<AnalysisResultEntryViewModel> predicate)
        {
            // Dictionary.Add throws on a duplicate filter type, which is why InitFilters clears
            // the dictionary before adding.
            _availableFilters.Add(filterType, new AnalysisResultFilterViewModel(filterType, predicate, _language));
        }

        #endregion Utility
    }
}

/*
 * Drives the dashboard. It mirrors firewall, panic-mode and Wi-Fi state from MainViewModel, lists
 * the newest rules grouped per application, and hides analysis summaries whose result hash the
 * user has acknowledged. Most updates arrive as message-hub messages subscribed in the
 * constructor. These either re-raise PropertyChanged for properties that forward to MainViewModel
 * or rebuild shared collections. Silent mode suppresses new-rule notifications. Setting
 * IsSilentModeActive calls ToggleSilentMode, and activation either shows an unlimited view or
 * starts a one-second DispatcherTimer that counts SilentModeTimeRemaining down. On expiry, silent
 * mode is deactivated without going back through the setter. OnLoaded starts IP connection
 * monitoring.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AbLanguage.Interface;
using AbLanguage.Model;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using EasyFirewall.Services.Factories;
using EasyFirewall.Messages;
using EasyFirewall.ViewModel.ViewModels.Base;

namespace EasyFirewall.ViewModel.ViewModels;

public class DashboardViewModel : BaseViewModel
{
    private readonly MainViewModel _mainViewModel;
    private readonly FirewallAppRuleGroupFactory _ruleGroupFactory;
    private readonly AppSettings _appSettings;
    private readonly Func<IEnumerable<AnalysisResultEntryViewModel>, AnalysisResultSummaryViewModel> _analysisResultSummaryFactory;
    private readonly IIpConnectionWatcher _ipConnectionWatcher;
    private readonly INetConnectionWatcher _connectionWatcher;
    /// <summary>
    /// Token source whose token is handed to the IP connection watcher in OnLoaded.
    /// </summary>
    private readonly CancellationTokenSource _ipConnectionWatcherCts;
    private readonly ILanguage _language;
    private readonly DispatcherTimer _silentModeTimer;
    /// <summary>
    /// Main-window height above which the analysis widget is shown; compared strictly in
    /// OnMainWindowSizeChanged.
    /// </summary>
    private readonly double _heightThresholdForAnalysisWidget = 850;
    /// <summary>
    /// Backing store wrapped by the NewestRules view, so it is cleared and refilled in place rather
    /// than replaced.
    /// </summary>
    private readonly ObservableCollection<FirewallAppRuleGroupViewModel> _newestRules = new();

    private GridLength _analysisWidgetHeight;
    private bool _isSilentModeActive;
    private string _silentModeView = SilentModeView.DurationSelector;
    private SilentModeDuration _selectedSilentModeDuration;
    private TimeSpan _silentModeTimeRemaining;
    private bool _showAnalyseWidget;
    private bool _showSilentModeWidget;

    public DashboardViewModel(MainViewModel mainViewModel, FirewallAppRuleGroupFactory ruleGroupFactory, AppSettings appSettings,
        Func<IEnumerable<AnalysisResultEntryViewModel>, AnalysisResultSummaryViewModel> analysisResultSummaryFactory,
        IIpConnectionWatcher ipConnectionWatcher, INetConnectionWatcher connectionWatcher,
        IAbLog logger, ILanguage language, IMessageHub messageHub) : base(logger, messageHub)
    {
        _mainViewModel = mainViewModel;
        _ruleGroupFactory = ruleGroupFactory;
        _appSettings = appSettings;
        _analysisResultSummaryFactory = analysisResultSummaryFactory;
        _connectionWatcher = connectionWatcher;
        _ipConnectionWatcher = ipConnectionWatcher;
        _language = language;
        _ipConnectionWatcherCts = new CancellationTokenSource();

        // Sorts newest detection first, and entries with equal LastDetected by application name
        // ascending.
        NewestRules = CollectionViewSource.GetDefaultView(_newestRules);
        NewestRules.SortDescriptions.Add(new SortDescription(nameof(FirewallAppRuleGroupViewModel.LastDetected), ListSortDirection.Descending));
        NewestRules.SortDescriptions.Add(new SortDescription(nameof(FirewallAppRuleGroupViewModel.ApplicationName), ListSortDirection.Ascending));
        _language.LanguageChanged += OnLanguageChanged;

        _messageHub.Subscribe<FirewallStatusChanged>(OnFirewallStatusChanged);
        _messageHub.Subscribe<PanicModeStatusChanged>(OnPanicModeStatusChanged);
        _messageHub.Subscribe<LatestFirewallRulesChanged>(OnLatestRulesChanged);
        _messageHub.Subscribe<AnalysisResultsChanged>(OnAnalysisResultsChanged);
        _messageHub.Subscribe<AnalysisResultsAcknowledged>(OnAnalysisResultsAcknowledged);
        _messageHub.Subscribe<MainWindowSizeChanged>(OnMainWindowSizeChanged);
        _messageHub.Subscribe<AppSettingsChanged>(OnAppSettingsChanged);

        // Every SilentModeDuration value is offered; ActivateSilentMode reads each numeric value
        // as minutes, except Unlimited.
        SilentModeDurations = Enum.GetValues(typeof(SilentModeDuration)).Cast<SilentModeDuration>();
        SelectedSilentModeDuration = SilentModeDuration.TenMinutes;
        // The widget is shown only while new-rule notifications are enabled, since silent mode
        // only suppresses those.
        ShowSilentModeWidget = _appSettings.NotifyOnNewRules;

        // A DispatcherTimer ticks on the UI thread, so its handler sets bound properties directly.
        _silentModeTimer = new DispatcherTimer();
        _silentModeTimer.Interval = TimeSpan.FromSeconds(1);
        _silentModeTimer.Tick += OnSilentModeTimerTick;

        _mainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
    }

    private void OnMainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The name of this class's IsWifiEnabled is compared against MainViewModel's event; both
        // classes use the same property name, so the relay works.
        if (e.PropertyName == nameof(IsWifiEnabled))
        {
            InvokePropertyChanged(nameof(IsWifiEnabled));
        }
    }

    private void OnAppSettingsChanged(AppSettingsChanged msg)
    {
        // Only the NotifyOnNewRules setting affects the dashboard; other setting changes are
        // ignored.
        if (msg.SettingName != nameof(AppSettings.NotifyOnNewRules))
        {
            return;
        }

        ShowSilentModeWidget = _appSettings.NotifyOnNewRules;

        if (!ShowSilentModeWidget)
        {
            // Turning notifications off also ends any running silent mode, by the interactive path
            // so the setter runs.
            DeactivateSilentMode(interactive: true);
        }
    }

    /// <summary>
    /// Stuff to do when the UserControl has been loaded.
    /// </summary>
    public void OnLoaded()
    {
        _ipConnectionWatcher.StartMonitoring(_ipConnectionWatcherCts.Token);
    }

    private void OnFirewallStatusChanged(FirewallStatusChanged obj)
    {
        // Both properties forward to MainViewModel, so a status message only needs to re-raise
        // their notifications.
        InvokePropertyChanged(nameof(FirewallActivated));
        InvokePropertyChanged(nameof(IsExternalFirewallActive));
    }

    private void OnLanguageChanged(LanguageMeta newLanguage)
    {
        InvokePropertyChanged(nameof(SilentModeDurations));
        InvokePropertyChanged(nameof(SelectedSilentModeDuration));
    }

    /// <summary>
    /// Loads the newest firewall rules and displays them.
    /// </summary>
    private void OnLatestRulesChanged(LatestFirewallRulesChanged msg)
    {
        _log?.Info($"Got notification about {msg.LatestRules.Count()} rules ({msg.NewRules.Count()} fresh)");

        // Counts individual rules across all groups, for the log line only.
        var rulesCount = 0;
        // The list is rebuilt from LatestRules on every message, so earlier entries not in the
        // message disappear.
        _newestRules.Clear();

        foreach (var ruleGroup in _ruleGroupFactory.CreateGroupsFromRules(msg.LatestRules))
        {
            _newestRules.Add(ruleGroup);
            rulesCount += ruleGroup.Rules.Count();
        }
        _log?.Info($"Processed {rulesCount} recently added rules for {_newestRules.Count} distinct applications.");

        // Send notification about new firewall rules
        if (_appSettings.NotifyOnNewRules && !IsSilentModeActive && msg.NewRules.Any())
        {
            // Fresh rules are grouped separately and one notification is published per application
            // group. Nothing is sent when notifications are off, silent mode is on, or no rule is
            // fresh.
            foreach (var ruleGroup in _ruleGroupFactory.CreateGroupsFromRules(msg.NewRules, true))
            {
                ShowNotificationMessage notificationMessage;

                // A group is reported as modified if any of its rules changed from block to allow;
                // otherwise it is reported as newly created. Both notifications last 20 seconds
                // and take the application name as format argument.
                if (ruleGroup.Rules.Any(r => r.ChangedFromBlockToAllow))
                {
                    // Notification about a modified rule (block -> allow)
                    notificationMessage = new ShowNotificationMessage("EasyFirewall.Notification.RuleActionModified", ruleGroup, timeoutMillis: 20000,
                        formatArgs: ruleGroup.ApplicationName);
                }
                else
                {
                    // Notification about a new firewall rule
                    notificationMessage = new ShowNotificationMessage("EasyFirewall.Notification.NewRuleCreated", ruleGroup, timeoutMillis: 20000,
                        formatArgs: ruleGroup.ApplicationName);
                }

                _messageHub.Publish(notificationMessage);
            }
        }
    }

    /// <summary>
    /// Creates summaries for the analysis results.
    /// </summary>
    private void OnAnalysisResultsChanged(AnalysisResultsChanged msg)
    {
        // One summary is created per analyzer problem type.
        var groups = msg.CurrentResults.GroupBy(e => e.Analyzer.ProblemType);

        // Summaries are rebuilt each time, so problem types absent from the current results
        // vanish.
        _mainViewModel.AnalysisResultSummaries.Clear();

        foreach (var group in groups)
        {
            var problemType = group.Key;
            var summary = _analysisResultSummaryFactory(group);

            // A summary is hidden only if its type was acknowledged with exactly this hash. For
            // example, a matching hash stays hidden, changed results give a new hash and show
            // again, and a never-acknowledged type is shown.
            if (!_appSettings.LastAcknowledgedAnalysisResults.TryGetValue(problemType, out var lastAcknowledgedProblemHash)
                || summary.ResultHash != lastAcknowledgedProblemHash)
            {
                _mainViewModel.AnalysisResultSummaries.Add(summary);
            }
        }
    }

    /// <summary>
    /// User has ignored the current analysis results, which means we save the current state of all results until they change.
    /// </summary>
    private void OnAnalysisResultsAcknowledged(AnalysisResultsAcknowledged msg)
    {
        // A problem type targets one visible summary; null acknowledges all of them.
        if (msg.ProblemType != null)
        {
            // Specific analysis result
            var analysisSummary = AnalysisResultSummaries.FirstOrDefault(s => s.ProblemType == msg.ProblemType);
            // If that type is not currently shown, nothing is recorded and settings are not saved.
            if (analysisSummary == null)
                return;

            _appSettings.LastAcknowledgedAnalysisResults[analysisSummary.ProblemType] = analysisSummary.ResultHash;
            _mainViewModel.AnalysisResultSummaries.Remove(analysisSummary);
        }
        else
        {
            // All results
            foreach (var summary in AnalysisResultSummaries)
            {
                // Hashes are recorded in the loop and the list is cleared afterwards, because
                // AnalysisResultSummaries is the same collection that Clear empties and it cannot
                // change while being enumerated.
                _appSettings.LastAcknowledgedAnalysisResults[summary.ProblemType] = summary.ResultHash;
            }
            _mainViewModel.AnalysisResultSummaries.Clear();
        }

        // Persists the acknowledged hashes that OnAnalysisResultsChanged compares against.
        _appSettings.Save();
    }

    /// <summary>
    /// Size of main window (and therefor available screen space) has changed, maybe dashboard should rearrange itself.
    /// </summary>
    private void OnMainWindowSizeChanged(MainWindowSizeChanged changed)
    {
        // Example: a height of 900 shows the widget; 850 or less hides it.
        ShowAnalyseWidget = changed.Height > _heightThresholdForAnalysisWidget;
    }

    private void OnPanicModeStatusChanged(PanicModeStatusChanged obj)
    {
        InvokePropertyChanged(nameof(IsPanicModeEnabled));
    }

    private void OnSilentModeTimerTick(object sender, EventArgs e)
    {
        // Expiry is checked before decrementing, so a ten-minute mode ends on tick 601. Ticks 1 to
        // 600 count 600 seconds down to zero, and the next tick deactivates.
        if (SilentModeTimeRemaining <= TimeSpan.Zero && IsSilentModeActive)
        {
            // Non-interactive so the setter is bypassed, and the user is told through the
            // notification instead.
            DeactivateSilentMode(interactive: false);
            _messageHub.Publish(new ShowNotificationMessage("EasyFirewall.Notification.SilentModeEndedNotification", timeoutMillis: 15000));
        }
        else
        {
            SilentModeTimeRemaining = SilentModeTimeRemaining.Subtract(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Reached from the IsSilentModeActive setter after the value actually changed.
    /// </summary>
    private void ToggleSilentMode(bool isActive)
    {
        if (isActive)
        {
            ActivateSilentMode(SelectedSilentModeDuration);
        }
        else
        {
            DeactivateSilentMode(interactive: true);
        }
    }

    private void ActivateSilentMode(SilentModeDuration duration)
    {
        // Activation proceeds only when the flag is already set, as it is when reached from the
        // setter.
        if (!IsSilentModeActive)
            return;

        // Unlimited starts no timer; it ends only by user toggle or by disabling notifications.
        if (duration == SilentModeDuration.Unlimited)
        {
            CurrentSilentModeView = SilentModeView.Unlimited;
            TelemetryHelper.RecordEvent("dashboard", "silentMode.activated", log: _log);
            return;
        }

        // The enum's numeric value is used as minutes for both the countdown and telemetry.
        var minutes = (int)duration;
        CurrentSilentModeView = SilentModeView.CountDown;
        SilentModeTimeRemaining = TimeSpan.FromMinutes(minutes);
        TelemetryHelper.RecordEvent("dashboard", "silentMode.activated", value: minutes, log: _log);
        _silentModeTimer.Start();
    }

    private void DeactivateSilentMode(bool interactive)
    {
        // Stopping first keeps a pending tick from decrementing or notifying after deactivation.
        _silentModeTimer.Stop();

        if (interactive)
        {
            // If silent mode was active, the setter re-enters this method once; the second call
            // finds the value unchanged and does not recurse further.
            IsSilentModeActive = false;
        }
        else
        {
            // Bypass the setter so that silent mode is not toggled again
            _isSilentModeActive = false;
            InvokePropertyChanged(nameof(IsSilentModeActive));
        }

        // Returns the widget to the duration picker for the next activation.
        CurrentSilentModeView = SilentModeView.DurationSelector;
        TelemetryHelper.RecordEvent("dashboard", "silentMode.deactivated", nonInteractive: !interactive,
            log: _log);
    }

    #region UI Properties
    public GridLength AnalysisWidgetHeight
    {
        get => _analysisWidgetHeight;
        set => SetProperty(ref _analysisWidgetHeight, value);
    }

    public bool IsSilentModeActive
    {
        get => _isSilentModeActive;
        set
        {
            // The toggle runs only on a real change, so assigning the current value starts or
            // stops nothing.
            if (SetProperty(ref _isSilentModeActive, value))
            {
                ToggleSilentMode(_isSilentModeActive);
            }
        }
    }

    public string CurrentSilentModeView
    {
        get => _silentModeView;
        set => SetProperty(ref _silentModeView, value);
    }

    public SilentModeDuration SelectedSilentModeDuration
    {
        get => _selectedSilentModeDuration;
        set => SetProperty(ref _selectedSilentModeDuration, value);
    }

    public TimeSpan SilentModeTimeRemaining
    {
        get => _silentModeTimeRemaining;
        set => SetProperty(ref _silentModeTimeRemaining, value);
    }

    public bool FirewallActivated
    {
        get => _mainViewModel.FirewallActivated;
        set => _mainViewModel.FirewallActivated = value;
    }

    public bool ShowAnalyseWidget
    {
        get => _showAnalyseWidget;
        set
        {
            if (SetProperty(ref _showAnalyseWidget, value))
            {
                // When shown, the widget takes the remaining space (star sizing); when hidden, it
                // shrinks to its content (auto sizing).
                AnalysisWidgetHeight = value ? new GridLength(1, GridUnitType.Star) : new GridLength(1, GridUnitType.Auto);
            }
        }
    }

    public bool ShowSilentModeWidget
    {
        get => _showSilentModeWidget;
        set => SetProperty(ref _showSilentModeWidget, value);
    }

    /// <summary>
    /// Read-only forwards; the view learns of changes through the PropertyChanged relays in the
    /// message handlers.
    /// </summary>
    public bool IsExternalFirewallActive => _mainViewModel.IsExternalFirewallActive;

    public bool IsPanicModeEnabled => _mainViewModel.IsPanicModeEnabled;

    public bool IsWifiEnabled
    {
        get => _mainViewModel.IsWifiEnabled;
        set => _mainViewModel.IsWifiEnabled = value;
    }

    public bool IsWifiAdapterPresent => _mainViewModel.IsWifiAdapterPresent;

    public IpConnectionSummary IpConnectionSummary => _ipConnectionWatcher.ConnectionSummary;

    public ICollectionView NewestRules { get; }

    public IEnumerable<SilentModeDuration> SilentModeDurations { get; }

    public IEnumerable<ConnectedNetworkViewModel> ConnectedNetworks => _connectionWatcher.ConnectedNetworks;

    public IEnumerable<AnalysisResultSummaryViewModel> AnalysisResultSummaries => _mainViewModel.AnalysisResultSummaries;

    public ICommand ToggleWifiCommand => _mainViewModel.ToggleWifiCommand;
    #endregion
}

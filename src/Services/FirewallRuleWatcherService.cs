using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using WindowsFirewallHelper;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using EasyFirewall.ViewModel.ViewModels;
using Easy.MessageHub;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.Services
{
    /// <summary>
    /// Detects new firewall rules and modifications to existing ones and ensures that
    /// some records are persisted in the application's settings storing file.
    /// </summary>
    /// <remarks>
    /// This service monitors changes in the firewall configuration by periodically polling the
    /// firewall rule set and comparing them to previously checked rules stored in a settings
    /// dictionary. If any new rules are detected, they are added to a separate collection and
    /// reported back to the application.
    /// </remarks>
    public class FirewallRuleWatcherService : IFirewallRuleWatcher
    {
        private readonly AppSettings _appSettings;
        private readonly IAbLog _log;
        private readonly IMessageHub _messageHub;
        private readonly AbLanguage.Interface.ILanguage _language;
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// These locks are static, so every instance of this service shares them.
        /// </summary>
        private static readonly object _dictLock = new();
        private static readonly object _confirmLock = new();

        // Shared storage for latest checked rules and their states.
        // Entries with key = firewall rule UID and value = rule state (FirewallAction, LastSeen, isNew) .
        private readonly IDictionary<string, FirewallRuleState> _latestCheckedRuleIDs;
        // Entries with key = firewall rule UID and value = ViewModel (including app paths).
        private readonly Dictionary<string, FirewallRuleViewModel> _latestCheckedRules = new();
        public IEnumerable<FirewallRuleViewModel> LatestRules => _latestCheckedRules.Values;

        private readonly IUserPromptService _userPromptService;

        // Indicates whether we've sent the initial notification to the UI.
        private bool _initialNotificationSent;

        /// <summary>
        /// Initializes a new instance of the <see cref="FirewallRuleWatcherService"/> class.
        /// </summary>
        public FirewallRuleWatcherService(AppSettings appSettings, AbLanguage.Interface.ILanguage language, IUserPromptService userPromptService, IAbLog logger, IMessageHub messageHub)
        {
            _appSettings = appSettings;
            _language = language;

            _userPromptService = userPromptService;

            _log = logger;
            _messageHub = messageHub;

            _log?.Info("Reading stored rule states from settings...");
            // This is the same dictionary object as the one in settings, so changes made here also
            // reach the settings before each save.
            _latestCheckedRuleIDs = _appSettings.StoredFirewallRuleIDs;
            _log?.Info($"Got {_latestCheckedRuleIDs?.Count ?? 0} rule states from settings.");

            // Captures the dispatcher of the thread that builds the service, which must be the UI
            // thread for the later Invoke calls to reach the UI.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _initialNotificationSent = false;

            var profile = FirewallManager.Instance.GetActiveProfile();
            // Only fills in values that are not stored yet, so a change made while the app was
            // closed is still detected at the first check.
            _appSettings.LastDefaultOutboundAction ??= profile?.DefaultOutboundAction;
            _appSettings.LastDefaultInboundAction ??= profile?.DefaultInboundAction;
            _appSettings.Save();
        }

        /// <inheritdoc/>
        public Task StartMonitoring(CancellationToken cancellationToken)
        {
            _log?.Info($"Starting monitor thread for firewall rule changes...");
            return Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Waits up to 5 seconds for AcknowledgeNewRules or DeclineNewRules; if
                        // that times out, this round skips the rule check but still checks the
                        // default actions.
                        if (Monitor.TryEnter(_dictLock, 5000)) // Dictionary accessed in two places.
                        {
                            try
                            {
                                CheckForNewRules();
                            }
                            finally
                            {
                                Monitor.Exit(_dictLock);
                            }
                        }

                        // CheckDefaultActions can occur concurrently.
                        Task.Run(CheckDefaultActions);

                        // Cancelling throws here; the catch below logs it and the loop condition
                        // then ends the loop.
                        await Task.Delay(_appSettings.RuleCheckInterval, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        // Any exception is logged and polling goes on after the same interval, so
                        // an error that comes back every time is not retried at once.
                        _log?.Error("Unexpected error while checking for new rules and changed default actions. (suppressed)", ex);
                        cancellationToken.WaitHandle.WaitOne(_appSettings.RuleCheckInterval);
                    }
                }

            }, cancellationToken);
        }

        private void CheckDefaultActions()
        {
            try
            {
                // Without a timeout, this returns at once when a check is still running, so rounds
                // never queue up behind an open prompt.
                if (Monitor.TryEnter(_confirmLock))
                {
                    _log?.Debug("Checking for changed default actions...");
                    try
                    {
                        var profile = FirewallManager.Instance.GetActiveProfile();
                        // With no active profile, nothing is checked or saved.
                        if (profile is null) { return; }

                        FirewallAction? lastOutboundAction = _appSettings.LastDefaultOutboundAction;
                        if (CheckDefaultActionChanged(ref lastOutboundAction, profile.DefaultOutboundAction, FirewallAction.Allow, ".DefaultOutboundActionChanged"))
                        {
                            // On revert, the stored value is written back to the system; the ref
                            // value was left as it was, so the setting stays the same.
                            profile.DefaultOutboundAction = _appSettings.LastDefaultOutboundAction.Value;
                        }
                        _appSettings.LastDefaultOutboundAction = lastOutboundAction;

                        FirewallAction? lastInboundAction = _appSettings.LastDefaultInboundAction;
                        if (CheckDefaultActionChanged(ref lastInboundAction, profile.DefaultInboundAction, FirewallAction.Block, ".DefaultInboundActionChanged"))
                        {
                            profile.DefaultInboundAction = _appSettings.LastDefaultInboundAction.Value;
                        }
                        // Both actions are written back in any case; when the user keeps a change,
                        // the new system value becomes the baseline.
                        _appSettings.LastDefaultInboundAction = lastInboundAction;

                        // The rule check changes the stored rule dictionary, so the settings are
                        // saved under its lock.
                        lock (_dictLock)
                        {
                            _appSettings.Save();
                        }
                        _log?.Debug("Finished checking for changed default actions.");
                    }
                    finally
                    {
                        Monitor.Exit(_confirmLock);
                    }
                }
                else
                {
                    _log?.Debug("Check for changed default actions is already in progress.");
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Unexpected error while checking for changed default actions. (suppressed)", ex);
            }
        }

        /// <summary>
        /// Checks if the specified default action has changed and triggers a notification
        /// to bring the main window into view if a potentially insecure action has been applied.
        /// </summary>
        /// <param name="previousAction">Reference to the action in app settings.</param>
        /// <param name="currentAction">The action assigned from system.</param>
        /// <param name="recommendedAction">The action this feature endorses.</param>
        /// <param name="baseResKey">The resource key the prompt texts are built from.</param>
        /// <returns>True if the user chose to revert the change.</returns>
        private bool CheckDefaultActionChanged(ref FirewallAction? previousAction, FirewallAction currentAction, 
            FirewallAction recommendedAction, string baseResKey)
        {
            // A null stored value differs from any current action, so it also triggers a prompt.
            if (previousAction != currentAction)
            {
                _log?.Info($"Detected {baseResKey} ...");

                UserPromptType promptType = UserPromptType.Confirmation;
                string recommendation = "Recommended";
                if (currentAction != recommendedAction)
                {
                    promptType = UserPromptType.Warning;
                    recommendation = "NotRecommended";

                    // Flashes the window only for a change away from the recommended action; Send
                    // is the highest priority, so this runs before other queued UI work.
                    _dispatcher.Invoke(() =>
                    {
                        _messageHub.Publish(new ShowApplication(ShowApplicationFlags.FlashBoth));
                    }, DispatcherPriority.Send);
                }

                
                var task = _userPromptService.AskUserToConfirmFromResource(
                    baseResKey,
                    false, 
                    promptType,
                    _language.GetEnumTranslation(previousAction, null, ", "),
                    _language.GetEnumTranslation(currentAction, null, ", "),
                    UserPromptTexts.GetFormattedTextFromResource(_language, baseResKey + "." + recommendation)
                    );
                // Blocks this worker thread until the user answers, so it must never run on the UI
                // thread, which the prompt needs.
                task.Wait();

                // A null (cancel) result is handled like No: the change is kept and becomes the
                // new baseline.
                if (task.Result == true)
                {
                    // If the user decides to revert/reset back to the previous default; we do not
                    // need to update this settings item as we're back to the same state as last time.
                    return true;
                }
                else
                { // If user does not confirm, it will update settings and not trigger a reset.
                    previousAction = currentAction;
                }
            }
            return false;
        }


        /// <inheritdoc/>
        public void AcknowledgeNewRules(IEnumerable<FirewallRuleViewModel> rules)
        {
            // Shares the lock with the polling loop so the dictionaries are not rebuilt while they
            // are being changed here.
            lock (_dictLock)
            {
                foreach (var fwRule in rules)
                {
                    // Modify view-model, dictionary entry and current state.
                    fwRule.IsRecent = false;
                    fwRule.ChangedFromBlockToAllow = false;
                    // A rule deleted from the firewall and purged since the last refresh has no
                    // entries left.
                    if (!_latestCheckedRuleIDs.ContainsKey(fwRule.UniqueId) || !_latestCheckedRules.ContainsKey(fwRule.UniqueId))
                        continue;
                    _appSettings.StoredFirewallRuleIDs[fwRule.UniqueId].IsRecent = false;
                    _latestCheckedRules[fwRule.UniqueId].IsRecent = false;
                    _latestCheckedRuleIDs[fwRule.UniqueId].IsRecent = false;
                }

                _appSettings.Save();
                _messageHub.Publish(new LatestFirewallRulesChanged(_latestCheckedRules.Values,
                    Enumerable.Empty<FirewallRuleViewModel>()));
            }
        }

        /// <inheritdoc/>
        public void DeclineNewRules(IEnumerable<FirewallRuleViewModel> rules)
        {
            lock (_dictLock)
            {
                foreach (FirewallRuleViewModel fwRule in rules)
                {
                    try
                    {
                        FirewallRuleHelper.ModifyAction(false, fwRule);
                        fwRule.IsRecent = false;
                        fwRule.ChangedFromBlockToAllow = false;
                        _appSettings.StoredFirewallRuleIDs[fwRule.UniqueId].IsRecent = false;
                        _latestCheckedRules[fwRule.UniqueId].IsRecent = false;
                        _latestCheckedRuleIDs[fwRule.UniqueId].IsRecent = false;
                        // Saves and publishes after each rule, so the rules already declined are
                        // kept if a later one fails.
                        _appSettings.Save();
                        _messageHub.Publish(new LatestFirewallRulesChanged(_latestCheckedRules.Values,
                            Enumerable.Empty<FirewallRuleViewModel>()));
                    }
                    catch (Exception ex)
                    {
                        // Unlike elsewhere, _log is used here without a null check.
                        _log.Error("Could not decline rule (or set rule to blocked mode). Exception", ex);
                    }
                }
            }
        }

        private void CheckForNewRules()
        {
            _log?.Debug("Checking for new rules...");

            // Each time these "subprocesses" are called, they will check if any significant changes occurred.
            bool triggerRefresh = false;

            // Start by marking old rules as outdated/acknowledged.
            ExpireOutdatedRules(ref triggerRefresh);
            // The main event: Collect list of rules from firewall (this takes time/resources).            
            // Show rules regardless of application status (for persistent notification feature)
            var currentRules = FirewallRuleHelper.GetFirewallRules(_log, true);

            PurgeRemovedRules(currentRules, ref triggerRefresh);
            UpdateLatestCheckedRules(currentRules, out var reallyFreshRules, ref triggerRefresh);

            // Publish new rules:
            if (reallyFreshRules.Count > 0) {
                _log?.Info($"New Rules found: {reallyFreshRules.Count}");
            }
            // The first round always publishes, even with no changes, so the UI gets its first
            // list.
            if (triggerRefresh || !_initialNotificationSent)
            {
                _dispatcher.Invoke(() =>
                {
                    _messageHub.Publish(new LatestFirewallRulesChanged(_latestCheckedRules.Values, reallyFreshRules));
                    _initialNotificationSent = true;
                });
            }

            _log?.Debug("Saving checked rules' states to settings...");
            _appSettings.LastFirewallRuleCheck = DateTime.Now;
            // Assigns the same dictionary again, keeping settings and watcher state in step before
            // the save.
            _appSettings.StoredFirewallRuleIDs = _latestCheckedRuleIDs;
            _appSettings.Save();
        }

        private void ExpireOutdatedRules(ref bool triggerRefresh)
        {
            // For example, with IgnoreNewRulesAfterXdays = 7, rules captured more than 7 days ago
            // lose their recent flag.
            DateTime expirationThreshold = DateTime.Now.AddDays(-1 * _appSettings.IgnoreNewRulesAfterXdays);
            // First we make sure that the old rules we've seen are properly marked as acknowledged.
            foreach (var (uid, existingState) in _latestCheckedRuleIDs)
            {
                bool ruleExpired = existingState.DateCaptured < expirationThreshold && existingState.IsRecent;
                if (ruleExpired)
                {
                    _log?.Info($"Flagging aged rule: '{uid}' ({existingState.DateCaptured})");
                    existingState.IsRecent = false;
                    triggerRefresh = true;
                }
            }
        }
        private void PurgeRemovedRules(IEnumerable<FirewallRuleViewModel> currentList, ref bool triggerRefresh)
        {
            // Check if any rules have been removed from the system.
            // If any rules were removed manually (outside program), our list will be out of sync.
            foreach (var id in _latestCheckedRuleIDs.Keys.ToList())
            {
                // This is a linear search for each stored ID, so the cost grows with stored IDs
                // times current rules.
                if (!currentList.Any(e => e.UniqueId == id))
                {
                    _log?.Info($"Discarding no-longer existing rule: '{id}'");
                    _latestCheckedRuleIDs.Remove(id);
                    triggerRefresh = true;
                }
            }
        }
        private void UpdateLatestCheckedRules(
                                        IEnumerable<FirewallRuleViewModel> currentList, 
                                        out ICollection<FirewallRuleViewModel> reallyFreshRules,
                                        ref bool triggerRefresh
                                        )
        {
            // Finally, check each of thecurrent rules:
            // ------------------------------------------
            reallyFreshRules = new List<FirewallRuleViewModel>();
            // Rebuilt from scratch each round; a rule ID that shows up twice in the current list
            // makes Add throw.
            _latestCheckedRules.Clear();
            foreach (var currentRule in currentList)
            {
                if (_latestCheckedRuleIDs.TryGetValue(currentRule.UniqueId, out var existingState))
                {
                    UpdateRuleFromExistingState(currentRule, existingState, reallyFreshRules, ref triggerRefresh, _log);
                }
                else
                {
                    // This is a new rule, so we add it to our existing rules:
                    RecordUnknownRule(currentRule, reallyFreshRules);
                    triggerRefresh = true;
                }
                _latestCheckedRules.Add(currentRule.UniqueId, currentRule);
            }
        }

        private void RecordUnknownRule(FirewallRuleViewModel currentRule, ICollection<FirewallRuleViewModel> reallyFreshRules)
        {
            // On the very first check, before any check time is saved, all rules are recorded as
            // known and not flagged, so the user is not shown the whole rule set as new.
            if (_appSettings.LastFirewallRuleCheck is not null)
            {
                currentRule.IsRecent = true;
                reallyFreshRules.Add(currentRule);
            }
            else
            {
                currentRule.IsRecent = false;
            }
            _log?.Info($"Recording newly detected rule: '{currentRule.FriendlyName}'\nID: '{currentRule.UniqueId}'\nApplication: {currentRule.ApplicationFriendlyName}\nIsNew: {currentRule.IsRecent}");

            _latestCheckedRuleIDs.Add(currentRule.UniqueId, new(
                currentRule.GetHashCode(),
                currentRule.Action,
                currentRule.IsRecent,
                currentRule.DateCaptured
                ));
        }
        private static void UpdateRuleFromExistingState(FirewallRuleViewModel currentRule, FirewallRuleState existingState,
            ICollection<FirewallRuleViewModel> reallyFreshRules, ref bool triggerRefresh, IAbLog log)
        {
            // Makes sure that a rule that was previously checked is flagged according to its state.
            currentRule.IsRecent = existingState.IsRecent;
            currentRule.DateCaptured = existingState.DateCaptured;

            DateTime currentDateTime;
            // Modify the existing item:
            if (currentRule.Action != existingState.FirewallAction)
            {
                // Only a change to Allow flags the rule as recent and resets its capture time; a
                // change to Block just updates the stored state.
                if (currentRule.Action == FirewallAction.Allow)
                {
                    currentDateTime = DateTime.Now;
                    currentRule.ChangedFromBlockToAllow = true;
                    currentRule.IsRecent = true;
                    currentRule.DateCaptured = currentDateTime;
                    reallyFreshRules.Add(currentRule);
                    existingState.IsRecent = true;
                    existingState.DateCaptured = currentDateTime;
                }
                log?.Info($"Action changed from {existingState.FirewallAction} to {currentRule.Action} for rule \"{currentRule.FriendlyName}\". Scheduling UI update...");
                triggerRefresh = true;

                existingState.FirewallAction = currentRule.Action;
                // The hash is taken again after the action change, so the next round does not
                // report it once more as some other change.
                existingState.HashCode = currentRule.GetHashCode();
            }
            else
            {
                
                int currentHash = currentRule.GetHashCode();
                if (!existingState.HashCode.Equals(currentHash))
                {
                    // A stored hash of 0 is treated as unset: it is filled in without counting as
                    // a change.
                    if (existingState.HashCode != default)
                    {
                        log?.Info($"Unspecified change detected to rule \"{currentRule.FriendlyName}\". Scheduling UI update...");
                        triggerRefresh = true;
                    }
                    existingState.HashCode = currentHash;
                }
            }
        }
    }
}

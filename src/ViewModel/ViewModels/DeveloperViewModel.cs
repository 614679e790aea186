/*
 * Drives a developer test page in which each command exercises one app facility: user prompts,
 * tray notifications, the rule wizard, filtered rule lists, foreground-app picking, and a manual
 * run of the injected rule-list analyzers. Results the page displays are kept in string properties
 * with private setters. Each change to them is announced explicitly with InvokePropertyChanged.
 * Navigation and notifications go through the message hub from the base view model, and dialogs go
 * through the user prompt service.
 */
using AbCommons.Commands;
using AbGui.Controls.Dialogs.AbMessageBox;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.Model.Enums;
using EasyFirewall.Services.RuleListAnalyzers;
using EasyFirewall.View.Views;
using EasyFirewall.ViewModel.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using WindowsFirewallHelper;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class DeveloperViewModel : BaseViewModel
    {
        private readonly IUserPromptService _userPromptService;
        private readonly IFirewallRuleProvider _ruleProvider;
        /// <summary>
        /// StartRulesAnalysis runs these analyzers in their enumeration order.
        /// </summary>
        private readonly IEnumerable<IRuleListAnalyzer> _ruleAnalyzers;

		/// <summary>
		/// Holds the path that PickApp obtains from the foreground-window helper; it stays null
		/// until the first pick completes.
		/// </summary>
		public string PickedAppPath { get; private set; }

        public string AlertResult { get; private set; }

        public string SimplePromptResult { get; private set; }

        /// <summary>
        /// Gets the command to pick an app via user prompt.
        /// </summary>
        public ICommand PickAppCommand { get; }

        /// <summary>
        /// Gets the command to show an alert.
        /// </summary>
        public ICommand ShowAlertCommand { get; }

        /// <summary>
        /// Gets the command to show a simple prompt.
        /// </summary>
        public ICommand ShowSimplePromptCommand { get; }

        /// <summary>
        /// Gets the command to show the rule list with a specified filter
        /// </summary>
        public ICommand ShowRuleViewWithFilter { get; }

        /// <summary>
        /// Gets the command to show the rule creation wizard.
        /// </summary>
        public ICommand ShowRuleWizardCommand { get; }

        /// <summary>
        /// Gets the command to show some test notification in the tray.
        /// </summary>
        public ICommand ShowTrayNotificationsCommand { get; }

		public ICommand StartRulesAnalysisCommand { get; }

        public DeveloperViewModel(IFirewallRuleProvider ruleProvider, IEnumerable<IRuleListAnalyzer> ruleAnalyzers, IUserPromptService userPromptService,
            IMessageHub messageHub, IAbLog logger)
            : base(logger, messageHub)
		{
            this._userPromptService = userPromptService;
            this._ruleProvider = ruleProvider;
            this._ruleAnalyzers = ruleAnalyzers;
            this.PickAppCommand = new RelayCommand(PickApp);
            this.ShowAlertCommand = new RelayCommand(ShowAlert);
            this.ShowSimplePromptCommand = new RelayCommand(ShowSimplePrompt);
            this.ShowRuleViewWithFilter = new RelayCommand(ShowRuleListWithFilter);
            this.ShowRuleWizardCommand = new RelayCommand(ShowRuleWizard);
            this.ShowTrayNotificationsCommand = new RelayCommand(ShowTrayNotifications);
            // The async lambda lets the command start the analysis without blocking. Analyzer
            // errors are reported inside StartRulesAnalysis itself.
            this.StartRulesAnalysisCommand = new RelayCommand(async _ => await StartRulesAnalysis());
        }

		/// <summary>
		/// Runs the analyzers one after another on the same rule list, awaiting each before
		/// starting the next. An alert appears only for a DuplicateAnalyzer, InvalidPathAnalyzer or
		/// ContradictoryActionAnalyzer that found rules.
		/// </summary>
		private async Task StartRulesAnalysis()
        {
            var allRules = _ruleProvider.FirewallRules;
			// No cancellation is ever requested in this method, so each analysis runs until it
			// completes or reports an error.
			var cts = new CancellationTokenSource();

			foreach (var analyzer in _ruleAnalyzers)
            {
				var result = await analyzer.StartAnalysis(allRules, cts.Token);

			    // An error from any analyzer shows its message and then ends the whole run, so the
			    // analyzers after it are skipped.
			    if(result.State == RuleListAnalyzerState.Error)
                {
					await _userPromptService.ShowAlert($"{analyzer.ProblemType} - Error",
						$"Error analyzing rules:\n{result.Error.Message}",
						UserPromptType.Error);
					return;
			    }

				// An analyzer with no affected rules produces no alert. Otherwise the concrete
				// type picks the title and the detail shown per line. For example, an invalid-path
				// hit for a rule named App with application C:\x.exe lists "App [C:\x.exe]".
				if (result.AffectedRules.Any())
                {
                    if(analyzer is DuplicateAnalyzer)
                    {
                        string duplicateRulesList = string.Join("\n", result.AffectedRules.Select(r => r.FriendlyName));

						await _userPromptService.ShowAlert("Duplicates",
							$"The following rules were found to be duplicates:\n{duplicateRulesList}",
							UserPromptType.Neutral);
                    }
                    else if(analyzer is InvalidPathAnalyzer)
                    {
                        string invalidPathRulesList = string.Join("\n", result.AffectedRules.Select(r => $"{r.FriendlyName} [{r.ApplicationName}]"));

						await _userPromptService.ShowAlert("Invalid Paths",
							$"The following rules were found to refer to non-existing applications:\n{invalidPathRulesList}",
							UserPromptType.Neutral);
					}
                    else if(analyzer is ContradictoryActionAnalyzer)
                    {
						string contradictoryRulesList = string.Join("\n", result.AffectedRules.Select(r => $"{r.FriendlyName} [{r.Action}]"));

						await _userPromptService.ShowAlert("Contradictory Actions",
							$"The following rules were found to contain contradictory actions:\n{contradictoryRulesList}",
							UserPromptType.Neutral);
					}
				}
            }
        }

        private void ShowTrayNotifications(object obj)
		{
			// Three notifications share one text key and differ only in the format argument, so
			// several notifications can be seen at once. Each has a 20000 ms timeout, i.e. 20
			// seconds.
			_messageHub.Publish(new ShowNotificationMessage("EasyFirewall.Notification.TestNotification", null, timeoutMillis: 20000, formatArgs: "First!"));
			_messageHub.Publish(new ShowNotificationMessage("EasyFirewall.Notification.TestNotification", null, timeoutMillis: 20000, formatArgs: "Second!"));
			_messageHub.Publish(new ShowNotificationMessage("EasyFirewall.Notification.TestNotification", null, timeoutMillis: 20000, formatArgs: "Third!"));
		}

		private void ShowRuleWizard(object obj)
        {
            // Hosts the wizard view inside a message box that offers only an OK button.
            AbMessageBox.ShowInternal(new RuleCreationWizardView(), null, System.Windows.MessageBoxButton.OK);
        }

        private void ShowRuleListWithFilter(object obj)
        {
            // The command parameter must be a string or null; any other type makes this cast throw
            // InvalidCastException.
            string appFilter = (string)obj;
			// The view switch is published before the filter message. The parameter serves as the
			// filter text, with grouping by application name and RuleFilter.All.
			_messageHub.Publish(new ShowViewMessage(EasyFirewallView.RuleListView));
			_messageHub.Publish(new ShowFilteredRules(appFilter, RuleGrouping.ApplicationName, RuleFilter.All));
        }

        private async void PickApp(object obj)
        {
			// PickApp is async void, so the command returns at once; the property is set and
			// announced only when the helper's task completes.
			PickedAppPath = await FindProcessHelper.GetNextForegroundWindowProcessPathAsync(_log);
            InvokePropertyChanged(nameof(PickedAppPath));
        }

        private async void ShowAlert(object obj)
        {
            // Expects an object array with at least two elements: index 0 an optional message
            // resource key, index 1 an optional UserPromptType name. A parameter of any other type
            // does nothing.
            if (obj is object[] parameters)
            {
                var type = UserPromptType.Neutral;
				if (parameters[1] is string typeStr)
				{
                    // On a failed parse, TryParse sets type to default(UserPromptType), which
                    // replaces the Neutral preset unless Neutral is that default.
                    Enum.TryParse(typeStr, out type);
				}

                // check for translation key
                if (string.IsNullOrEmpty(parameters[0] as string))
				{
					await _userPromptService.ShowAlert("Test title", "Test message", type);
				}
				else
				{
					// A dot is prefixed to the key before the resource lookup, so "Foo" becomes
					// ".Foo".
					string msgResKey = $".{parameters[0]}";
					await _userPromptService.ShowAlertFromResource(msgResKey, type);
				}

				// Set only after the awaited alert task completes.
				AlertResult = "Alert acknowledged.";
                InvokePropertyChanged(nameof(AlertResult));
            }
        }

        private async void ShowSimplePrompt(object obj)
        {
            // The parameter must be a boxed bool; null or any other type makes this unboxing
            // throw.
            bool hasAbortOption = (bool)obj;
            var answer = await _userPromptService.AskUserToConfirm("Test title", "You totally sure?", hasAbortOption, UserPromptType.Confirmation);

            // answer is a nullable bool: true and false map to their texts, and null falls to the
            // discard arm as "Cancelled".
            SimplePromptResult = answer switch
            {
                true => "Confirmed.",
                false => "Denied.",
                _ => "Cancelled"
            };
            InvokePropertyChanged(nameof(SimplePromptResult));
        }
    }
}

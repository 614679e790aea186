/*
 * Drives a step-by-step wizard that creates a new firewall rule or edits an existing one, holding
 * a working rule object that the steps edit in place. Navigation commands move CurrentStep through
 * the RuleCreationStep values, and each command's CanExecute check validates the current step. The
 * port text box, the application path and the profile selection are checked against the working
 * rule as the user types. On the last step, FinalizeRuleCreation either adds the rule, asking
 * first if its name is already used, or saves the changes to the edited rule. It then raises
 * ButtonClicked with OK, while closing raises Cancel.
 */
using AbCommons.Commands;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model.Enums;
using EasyFirewall.ViewModel.ViewModels.Base;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WindowsFirewallHelper;
using WindowsFirewallHelper.InternalHelpers;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class RuleCreationWizardViewModel : BaseViewModel, IAbMessageBoxResultCommand
    {
        private readonly ILanguage _language;
        private readonly IUserPromptService _userPromptService;
        private FirewallRuleViewModel _newRule;
        private RuleCreationStep _currentStep;
        /// <summary>
        /// Null means the text has not yet been built from the rule's port array; the PortsAsString
        /// getter rebuilds it lazily, and a direction or protocol change resets it to null.
        /// </summary>
        private string _portsAsString = null;
        /// <summary>
        /// Set by the PortsAsString setter before validation runs; ValidatePortsAsString and the
        /// step checks read it instead of parsing the text again.
        /// </summary>
        private bool _portsValid;
        private string _summaryText;
        private bool _wizardTabsClickable = false;

        /// <summary>
        /// Lists the enum values in their declared order; CurrentStepIndex relies on the same
        /// integer values when moving between steps.
        /// </summary>
        public IEnumerable<RuleCreationStep> Steps { get; } =
            Enum.GetValues(typeof(RuleCreationStep)).Cast<RuleCreationStep>().ToList();

        public RuleCreationWizardViewModel(
            ILanguage language,
            IUserPromptService userPromptService,
            IAbLog log,
            IMessageHub messageHub)
            : base(log, messageHub)
        {
            _language = language;
            _userPromptService = userPromptService;
            // Needs _language, so it must stay after the assignment above.
            AvailableProtocols = InitAvailableProtocols();

            // Only allowed past Welcome, so the index never drops below the first step.
            PreviousStepCommand = new RelayCommand(
                o => { CurrentStepIndex -= 1; },
                o => CurrentStep > RuleCreationStep.Welcome);
            NextStepCommand = new RelayCommand(
                async o => await GoToNextStep(),
                CanGoToNextStep);
            FinalizeRuleEditingCommand = new RelayCommand(
                async o => await FinalizeRuleCreation(),
                CanFinalize);
            BrowseForApplicationCommand = new RelayCommand(o => BrowseForApplication());
            PickRunningApplicationCommand = new RelayCommand(async o => await PickRunningApplication());
            CloseCommand = new RelayCommand(CloseWizard);

            // A new rule defaults to inbound, allow, any protocol, and every profile bit set;
            // int.MaxValue is the wizard's marker for "any profile".
            NewRule = new FirewallRuleViewModel(log)
            {
                Direction = FirewallDirection.Inbound,
                Action = FirewallAction.Allow,
                Protocol = FirewallProtocol.Any,
                Profiles = (FirewallProfiles)int.MaxValue
            };
            CurrentStep = RuleCreationStep.Welcome;
        }

        public event ButtonClicked ButtonClicked;

        public ICommand PreviousStepCommand { get; }

        public ICommand NextStepCommand { get; }

        public ICommand FinalizeRuleEditingCommand { get; }

        public ICommand BrowseForApplicationCommand { get; }

        public ICommand PickRunningApplicationCommand { get; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// A rule that already has a UniqueId exists in the firewall, so the wizard is editing
        /// rather than creating.
        /// </summary>
        public bool IsEditMode => !IsUnsaved;

        public bool WizardTabsClickable
        {
            // Combined with IsEditMode, so in create mode the tabs are never clickable, whatever
            // value was stored.
            get => _wizardTabsClickable && IsEditMode;
            private set => SetProperty(ref _wizardTabsClickable, value, nameof(WizardTabsClickable));
        }

        public bool IsEditingStep => IsEditMode && CurrentStep != RuleCreationStep.Welcome && CurrentStep != RuleCreationStep.Finalize;

        public FirewallRuleViewModel NewRule
        {
            get => _newRule;
            internal set
            {
                // The rule can only be replaced before progressing past Welcome; after that the
                // steps already hold values derived from the current rule.
                if (CurrentStep > RuleCreationStep.Welcome)
                {
                    throw new InvalidOperationException(
                        "Cannot assign new rule after wizard progression has begun.");
                }

                if (_newRule != null)
                {
                    // Detaches the handler from the previous rule so its changes no longer trigger
                    // this wizard's notifications.
                    _newRule.PropertyChanged -= OnRulePropertyChanged;
                }

                // The wizard keeps the result of Clone rather than the passed object, and all
                // later edits go to that clone.
                _newRule = value.Clone() as FirewallRuleViewModel;
                _newRule.PropertyChanged += OnRulePropertyChanged;
                // A null protocol is treated as Any, so AllowsPorts and the port text have a
                // defined state.
                _newRule.Protocol = _newRule.Protocol ?? FirewallProtocol.Any;
                WizardTabsClickable = IsEditMode;

                // Every property derived from the rule is re-announced because the whole rule
                // object changed.
                InvokePropertyChanged(nameof(NewRule));
                InvokePropertyChanged(nameof(AllowsPorts));
                InvokePropertyChanged(nameof(PortsAsString));
                InvokePropertyChanged(nameof(ApplicationPath));
                InvokePropertyChanged(nameof(WelcomeText));
                InvokePropertyChanged(nameof(DirectionExplanation));
                InvokePropertyChanged(nameof(ProtocolAndPortsExplanation));
                InvokePropertyChanged(nameof(ProfilesExplanation));
            }
        }

        public bool IsUnsaved => string.IsNullOrEmpty(NewRule.UniqueId);

        public RuleCreationStep CurrentStep
        {
            get => _currentStep;
            set
            {
                SetPropertyAndNotifyDependents(ref _currentStep, value, new string[]
                {
                    nameof(CurrentStepIndex),
                    nameof(NextButtonCaption),
                    nameof(IsEditingStep)
                });
            }
        }

        public int CurrentStepIndex
        {
            // The step enum's integer value doubles as the tab index, so adding 1 moves to the
            // next declared step.
            get => (int)CurrentStep;
            set => CurrentStep = (RuleCreationStep)value;
        }

        public string NextButtonCaption => CurrentStep != RuleCreationStep.Finalize ?
            _language.GetTranslation("EasyFirewall.RuleCreationWizard.Next.Title") :
            _language.GetTranslation("EasyFirewall.RuleCreationWizard.Done.Title");

        public bool AllowsPorts => NewRule.Protocol != FirewallProtocol.Any;

        [CustomValidation(typeof(RuleCreationWizardViewModel), nameof(ValidatePortsAsString))]
        public string PortsAsString
        {
            get
            {
                // With protocol Any there are no ports to show, so the text stays null. Inbound
                // rules show local ports, and all other rules show remote ports.
                if (_portsAsString == null && NewRule.Protocol != FirewallProtocol.Any)
                {
                    UInt16[] ports = NewRule.Direction == FirewallDirection.Inbound ?
                        NewRule.LocalPorts : NewRule.RemotePorts;

                    if (ports != null)
                    {
                        _portsAsString = PortHelper.PortsToString(ports);
                    }

                    // Text built from the rule's own ports counts as valid, including when the
                    // rule has no port array.
                    _portsValid = true;
                }

                return _portsAsString;
            }
            set
            {
                if (SetProperty(ref _portsAsString, value, nameof(PortsAsString)))
                {
                    try
                    {
                        // Starts out invalid; only a completed parse below marks it valid.
                        _portsValid = false;

                        // Matches text that ends in a comma or dash plus optional spaces, such as
                        // "80," or "80- ". The finally block still runs on this return, so the
                        // text is reported as invalid until the entry is completed.
                        if (!string.IsNullOrEmpty(_portsAsString) && Regex.IsMatch(_portsAsString, "[,-]\\s*$"))
                        {
                            // Currently typing out port ranges or multiple ports ...
                            // Don't update data model while in the middle of typing
                            return;
                        }
                        else
                        {
                            UInt16[] ports = PortHelper.StringToPorts(_portsAsString);
                            if (NewRule.Direction == FirewallDirection.Inbound)
                            {
                                NewRule.LocalPorts = ports;
                            }
                            else
                            {
                                NewRule.RemotePorts = ports;
                            }

                            // Counts the entries typed. For example, "80,443-445" splits into 3
                            // pieces, so it is valid only if StringToPorts returned at least 3
                            // ports. Empty text is always valid and means no port restriction.
                            int specifiedPortCount = _portsAsString?.Split(',', '-').Length ?? 0;
                            _portsValid = (ports.Length >= specifiedPortCount) || string.IsNullOrEmpty(_portsAsString);
                        }
                    }
                    catch
                    {
                        // See 'finally'
                    }
                    finally
                    {
                        // Runs after _portsValid has been set, because ValidatePortsAsString reads
                        // that flag. Any parse exception lands here with the flag still false.
                        Validate(value, nameof(PortsAsString));
                    }
                }
            }
        }

        [CustomValidation(typeof(RuleCreationWizardViewModel), nameof(ValidateApplicationPath))]
        public string ApplicationPath
        {
            get => NewRule.ApplicationName;
            set
            {
                // The old friendly name is captured before the change so the suggestion logic can
                // tell whether the rule name was still the automatic one.
                string oldAppFriendlyName = NewRule.ApplicationFriendlyName;
                NewRule.ApplicationName = value;
                UpdateRuleNameSuggestion(oldAppFriendlyName, NewRule.ApplicationFriendlyName);
                InvokePropertyChanged(nameof(DirectionExplanation));
                InvokePropertyChanged(nameof(ProtocolAndPortsExplanation));
                InvokePropertyChanged(nameof(ProfilesExplanation));
                InvokePropertyChanged(nameof(ApplicationPath));
            }
        }

        public string WelcomeText
        {
            get
            {
                // Chooses between the Edit and Create variants of the welcome description by
                // checking whether the rule has a UniqueId.
                string suffix = IsEditMode ? "Edit" : "Create";
                return _language.GetTranslation($"EasyFirewall.RuleCreationWizard.Steps.Welcome.{suffix}.Description");
            }
        }

        public string DirectionExplanation
        {
            get
            {
                string languagePath = string.Format(
                    "EasyFirewall.RuleCreationWizard.Steps.Direction.Explanations.{0}", NewRule.Action);
                // The translated text is a format template into which the application's friendly
                // name is inserted. The key varies with the rule's action.
                return string.Format(_language.GetTranslation(languagePath), NewRule.ApplicationFriendlyName);
            }
        }

        public string ProtocolAndPortsExplanation
        {
            get
            {
                string languagePath = string.Format(
                    "EasyFirewall.RuleCreationWizard.Steps.ProtocolAndPorts.Explanations.{0}", NewRule.Direction);
                // Same pattern as DirectionExplanation, but keyed by the direction.
                return string.Format(_language.GetTranslation(languagePath), NewRule.ApplicationFriendlyName);
            }
        }

        public string ProfilesExplanation
        {
            get
            {
                string languagePath = "EasyFirewall.RuleCreationWizard.Steps.Profiles.Explanations";
                return string.Format(_language.GetTranslation(languagePath), NewRule.ApplicationFriendlyName);
            }
        }

        public string SummaryText
        {
            get => _summaryText;
            private set => SetProperty(ref _summaryText, value, nameof(SummaryText));
        }

        public IDictionary<FirewallProtocol, string> AvailableProtocols { get; }

        public static ValidationResult ValidateApplicationPath(string applicationPath, ValidationContext context)
        {
            // Environment variables are expanded for this check, as they are in CanGoToNextStep
            // and CanFinalize.
            if (!string.IsNullOrWhiteSpace(applicationPath) &&
                File.Exists(Environment.ExpandEnvironmentVariables(applicationPath)))
            {
                return ValidationResult.Success;
            }

            string errorMessage = " "; // Non-empty string to flag invalid state
            // An empty or null path fails without showing any text. A non-empty path, including
            // whitespace only, gets the translated invalid-path message.
            if (!string.IsNullOrEmpty(applicationPath))
            {
                errorMessage = (context.ObjectInstance as RuleCreationWizardViewModel)?.
                    _language.GetTranslation("EasyFirewall.RuleCreationWizard.Steps.Application.InvalidPath");
            }
            return new ValidationResult(errorMessage);
        }

        public static ValidationResult ValidatePortsAsString(string ports, ValidationContext context)
        {
            // Empty text means no port restriction, which is always allowed.
            if (string.IsNullOrEmpty(ports))
            {
                return ValidationResult.Success;
            }

            bool valid = false;
            // The validator is static, so the parse result is read from the instance that owns the
            // property.
            if (context.ObjectInstance is RuleCreationWizardViewModel instance)
            {
                valid = instance._portsValid;
            }

            if (valid)
            {
                return ValidationResult.Success;
            }
            else
            {
                return new ValidationResult(
                    (context.ObjectInstance as RuleCreationWizardViewModel)?.
                        _language.GetTranslation("EasyFirewall.RuleCreationWizard.Steps.ProtocolAndPorts.InvalidPorts"),
                    new[] { nameof(PortsAsString) });
            }
        }

        private void OnRulePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FirewallRuleViewModel.Action))
            {
                InvokePropertyChanged(nameof(DirectionExplanation));
            }
            else if (e.PropertyName == nameof(FirewallRuleViewModel.Direction))
            {
                InvokePropertyChanged(nameof(ProtocolAndPortsExplanation));

                // Parsed ports are relative to protocol direction - therefore reset:
                _portsAsString = null;
                InvokePropertyChanged(nameof(PortsAsString));
            }
            else if (e.PropertyName == nameof(FirewallRuleViewModel.Protocol))
            {
                InvokePropertyChanged(nameof(AllowsPorts));
                if (NewRule.Protocol == FirewallProtocol.Any)
                {
                    // Ports don't apply - reset:
                    PortsAsString = null;
                }
            }
            // Makes WPF call the commands' CanExecute again, so the Next and Finish buttons
            // reflect the rule's new state.
            CommandManager.InvalidateRequerySuggested();
        }

        private bool CanGoToNextStep(object obj)
        {
            if (NewRule == null)
            {
                WizardTabsClickable = false;
                return false;
            }

            bool canGoToNext = false;
            switch (CurrentStep)
            {
                case RuleCreationStep.Application:

                    // Refreshes the error shown on the path field on every CanExecute query, not
                    // just when the path changes.
                    Validate(ApplicationPath, nameof(ApplicationPath));
                    canGoToNext = ApplicationFileExists;
                    break;

                case RuleCreationStep.ProtocolAndPorts:

                    // The step passes with protocol Any, with a valid parse, or with no ports
                    // typed.
                    canGoToNext = (NewRule.Protocol == FirewallProtocol.Any ||
                                   _portsValid || string.IsNullOrEmpty(PortsAsString));
                    break;

                case RuleCreationStep.Profiles:

                    // When every bit of AllValidProfiles is selected, the selection is normalized
                    // to int.MaxValue, the "any profile" marker that the summary and finalize
                    // steps check for.
                    if (NewRule.Profiles.HasFlag(FirewallRuleHelper.AllValidProfiles))
                    {
                        NewRule.Profiles = (FirewallProfiles)int.MaxValue;
                    }

                    // At least one real profile must remain selected; extra bits outside
                    // AllValidProfiles do not count.
                    canGoToNext = ((NewRule.Profiles & FirewallRuleHelper.AllValidProfiles) != 0);
                    break;

                case RuleCreationStep.Finalize:

                    NewRule.ValidateAll();
                    canGoToNext = !NewRule.HasErrors;
                    break;

                default:

                    // Welcome and any other step without its own check can always advance, except
                    // past Finalize.
                    canGoToNext = CurrentStep < RuleCreationStep.Finalize;
                    break;
            }

            // While editing, tabs can be clicked only when the current step is valid and the
            // application exists, and the summary is kept current because the user may jump
            // straight to Finalize.
            if (IsEditMode && CurrentStep != RuleCreationStep.Finalize)
            {
                WizardTabsClickable = canGoToNext && ApplicationFileExists;
                RefreshSummaryText();
            }

            return canGoToNext;
        }

        /// <summary>
        /// Finishing needs an existing application file in addition to the current step's own
        /// check.
        /// </summary>
        private bool CanFinalize(object obj)
            => ApplicationFileExists && CanGoToNextStep(obj);

        /// <summary>
        /// Whether the rule's application file exists, with environment variables expanded.
        /// </summary>
        private bool ApplicationFileExists
            => File.Exists(Environment.ExpandEnvironmentVariables(NewRule.ApplicationName ?? string.Empty));

        private async Task GoToNextStep()
        {
            if (CurrentStep == RuleCreationStep.Finalize)
            {
                await FinalizeRuleCreation();
            }
            else
            {
                if (CurrentStep == RuleCreationStep.Profiles)
                {
                    // Built when leaving Profiles, so the Finalize step shows the values from all
                    // earlier steps.
                    RefreshSummaryText();
                }

                CurrentStepIndex += 1;
            }
        }

        private void UpdateRuleNameSuggestion(string oldAppName, string newAppName)
        {
            // Update rule name suggestion, if it was not explicitly specified by user:
            if (string.IsNullOrWhiteSpace(NewRule.Name) ||
                string.Equals(oldAppName, NewRule.Name))
            {
                NewRule.Name = newAppName;
            }
        }

        private void RefreshSummaryText()
        {
            var builder = new StringBuilder();

            string directionText = _language.GetTranslation(
                string.Format("EasyFirewall.RuleCreationWizard.Steps.Finalize.Direction.{0}", NewRule.Direction));
            string actionText = _language.GetTranslation(
                string.Format("EasyFirewall.RuleCreationWizard.Steps.Finalize.Action.{0}", NewRule.Action));

            string template = _language.GetTranslation("EasyFirewall.RuleCreationWizard.Steps.Finalize.DirectionAndActionTemplate");
            builder.Append(string.Format(template, directionText, actionText));

            // The profiles sentence is left out when every profile is allowed.
            if (NewRule.Profiles != (FirewallProfiles)int.MaxValue)
            {
                // Wizard allows specifying 'Any' and profile mask implies 'Unspecified' (not in list):
                var validProfiles = NewRule.Profiles & FirewallRuleHelper.AllValidProfiles;
                string profilesText = _language.GetEnumTranslation(validProfiles);

                template = _language.GetTranslation("EasyFirewall.RuleCreationWizard.Steps.Finalize.ProfilesTemplate");
                builder.Append(string.Format(template, profilesText));
            }

            // "[br/]" separates the summary lines; the view presumably turns it into line breaks.
            builder.Append("[br/]");
            template = _language.GetTranslation("EasyFirewall.RuleCreationWizard.Steps.Finalize.ApplicationTemplate");
            builder.Append(string.Format(template, NewRule.ApplicationName));

            builder.Append("[br/]");
            template = _language.GetTranslation("EasyFirewall.RuleCreationWizard.Steps.Finalize.ProtocolTemplate");
            builder.Append(string.Format(template, GetTranslatedProtocol(NewRule.Protocol)));

            builder.Append("[br/]");
            // The template key includes the direction, so inbound and outbound rules describe
            // their ports differently.
            string key = $"EasyFirewall.RuleCreationWizard.Steps.Finalize.{NewRule.Direction}PortsTemplate";
            template = _language.GetTranslation(key);
            // Invalid or blank port text is summarized as all ports, since that is what the rule
            // will use.
            string portsText = _portsValid && !string.IsNullOrWhiteSpace(PortsAsString) ?
                PortsAsString : _language.GetTranslation("EasyFirewall.Enum.FirewallPort.All");
            builder.Append(string.Format(template, portsText));

            SummaryText = builder.ToString();
        }

        private void BrowseForApplication()
        {
            OpenFileDialog dlg = new OpenFileDialog()
            {
                FileName = ApplicationPath,
                Filter = _language.GetTranslation("EasyFirewall.RuleCreationWizard.Steps.Application.SelectApplicationDlg.FilterName") + "|*.exe",
                CheckFileExists = true,
                DefaultExt = ".exe",
                Multiselect = false,
                RestoreDirectory = true,
                Title = _language.GetTranslation("EasyFirewall.RuleCreationWizard.Steps.Application.SelectApplicationDlg.Title")
            };

            if (dlg.ShowDialog() == true)
            {
                ApplicationPath = dlg.FileName;
            }
        }

        private async Task PickRunningApplication()
        {
            // Shows a cross cursor while waiting for the user to click another application's
            // window; the using block restores the cursor even if the lookup throws.
            using (new WaitCursor(_log, Cursors.Cross))
            {
                ApplicationPath = await FindProcessHelper.GetNextForegroundWindowProcessPathAsync(_log);
            }

            // Bring window back into focus
            Application.Current.MainWindow.Activate();
        }

        private void CloseWizard(object obj)
        {
            // Reports Cancel to the dialog host; nothing is written to the firewall.
            ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.Cancel));
        }

        private async Task FinalizeRuleCreation()
        {
            // Check if 'Any' was specified for profiles:
            if (NewRule.Profiles != (FirewallProfiles)int.MaxValue)
            {
                // Remove helper-profile if needed:
                NewRule.Profiles &= FirewallRuleHelper.AllValidProfiles;
            }

            if (IsUnsaved)
            {
                // Ports only restrict the rule when their text parsed successfully and is not
                // blank.
                bool specifiesPorts = _portsValid && !string.IsNullOrWhiteSpace(_portsAsString);
                _log?.Info($"Initiating rule creation. Includes port restrictions: {specifiesPorts}");

                // The name comparison is exact and case-sensitive.
                if (FirewallManager.Instance.Rules.Any(x => x.Name.Equals(NewRule.Name)))
                {
                    var userHasConfirmed = await _userPromptService.AskUserToConfirmFromResource(
                        ".RuleNameExists", true, UserPromptType.Confirmation, NewRule.Name);
                    // Only an explicit true continues; a false or a null answer returns without
                    // closing the wizard.
                    if (userHasConfirmed == true)
                    {
                        NewRule.AddAsNew(specifiesPorts);
                    }
                    else
                    {
                        // Stay in the wizard so a different name can be chosen.
                        return;
                    }
                }
                else
                {
                    NewRule.AddAsNew(specifiesPorts);
                }

                TelemetryHelper.RecordEvent("ruleWizard", "createdRule", null, 0d, false, _log);
            }
            else
            {
                _log?.Info($"Saving modified rule...");
                NewRule.SaveChanges();

                TelemetryHelper.RecordEvent("ruleWizard", "modifiedRule", null, 0d, false, _log);
            }

            // Reached only after a rule was added or saved; an earlier return skips it and the
            // wizard stays open.
            ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK));
        }

        private IDictionary<FirewallProtocol, string> InitAvailableProtocols()
        {
            Dictionary<FirewallProtocol, string> result = new Dictionary<FirewallProtocol, string>();

            // Each supported protocol maps to its display name, for use as the protocol choices in
            // the view.
            foreach (var protocol in FirewallRuleHelper.SupportedProtocols)
            {
                result[protocol] = GetTranslatedProtocol(protocol);
            }

            return result;
        }

        private string GetTranslatedProtocol(FirewallProtocol protocol)
        {
            string languagePath = string.Format("EasyFirewall.Enum.FirewallProtocol.{0}", protocol);
            string translation = _language.GetTranslation(languagePath);
            // Falls back to the enum's own name when the language has no text for the protocol.
            return string.IsNullOrWhiteSpace(translation) ? protocol.ToString() : translation;
        }
    }
}

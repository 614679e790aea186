using AbCommons.Commands;
using AbCommons.ViewModels;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.ViewModel.Commands;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace EasyFirewall.ViewModel.ViewModels
{
    /// <summary>
    /// Content and actions of one tray notification, optionally offering to accept or reject a
    /// group of new rules.
    /// </summary>
    public class NotificationViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets the translated text of the notification.
        /// </summary>
        public string NotificationText { get; private set; }

        /// <summary>
        /// Gets the visibility of the buttons representing a reaction to some provoked rule.
        /// </summary>
        public Visibility RuleReactionButtonVisibility { get; private set; } = Visibility.Collapsed;

        /// <summary>
        /// Gets the visibility of the CheckBox to set the option to not show some notification ever again.
        /// </summary>
        public Visibility DoNotShowAgainCheckBoxVisibility { get; private set; } = Visibility.Collapsed;

        private bool _doNotShowAgain;
        /// <summary>
        /// Gets or sets the state of the CheckBox to set the option to not show some notification ever again.
        /// </summary>
        public bool DoNotShowAgain
        {
            get => _doNotShowAgain;
            set
            {
                // The setter runs only when the value actually changes, so assigning the same
                // value does not write the option again.
                if(SetProperty(ref _doNotShowAgain, value))
                {
                    _doNotShowAgainSetter?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Gets the command to close this notification.
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Gets the command to acknowledge the new rule(s).
        /// </summary>
        public ICommand AcknowledgeAppRuleGroupCommand { get; }

        /// <summary>
        /// Gets the command to decline the new rule(s).
        /// </summary>
        public ICommand DeclineAppRuleGroupCommand { get; }

        public delegate void NotificationCloseEventHandler();
		public event NotificationCloseEventHandler CloseHandler;

        private FirewallAppRuleGroupViewModel _newFirewallRules;
        private Action<bool> _doNotShowAgainSetter;

        public NotificationViewModel(AcknowledgeAppRuleGroupCommand acknowledgeRulesCommand, DeclineAppRuleGroupCommand declineRulesCommand,
            IAbLog log)
        {
            this.AcknowledgeAppRuleGroupCommand = new RelayCommand(o => InvokeAppRuleGroupCommand(acknowledgeRulesCommand));
            this.DeclineAppRuleGroupCommand = new RelayCommand(o => InvokeAppRuleGroupCommand(declineRulesCommand));
            // Closing while new rules are pending counts as accepting them, so dismissing a notice
            // never leaves rules undecided.
            this.CloseCommand = new RelayCommand(o =>
            {
                log?.Info("[CMD] User closed notification.");
                if(_newFirewallRules?.Rules?.Any() == true)
				{
                    log?.Info("Implying acknowledgment...");
                    acknowledgeRulesCommand.Execute(_newFirewallRules);
				}

                CloseHandler?.Invoke();
            });
        }

        /// <summary>
        /// Visibilities are only ever switched on here, so this is meant to be called once per
        /// instance.
        /// </summary>
        internal void InitFromMessage(ShowNotificationMessage notificationMessage, ILanguage language)
		{
            if(notificationMessage.ShowRuleReactionButtons)
			{
                RuleReactionButtonVisibility = Visibility.Visible;
			}

            if (notificationMessage.ShowDoNotShowAgainCheckBox)
            {
                DoNotShowAgainCheckBoxVisibility = Visibility.Visible;
            }

            string text = language.GetTranslation(notificationMessage.NotificationTextResKey);
            // The translated text must contain placeholders that match FormatArgs, e.g. "{0}" with
            // "First!"; a placeholder without an argument throws.
            NotificationText = string.Format(text, notificationMessage.FormatArgs);
            _newFirewallRules = notificationMessage.NewFirewallRules;
            _doNotShowAgainSetter = notificationMessage.DoNotShowAgainSetter;
        }

        private void InvokeAppRuleGroupCommand(BaseCommand<FirewallAppRuleGroupViewModel> appRuleGroupCommand)
		{
            // Both accept and reject close the notification after running, even when there are no
            // rules.
            appRuleGroupCommand?.Execute(_newFirewallRules);
			CloseHandler?.Invoke();
        }
	}
}

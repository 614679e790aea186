/*
 * Builds a notification view model for each incoming message. Every one gets the same acknowledge
 * and decline commands and the same log, and its content is filled from the message using the
 * language service.
 */
using AbLog.Commons.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.ViewModel.Commands;
using EasyFirewall.ViewModel.ViewModels;
using IAbLang = AbLanguage.Interface.ILanguage;

namespace EasyFirewall.Services.Factories
{
    public class NotificationViewModelFactory
    {
        private readonly AcknowledgeAppRuleGroupCommand _acknowledgeRulesCommand;
        private readonly DeclineAppRuleGroupCommand _declineRulesCommand;
        private readonly IAbLang _language;
        private readonly IAbLog _log;

        public NotificationViewModelFactory(AcknowledgeAppRuleGroupCommand acknowledgeRulesCommand, DeclineAppRuleGroupCommand declineRulesCommand, IAbLang language, IAbLog log)
        {
            _acknowledgeRulesCommand = acknowledgeRulesCommand;
            _declineRulesCommand = declineRulesCommand;
            _language = language;
            _log = log;
        }

        public NotificationViewModel CreateFromMessage(ShowNotificationMessage notificationMessage)
        {
            // Each message gets a fresh view model, which is filled by InitFromMessage after
            // construction.
            NotificationViewModel viewModel = new NotificationViewModel(_acknowledgeRulesCommand, _declineRulesCommand, _log);
            viewModel.InitFromMessage(notificationMessage, _language);
            return viewModel;
        }
    }
}

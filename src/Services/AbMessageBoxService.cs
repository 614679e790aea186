using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading; 
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model.Enums;
using AbGui.Controls.Dialogs.AbMessageBox;
using EasyFirewall.Model;
using EasyFirewall.ViewModel.ViewModels;
using EasyFirewall.View.Controls;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.Services
{
    /// <summary>
    /// Provides a unified service layer for displaying user prompts and messages 
    /// using <see cref="AbMessageBox"/> from AbGui.Controls.Dialogs.AbMessageBox.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This service is used in place of the standard WPF <see cref="System.Windows.MessageBox"/>,
    /// showing prompts through a <see cref="GeneralMessageBoxControl"/> bound to a
    /// <see cref="GeneralMessageBoxViewModel"/>.
    /// </para>
    ///
    /// <para><b>Key Responsibilities:</b></para>
    /// <list type="bullet">
    ///   <item>Show Yes/No or Yes/No/Cancel confirmations and OK alerts.</item>
    ///   <item>Handle modal invocation through the WPF <see cref="Dispatcher"/>.</item>
    ///   <item>Log prompts and user responses to an injected <see cref="IAbLog"/> instance.</item>
    /// </list>
    ///
    /// <para><b>Execution Flow:</b></para>
    /// <list type="number">
    ///   <item>A <see cref="GeneralMessageBoxViewModel"/> is prepared using the configured buttons and prompt type.</item>
    ///   <item>The message is displayed via <see cref="AbMessageBox.ShowInternalAsync"/> on the main dispatcher.</item>
    ///   <item>The result is interpreted as a nullable boolean and returned.</item>
    /// </list>
    /// </remarks>
    internal class AbMessageBoxService : IUserPromptService, ILanguageProvider   // Internal backing service class.
    {
        private readonly Dispatcher _dispatcher;
        private readonly AbLanguage.Interface.ILanguage _language;
        private readonly IAbLog _log;

        AbLanguage.Interface.ILanguage ILanguageProvider.Language => _language;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbMessageBoxService"/> class.
        /// </summary>
        /// <param name="dispatcher">
        /// The WPF dispatcher that should be used to invoke UI-related operations.
        /// </param>
        /// <param name="language">
        /// The language manager used to resolve localized resources for prompt texts.
        /// </param>
        /// <param name="logger">
        /// An optional logger instance used to track prompt displays and user responses.
        /// </param>
        public AbMessageBoxService(Dispatcher dispatcher, AbLanguage.Interface.ILanguage language, IAbLog logger)
        {
            _dispatcher = dispatcher;
            _language = language;
            _log = logger;
        }



        /// <inheritdoc/>
        public async Task<bool?> AskUserToConfirm(UserPromptTexts promptTexts, bool allowCancel = false, UserPromptType promptType = UserPromptType.Confirmation)
        {
            // The title and message are logged before the dispatcher call, so they are recorded
            // even if showing the dialog fails.
            _log?.Info($"[{promptTexts.Title}]\n{promptTexts.Message}");
            var buttons = allowCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo;

            // Invoke runs the lambda on the UI thread and hands back its Task; awaiting that task
            // waits for the user to close the dialog, not just for the dialog to open.
            return await _dispatcher.Invoke<Task<bool?>>(async () =>
            {
                var vm = new GeneralMessageBoxViewModel(promptTexts, buttons, null, promptType);
                var control = new GeneralMessageBoxControl { DataContext = vm };

                // The dialog itself is opened with OK only; the Yes/No or Yes/No/Cancel choice
                // travels in the view model, so the result can be any of the cases below.
                var result = await AbMessageBox.ShowInternalAsync(control, button: MessageBoxButton.OK);

                switch (result)
                {
                    case MessageBoxResult.Cancel:
                        _log?.Info("User prompt cancelled.");
                        return null;

                    // OK is treated as a confirmation, the same as Yes.
                    case MessageBoxResult.OK:
                    case MessageBoxResult.Yes:
                        _log?.Info("User prompt confirmed.");
                        return true;

                    case MessageBoxResult.No:
                        _log?.Info("User prompt denied.");
                        return false;

                    // Any other result, such as None when the dialog is closed without a button,
                    // counts as a refusal rather than a cancel.
                    default:
                        return false;
                }
            });
        }

        /// <inheritdoc/>
        public async Task ShowAlert(UserPromptTexts promptTexts, UserPromptType promptType = UserPromptType.Neutral)
        {
            _log?.Info($"[{promptTexts.Title}] {promptTexts.Message}");

            // The prompt is built on the UI thread and the call finishes only when the alert is
            // closed.
            await _dispatcher.Invoke(async () =>
            {
                var vm = new GeneralMessageBoxViewModel(promptTexts, MessageBoxButton.OK, null, promptType);
                var control = new GeneralMessageBoxControl { DataContext = vm };
                await AbMessageBox.ShowInternalAsync(control, button: MessageBoxButton.OK);
            });
        }
    }
}

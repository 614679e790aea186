/*
 * Drives the main window. It tracks which view is selected, exposes firewall, Wi-Fi and panic-mode
 * state to bindings, and turns commands into calls on the adapter, Wi-Fi and firewall managers.
 * The constructor subscribes to hub messages for view switching, rule-delete dialog toggling,
 * window restoring and Wi-Fi status, so other parts of the program can steer it without holding a
 * reference. OnLoaded finishes startup: it derives the initial panic state from the adapters,
 * starts rule and Wi-Fi monitoring, and warns about a third-party firewall. Changes are announced
 * back through FirewallStatusChanged and PanicModeStatusChanged messages.
 */
using EasyFirewall.ViewModel.ViewModels.Base;
using AbCommons.Commands;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using ManagedNativeWifi;
using WindowsFirewallHelper;
using Easy.MessageHub;
using EasyFirewall.Model.Enums;
using EasyFirewall.Model.Exceptions;
using EasyFirewall.View.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AbGui.Controls.Dialogs.AbMessageBox;
using AbLanguage.Interface;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Its token is handed to the rule watcher in OnLoaded.
        /// </summary>
        private readonly CancellationTokenSource _ruleWatcherCts;
        private readonly SettingsViewModel _settingsViewModel;
        private readonly IFirewallRuleWatcher _ruleWatcher;
        private readonly INetworkAdapterManager _adapterManager;
        private readonly IWifiManager _wifiManager;
        private readonly IUserPromptService _userPromptService;
        private readonly ILanguage _language;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Holds the name of an EasyFirewallView member, produced by ToString, which SelectView
        /// later parses back with Enum.TryParse.
        /// </summary>
        private string _selectedView;
        /// <summary>
        /// Matches the integer value of an EasyFirewallView member. The value -1 means no menu
        /// entry is highlighted, as after opening settings.
        /// </summary>
        private int _menuSelectedIndex;
        private bool _isPanicModeEnabled;
        private bool _hasOpenDialogs;
        private bool _showRuleDeleteDialog;
        private bool _isWifiEnabled;

        public string SelectedView
        {
            get => _selectedView;
            set => SetProperty(ref _selectedView, value);
        }

        public int MenuSelectedIndex
        {
            get => _menuSelectedIndex;
            set => SetProperty(ref _menuSelectedIndex, value);
        }

        /// <summary>
        /// Read from the Wi-Fi manager on every access, and no change notification is raised for it
        /// here.
        /// </summary>
        public bool IsWifiAdapterPresent => _wifiManager.IsWifiAdapterPresent;
        
        /// <summary>
        /// Assignments from bindings are ignored. The backing field changes only through
        /// SetProperty in OnLoaded, EnablePanicMode and DisablePanicMode, and those calls raise the
        /// notification.
        /// </summary>
        public bool IsPanicModeEnabled
        {
            get => _isPanicModeEnabled;
            set { }
        }

        /// <summary>
        /// Follows the same pattern: the field changes only through UpdateWifiEnabled, after a
        /// successful toggle or a WifiStatusChanged message.
        /// </summary>
        public bool IsWifiEnabled
        {
            get => _isWifiEnabled;
            set { }
        }
        
        public bool IsExternalFirewallActive
        {
            get
            {
                // Queried through WMI on every read, and the firewall name output is discarded.
                return WmiHelper.IsThirdPartyFirewallEnabled(_log, out _);
            }
        }

        public bool FirewallActivated
        {
            // Reflects only the currently active firewall profile.
            get => FirewallManager.Instance.GetActiveProfile().Enable;
            set
            {
                var activeProfile = FirewallManager.Instance.GetActiveProfile();
                // Skipping unchanged values avoids redundant writes, log entries, hub messages and
                // telemetry, for example when a binding writes back the current value.
                if (activeProfile.Enable != value)
                {
                    _log?.Info($"Setting FirewallActive for '{activeProfile.Type}' profile = {value}...");
                    try
                    {
                        using (new WaitCursor(_log))
                        {
                            activeProfile.Enable = value;

                            _log?.Info("Verifying status change success...");
                            // Reads the profile back to confirm the write took effect. A mismatch
                            // becomes an exception, so the catch block handles it exactly like a
                            // failed write.
                            if (activeProfile.Enable == value)
                            {
                                // Notifications are raised by hand because there is no backing
                                // field. FirewallStatusText depends on this value, so it is
                                // refreshed too.
                                InvokePropertyChanged(nameof(FirewallActivated));
                                InvokePropertyChanged(nameof(FirewallStatusText));

                                _log?.Info($"Publishing FirewallStatusChanged({value}) message...");
                                _messageHub.Publish(new FirewallStatusChanged(value));

                                TelemetryHelper.RecordEvent("dashboard", "firewallStatus." + (value ? "activated" : "deactivated"), log: _log);
                            }
                            else
                            {
                                throw new EasyFirewallException($"Failed to set firewall status to {value}. No further information available.");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and shown as an alert instead of propagating out of
                        // the setter to the caller or binding.
                        _log?.Error($"Error changing firewall status to {value}.", e);
                        _userPromptService.ShowAlertFromResource(".CouldNotActivateFirewall", UserPromptType.Error);
                    }
                }
            }
        }

        public string FirewallStatusText
        {
            get
            {
                // Reading FirewallActivated queries the active profile again, so the text follows
                // the live state.
                var captionResKey = FirewallActivated
                    ? "EasyFirewall.FirewallStatus.Active.Title"
                    : "EasyFirewall.FirewallStatus.Inactive.Title";
                return _language.GetTranslation(captionResKey);
            }
        }

        public bool IsDebugMode => false;

        public bool HasOpenDialogs
        {
            get => _hasOpenDialogs;
            set => SetProperty(ref _hasOpenDialogs, value);
        }

        public bool ShowRuleDeleteDialog
        {
            get => _showRuleDeleteDialog;
            set => SetProperty(ref _showRuleDeleteDialog, value);
        }

        public ICommand SelectViewCommand { get; }
        public ICommand ShowSettingsCommand { get; }
        public ICommand TogglePanicModeCommand { get; }
        public ICommand ToggleWifiCommand { get; }
        public ICommand CloseWindowCommand { get; }
        
        public ICollection<AnalysisResultSummaryViewModel> AnalysisResultSummaries { get; } = new ObservableCollection<AnalysisResultSummaryViewModel>();

        /// <summary>
        /// The logger and message hub go to the base class, which supplies the _log and _messageHub
        /// used throughout.
        /// </summary>
        public MainViewModel(SettingsViewModel settingsViewModel, IFirewallRuleWatcher ruleWatcher, INetworkAdapterManager adapterManager, IWifiManager wifiManager, IUserPromptService userPromptService, AbLog.Commons.Interfaces.IAbLog logger, IMessageHub messageHub, 
            ILanguage language, Dispatcher dispatcher)
            : base(logger, messageHub)
        {
            _settingsViewModel = settingsViewModel;
            _ruleWatcher = ruleWatcher;
            _adapterManager = adapterManager;
            _wifiManager = wifiManager;
            _userPromptService = userPromptService;
            _language = language;
            _dispatcher = dispatcher;

            // Subscribing in the constructor means hub messages are handled even before OnLoaded
            // runs.
            SubscribeToMessages();
            // Copies the initial Wi-Fi state once. Later changes arrive through ToggleWifi or
            // WifiStatusChanged.
            _isWifiEnabled = _wifiManager.IsWifiEnabled;
            _ruleWatcherCts = new CancellationTokenSource();
            SelectViewCommand = new RelayCommand(SelectView);
            // Opening settings clears the menu highlight by setting -1. The command is disabled
            // while HasOpenDialogs is true.
            ShowSettingsCommand = new RelayCommand(
                o =>
                {
                    SelectView(EasyFirewallView.SettingsView);
                    MenuSelectedIndex = -1;
                },
                o => !HasOpenDialogs
            );
            // The toggle tasks are awaited inside the lambda, so executing the command returns
            // before the work finishes.
            TogglePanicModeCommand = new RelayCommand(
                async s => await TogglePanicMode()
            );
            ToggleWifiCommand = new RelayCommand(
                async s => await ToggleWifi()
            );
            CloseWindowCommand = new RelayCommand(Close);

            SelectedView = EasyFirewallView.DashboardView.ToString();
        }

        /// <summary>
        /// Panic mode is inferred from the adapters rather than stored. If no adapter is enabled,
        /// for example after a restart while disconnected, the flag starts as true.
        /// </summary>
        public void OnLoaded()
        {
            var allAdaptersDisabled = !_adapterManager.CheckAnyAdaptersEnabled();
            _log?.Info($"All adapters disabled (Panic Mode active): {allAdaptersDisabled}");
            // SetProperty returns true only when the value changes. The field starts false, so the
            // message is published only when all adapters are found disabled.
            if (SetProperty(ref _isPanicModeEnabled, allAdaptersDisabled, nameof(IsPanicModeEnabled)))
            {
                _messageHub.Publish(new PanicModeStatusChanged(_isPanicModeEnabled));
            }

            _ruleWatcher.StartMonitoring(_ruleWatcherCts.Token);
            _wifiManager.StartMonitoring();

            if (WmiHelper.IsThirdPartyFirewallEnabled(_log, out var firewallName))
            {
                // The detected firewall name is passed as an argument to the resource text.
                _userPromptService.ShowAlertFromResource(".ThirdPartyFirewallEnabled", UserPromptType.Info, firewallName);
            }

            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        /// <summary>
        /// Only logs the new power mode and changes no state.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            _log?.Info($"Power mode changed: {e.Mode}");
        }

        /// <summary>
        /// With CloseToTray set, the window is minimized, collapsed and removed from the taskbar,
        /// so the process keeps running. Otherwise the whole application shuts down.
        /// </summary>
        private void Close(object obj)
        {
            if (_settingsViewModel.CloseToTray)
            {
                _log?.Info($"[CMD] Minimizing to tray...");
                // Minimize to tray instead of closing.
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                Application.Current.MainWindow.Visibility = Visibility.Collapsed;
                Application.Current.MainWindow.ShowInTaskbar = false;
                if (_settingsViewModel.NotifyOnCloseToTray)
                {
                    // The callback receives the notification's result. A true value stores false
                    // in NotifyOnCloseToTray, so later closes show no notification. The
                    // notification times out after 15000 ms.
                    ShowNotificationMessage msg = new ShowNotificationMessage("EasyFirewall.Notification.RunsInBackground", callback: value =>
                    {
                        _settingsViewModel.NotifyOnCloseToTray = !value;
                    }, timeoutMillis: 15000);
                    _messageHub.Publish(msg);
                }
            }
            else
            {
                _log?.Info($"[CMD] Closing application.");
                // Exit the application.
                Application.Current.Shutdown();
            }
        }

        private void ToggleRuleDeleteDialog(ShowRuleDeleteDialog msg)
        {
            // The message content is ignored and each message flips the flag, so two messages in a
            // row return it to its original state.
            ShowRuleDeleteDialog = !_showRuleDeleteDialog;
        }

        private void ShowApplication(ShowApplication msg)
        {
            var window = Application.Current.MainWindow;
            
            // Nothing happens if the window is already active.
            if (!window.IsActive)
            {
                // Runs on a separate thread so the 100 ms pause below does not block the UI
                // thread. All window access is marshalled back through Dispatcher.Invoke.
                var t = new Thread(() =>
                {
                    _log?.Info("Restoring main window...");

                    // Maps the request flags to flash flags: FlashTaskbar adds Tray and
                    // FlashWindow adds Caption, so both together give Tray and Caption.
                    var flashFlags = FlashWindowFlags.None;
                    if (msg.Flags.HasFlag(ShowApplicationFlags.FlashTaskbar))
                    {
                        flashFlags |= FlashWindowFlags.Tray;
                    }
                    if (msg.Flags.HasFlag(ShowApplicationFlags.FlashWindow))
                    {
                        flashFlags |= FlashWindowFlags.Caption;
                    }

                    // First step: make the window visible and normal. Activation or flashing
                    // happens in a second dispatcher call after the pause.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        window.ShowInTaskbar = true;
                        window.Visibility = Visibility.Visible;
                        window.WindowState = WindowState.Normal;
                    }, DispatcherPriority.Render);

                    Thread.Sleep(100); // Needed to prevent race conditions with InvalidOperationException ("Window must be the active Window")

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // With Activate, the window is brought to the front. Without it, the
                        // window is restored without activation, and any requested flashing
                        // continues until the user activates it.
                        if (msg.Flags.HasFlag(ShowApplicationFlags.Activate))
                        {
                            window.Activate();
                            SystemCommands.RestoreWindow(window);
                        }
                        else
                        {
                            WinApiHelper.Restore(window, false);
                            // UntilActivated is added only when a flash flag is already set, so no
                            // flash starts when neither flag was requested.
                            if (flashFlags != 0)
                            {
                                flashFlags |= FlashWindowFlags.UntilActivated;
                            }
                        }

                        if (flashFlags != 0)
                        {
                            WinApiHelper.Flash(window, flashFlags);
                        }
                    }, DispatcherPriority.Render);
                });
                t.Start();
            }
        }

        private async Task ToggleWifi()
        {
            _log?.Info($"[CMD] Toggling wifi status...");

            // The target is the inverse of the cached state, not a fresh reading from the adapter.
            var isWifiEnabled = !IsWifiEnabled;

            // The cached state is updated only when the manager reports success. On failure,
            // IsWifiEnabled keeps its old value.
            if (await _wifiManager.SetWifiEnabled(isWifiEnabled))
            {
                UpdateWifiEnabled(isWifiEnabled);
            }
            // Makes WPF re-evaluate command CanExecute states once the async work has finished.
            CommandManager.InvalidateRequerySuggested();
        }

        private void UpdateWifiEnabled(bool isWifiEnabled)
        {
            SetProperty(ref _isWifiEnabled, isWifiEnabled, nameof(IsWifiEnabled));
        }

        /// <summary>
        /// The current flag chooses the direction. The message and telemetry are sent only when the
        /// flag actually changed, so a declined prompt or a failed adapter operation publishes
        /// nothing.
        /// </summary>
        private async Task TogglePanicMode()
        {
            var panicModeChanged = false;
            if (!IsPanicModeEnabled)
            {
                panicModeChanged = await EnablePanicMode();
            }
            else
            {
                panicModeChanged = await DisablePanicMode();
            }

            if (panicModeChanged)
            {
                _messageHub.Publish(new PanicModeStatusChanged(_isPanicModeEnabled));

                TelemetryHelper.RecordEvent("dashboard", "panicMode." + (_isPanicModeEnabled ? "enabled" : "disabled"), log: _log);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        private async Task<bool> EnablePanicMode()
        {
            var panicModeChanged = false;
            _log?.Info("Prompting user for confirmation to enable Panic Mode...");

            // Shows a countdown dialog. Only an OK result proceeds, and any other result counts as
            // declined.
            var result = await AbMessageBox.ShowInternalAsync(new PanicModeCountdownDialog(),
                null, MessageBoxButton.OK);

            if (result == MessageBoxResult.OK)
            {
                _log?.Info("Disabling adapters...");
                bool success = false;
                // A blocking dialog stays open while adapters are disabled. It is disposed when
                // the block ends, even if the await throws.
                using (new BlockingMessageDialogHelper(_language.GetTranslation("EasyFirewall.Prompt.PanicMode.BusyDisconnecting"), "DisconnectedGlyph"))
                {
                    success = await _adapterManager.DisableAdapters();
                };
                if (success)
                {
                    _log?.Info("Disabling adapters succeeded. Enabling Panic Mode overlays...");
                    // On a real change, SetView switches to the dashboard and updates both
                    // SelectedView and MenuSelectedIndex.
                    panicModeChanged = SetProperty(ref _isPanicModeEnabled, true, nameof(IsPanicModeEnabled));

                    if (panicModeChanged)
                    {
                        SetView(new ShowViewMessage(EasyFirewallView.DashboardView));
                    }
                }
            }
            else
            {
                _log?.Info("User declined enabling Panic Mode.");
            }
            return panicModeChanged;
        }


        private async Task<bool> DisablePanicMode()
        {
            var panicModeChanged = false;

            _log?.Info("User toggled Panic Mode to Off.");
            // Offers to turn the firewall on only when it is off and no third-party firewall is
            // reported.
            if (!FirewallActivated && !WmiHelper.IsThirdPartyFirewallEnabled(_log, out _))
            {
                var result = await _userPromptService.AskUserToConfirmFromResource(".ActivateFirewallAfterPanic", true, UserPromptType.Confirmation);
                // A null answer aborts the whole operation, leaving adapters disabled and panic
                // mode on. A false answer continues without enabling the firewall.
                if (result == null)
                {
                    return false;
                }
                else if (result == true)
                {
                    // The setter reports its own failures with an alert, and the adapters are
                    // re-enabled either way.
                    FirewallActivated = true;       // => FirewallStatusChanged
                }
            }

            // Re-enable Adapters
            _log?.Info("Re-enabling adapters...");
            var success = false;
            using (new BlockingMessageDialogHelper(_language.GetTranslation("EasyFirewall.Prompt.PanicMode.BusyReconnecting"), "DisconnectedGlyph"))
            {
                success = await _adapterManager.EnableAdapters();
            }
            // If re-enabling fails, panic mode stays on and false is returned.
            if (success)
            {
                _log?.Info("Re-enabling adapters succeeded. Disabling Panic Mode overlays...");
                panicModeChanged = SetProperty(ref _isPanicModeEnabled, false, nameof(IsPanicModeEnabled));
            }
            return panicModeChanged;
        }

        private void SetView(ShowViewMessage msg)
        {
            this.SelectedView = msg.ViewName.ToString();
            // The index is the enum's integer value, so menu positions are assumed to follow the
            // enum order.
            this.MenuSelectedIndex = (int)msg.ViewName;
        }

        /// <summary>
        /// The parameter comes from the command, and anything that is not an EasyFirewallView is
        /// ignored.
        /// </summary>
        private void SelectView(object obj)
        {
            if (obj is EasyFirewallView view)
            {
                // Help opens the support page in the browser and leaves the current view
                // unchanged.
                if (view == EasyFirewallView.HelpView)
                {
                    _log?.Info("Opening Help page in browser...");
                    InternetHelper.OpenUrl("https://support.vendor.example/category/easyfirewall/");
                    // Re-select previous view
                    MenuSelectedIndex = Enum.TryParse<EasyFirewallView>(SelectedView, out var previousView) ? (int)previousView : -1;
                    return;
                }
                SelectedView = view.ToString();
            }
        }

        private void SubscribeToMessages()
        {
            _messageHub.Subscribe<ShowViewMessage>(SetView);
            _messageHub.Subscribe<ShowRuleDeleteDialog>(ToggleRuleDeleteDialog);
            _messageHub.Subscribe<ShowApplication>(ShowApplication);
            // Wi-Fi messages go through UpdateWifiEnabled, the same path as a successful manual
            // toggle.
            _messageHub.Subscribe<WifiStatusChanged>(msg => UpdateWifiEnabled(msg.IsWifiEnabled));
        }
    }
}

using System.Runtime.CompilerServices;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Messages;
using EasyFirewall.Model;
using EasyFirewall.ViewModel.ViewModels.Base;

namespace EasyFirewall.ViewModel.ViewModels
{
    /// <summary>
    /// The user's settings; each change is saved and published at once.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        private readonly AppSettings _settings;

        /// <summary>
        /// Whether closing the window hides it to the tray.
        /// </summary>
        public bool CloseToTray
        {
            get => _settings.CloseToTray;
            set
            {
                _settings.CloseToTray = value;
                OnSettingChanged();
            }
        }

        /// <summary>
        /// Whether to notify when the window is hidden to the tray.
        /// </summary>
        public bool NotifyOnCloseToTray
        {
            get => _settings.NotifyOnCloseToTray;
            set
            {
                _settings.NotifyOnCloseToTray = value;
                OnSettingChanged();
            }
        }

        /// <summary>
        /// Whether to notify about new rules.
        /// </summary>
        public bool NotifyOnNewRules
        {
            get => _settings.NotifyOnNewRules;
            set
            {
                _settings.NotifyOnNewRules = value;
                OnSettingChanged();
            }
        }

        /// <summary>
        /// Creates the view model.
        /// </summary>
        public SettingsViewModel(AppSettings settings, IAbLog log, IMessageHub messageHub)
            : base(log, messageHub)
        {
            _settings = settings;
        }

        /// <summary>
        /// Saves the settings, publishes the change and notifies the binding.
        /// </summary>
        private void OnSettingChanged([CallerMemberName] string settingName = null)
        {
            _settings.Save();
            _messageHub.Publish(new AppSettingsChanged(settingName));
            InvokePropertyChanged(settingName);
        }
    }
}

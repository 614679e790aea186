/*
 * Tracks one connected network's name, interface types and firewall profile for data binding,
 * raising property change events through the shared SetProperty and InvokePropertyChanged helpers.
 * SetProfile is the only way the profile changes. A changed profile that arrives while an earlier
 * change is still recent, or for a newly detected network, is held back until it has stayed
 * unchanged for the settle period. Only then are Profile and IsProfileSettled announced, on the
 * dispatcher thread.
 */
using EasyFirewall.Helpers;
using WindowsFirewallHelper;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WindowsFirewallHelper.Addresses;
using System.Windows.Threading;
using System.Security.Permissions;
using System.Threading.Tasks;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.ViewModel.ViewModels
{
    public class ConnectedNetworkViewModel : INotifyPropertyChanged
    {
        private const int _millisecondsToSettleProfile = 6000;
        /// <summary>
        /// Starts at MinValue, so IsProfileSettled is true until the first delayed change stamps a
        /// real time.
        /// </summary>
        private DateTime _lastProfileChange = DateTime.MinValue;
        private readonly Dispatcher _dispatcher;
        private readonly IAbLog _log;

        public Guid NetworkId { get; }

        private WindowsFirewallHelper.FirewallProfiles _profile;
        private NetworkInterfaceTypes _nicTypes;
        private bool _isNewlyDetected;
        private string _displayName;

        public string DisplayName
        {
            get => _displayName;
            internal set => this.SetProperty(ref _displayName, value, PropertyChanged);
        }

        public NetworkInterfaceTypes InterfaceTypes
        {
            get => _nicTypes;
            internal set => this.SetProperty(ref _nicTypes, value, PropertyChanged);
        }

        public FirewallProfiles Profile 
        { 
            get => _profile;
            // The setter discards any value, so the profile changes only through SetProfile.
            set { } 
        }

        /// <summary>
        /// Compares against the last stamped change, so a newer change pushes the settle point back
        /// by the full 6000 ms.
        /// </summary>
        public bool IsProfileSettled => DateTime.Now.Subtract(_lastProfileChange).TotalMilliseconds >= _millisecondsToSettleProfile;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand ToggleProfileCommand { get; }

        public ConnectedNetworkViewModel(Guid networkId, string displayName, NetworkInterfaceTypes interfaceTypes, FirewallProfiles profile, ICommand toggleProfileCommand, bool isNewlyDetected, Dispatcher dispatcher, IAbLog log)
        {
            NetworkId = networkId;
            DisplayName = displayName;
            _nicTypes = interfaceTypes;
            _isNewlyDetected = isNewlyDetected;
            _dispatcher = dispatcher;
            _log = log;
            _log?.Debug($"Instantiated new {nameof(ConnectedNetworkViewModel)} instance for network '{DisplayName}'. Newly detected: {isNewlyDetected}");
            // Runs after the log and the newly-detected flag are set, because SetProfile reads
            // both to decide whether to delay.
            SetProfile(profile);
            ToggleProfileCommand = toggleProfileCommand;
        }

        internal void SetProfile(FirewallProfiles profile)
        {
            bool profileChanged = _profile != profile;
            _profile = profile;
            _log?.Debug($"Received profile notification for network {DisplayName}: {profile} {(_isNewlyDetected ? " (Newly detected)" : string.Empty)}");

            // Each call that passes this test starts its own background wait. For example, changes
            // at 0 s and 4 s: the first task wakes at 6 s, sees 2 s elapsed, then rechecks every 3
            // s and notifies at 12 s (8 s elapsed).
            if(profileChanged && (!IsProfileSettled || _isNewlyDetected))
            {
                _lastProfileChange = DateTime.Now;
                _log?.Debug($@"Waiting for changed profile value to settle for network: {NetworkId} '{DisplayName}'");
                Task.Run(async () =>
                {
                    await Task.Delay(_millisecondsToSettleProfile);
                    while(!IsProfileSettled)
                    {
                        _log?.Debug($"Still waiting for profile value to settle for network {NetworkId} '{DisplayName}': {DateTime.Now.Subtract(_lastProfileChange).TotalMilliseconds}ms");
                        await Task.Delay(3000);
                    }
                    // Cleared before dispatching, so later changes on a settled network notify at
                    // once.
                    _isNewlyDetected = false;

                    _log?.Debug($@"Dispatching profile change notification for network '{DisplayName}'...");
                    // Invoke blocks the background task until the UI thread has raised both
                    // notifications.
                    _dispatcher.Invoke(delegate
                    {
                        NotifyProfileSettled();
                    }, DispatcherPriority.Send);
                });
            }
            else
            {
                NotifyProfileSettled();
            }
        }

        private void NotifyProfileSettled()
        {
            _log?.Info($"Profile of network '{DisplayName}' is now: {Profile}");
            this.InvokePropertyChanged(PropertyChanged, nameof(Profile));
            this.InvokePropertyChanged(PropertyChanged, nameof(IsProfileSettled));
        }
    }
}

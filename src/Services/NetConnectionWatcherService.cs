using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using AbCommons.Commands;
using AbLog.Commons.Interfaces;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.ViewModel.ViewModels;
using WindowsFirewallHelper;

namespace EasyFirewall.Services
{
    /// <summary>
    /// Polls the connection profiles of the connected networks (WMI MSFT_NetConnectionProfile) and
    /// keeps one ConnectedNetworkViewModel per profile.
    /// </summary>
    public class NetConnectionWatcherService : INetConnectionWatcher
    {
        private const string _profileClass = "MSFT_NetConnectionProfile";
        private const uint _publicCategory = 0;
        private const uint _privateCategory = 1;
        private const uint _domainAuthenticatedCategory = 2;
        private static readonly TimeSpan _pollInterval = TimeSpan.FromSeconds(3);

        private readonly Dispatcher _dispatcher;
        private readonly IAbLog _log;
        private readonly ObservableCollection<ConnectedNetworkViewModel> _connectedNetworks = new();
        /// <summary>
        /// The profile objects of the last poll by network id, replaced as a whole on each poll.
        /// </summary>
        private Dictionary<Guid, ManagementObject> _profileObjects = new();
        private bool _isFirstPoll = true;

        /// <summary>
        /// The connected networks; changed only on the UI dispatcher.
        /// </summary>
        public IEnumerable<ConnectedNetworkViewModel> ConnectedNetworks => _connectedNetworks;

        /// <summary>
        /// Switches the network given as parameter between the Public and Private profile.
        /// </summary>
        public ICommand ToggleProfileCommand { get; }

        /// <summary>
        /// Creates the watcher and starts polling.
        /// </summary>
        public NetConnectionWatcherService(Dispatcher dispatcher, IAbLog log)
        {
            _dispatcher = dispatcher;
            _log = log;
            ToggleProfileCommand = new RelayCommand(ToggleProfile);
            Task.Run(PollAsync);
        }

        private async Task PollAsync()
        {
            while (true)
            {
                var profileObjects = WmiHelper.QueryClassObjects(_profileClass, _log)
                    .ToDictionary(p => Guid.Parse((string)p["InstanceID"]));
                var networks = profileObjects.Select(p => (Id: p.Key, Name: (string)p.Value["Name"],
                    Types: GetInterfaceTypes((string)p.Value["InterfaceAlias"]),
                    Profile: ToFirewallProfile((uint)p.Value["NetworkCategory"]))).ToList();
                _profileObjects = profileObjects;

                _dispatcher.Invoke(() => UpdateNetworks(networks));
                _isFirstPoll = false;
                await Task.Delay(_pollInterval);
            }
        }

        private void UpdateNetworks(List<(Guid Id, string Name, NetworkInterfaceTypes Types, FirewallProfiles Profile)> networks)
        {
            foreach (var vanished in _connectedNetworks.Where(n => networks.All(c => c.Id != n.NetworkId)).ToList())
            {
                _log?.Info($"Network '{vanished.DisplayName}' is no longer connected.");
                _connectedNetworks.Remove(vanished);
            }

            foreach (var network in networks)
            {
                var existing = _connectedNetworks.FirstOrDefault(n => n.NetworkId == network.Id);
                if (existing == null)
                {
                    // Networks present at the first poll were connected before the start, so only
                    // later ones count as newly detected.
                    _connectedNetworks.Add(new ConnectedNetworkViewModel(network.Id, network.Name, network.Types, network.Profile,
                        ToggleProfileCommand, !_isFirstPoll, _dispatcher, _log));
                }
                else
                {
                    existing.DisplayName = network.Name;
                    existing.InterfaceTypes = network.Types;
                    existing.SetProfile(network.Profile);
                }
            }
        }

        /// <summary>
        /// The kind of the network interface of that name: wireless, remote access (PPP) or LAN.
        /// </summary>
        private static NetworkInterfaceTypes GetInterfaceTypes(string interfaceAlias)
        {
            var type = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(i => i.Name == interfaceAlias)?.NetworkInterfaceType;
            return type switch
            {
                NetworkInterfaceType.Wireless80211 => NetworkInterfaceTypes.Wireless,
                NetworkInterfaceType.Ppp => NetworkInterfaceTypes.RemoteAccess,
                _ => NetworkInterfaceTypes.Lan
            };
        }

        /// <summary>
        /// The firewall profile applied to a network of the given NetworkCategory.
        /// </summary>
        private static FirewallProfiles ToFirewallProfile(uint networkCategory)
        {
            return networkCategory switch
            {
                _privateCategory => FirewallProfiles.Private,
                _domainAuthenticatedCategory => FirewallProfiles.Domain,
                _ => FirewallProfiles.Public
            };
        }

        /// <summary>
        /// Writes the other category of a Public or Private network back to WMI; the next poll
        /// reads it and hands it to the network's SetProfile.
        /// </summary>
        private void ToggleProfile(object parameter)
        {
            var network = (ConnectedNetworkViewModel)parameter;
            var category = network.Profile == FirewallProfiles.Public ? _privateCategory : _publicCategory;
            _log?.Info($"Switching network '{network.DisplayName}' to category {category}...");
            if (_profileObjects.TryGetValue(network.NetworkId, out var profileObject)
                && WmiHelper.PutNamedItem(profileObject, "NetworkCategory", category, _log))
            {
                _log?.Info($"Network '{network.DisplayName}' switched to category {category}.");
            }
        }
    }
}

/*
 * Tracks whether Wi-Fi is switched on and can switch it through ManagedNativeWifi. Adapter
 * presence is checked once in the constructor. The on state is read there, and after
 * StartMonitoring on every five-second timer tick. Each read goes through the IsWifiEnabled
 * setter, which publishes WifiStatusChanged on the message hub only when the value differs from
 * the last one. SetWifiEnabled switches the radio on all interfaces but does not update
 * IsWifiEnabled itself; a later poll picks up the change.
 */
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using ManagedNativeWifi;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace EasyFirewall.Services
{
    public class WifiManagementService : IWifiManager
    {
        private const double _checkInterval = 5000;

        private readonly IMessageHub _messageHub;
        private readonly IAbLog _log;
        private readonly Timer _timer;

        private readonly bool _isWifiAdapterPresent;
        private bool _isWifiEnabled;
        public bool IsWifiEnabled
        {
            get => _isWifiEnabled;
            private set
            {
                // Compared before assigning, so repeated reads of the same state publish nothing.
                bool hasChanged = _isWifiEnabled != value;
                _isWifiEnabled = value;
                if (hasChanged)
                    _messageHub.Publish(new WifiStatusChanged(_isWifiEnabled));
            }
        }

        public bool IsWifiAdapterPresent => _isWifiAdapterPresent;

        public WifiManagementService(IMessageHub messageHub, IAbLog log)
        {
            _messageHub = messageHub;
            _log = log;
            // Created stopped. Its Elapsed handler runs on a thread pool thread, so change
            // messages from polling are published from there.
            _timer = new Timer(_checkInterval);
            _timer.Elapsed += OnTimerElapsed;

            _isWifiAdapterPresent = CheckWifiAdapterPresent();
            // The field starts false, so if Wi-Fi is on at startup a WifiStatusChanged(true) is
            // published during construction.
            IsWifiEnabled = GetWifiEnabled();
        }

        public void StartMonitoring()
        {
            _log?.Info($"Starting to monitor Wifi status ({_checkInterval}ms interval)...");
            _timer.Start();
        }
        public void StopMonitoring()
        {
            _log?.Info("Stopping timer for Wifi monitoring...");
            _timer.Stop();
        }

        public async Task<bool> SetWifiEnabled(bool isWifiEnabled)
        {
            try
            {
                if (!IsWifiAdapterPresent)
                    return false;

                // Enumerated on the calling thread. Exceptions here and from the awaited task both
                // land in the catch, which returns false.
                var interfaces = NativeWifi.EnumerateInterfaces();
                bool success = true;
                return await Task.Run(() =>
                {
                    _log?.Info((isWifiEnabled ? "Enabling" : "Disabling") + " radio on all interfaces...");
                    foreach (var guid in interfaces.Select(i => i.Id))
                    {
                        // Results are combined with AND, so one interface failing makes the result
                        // false while the remaining interfaces are still switched. With no
                        // interfaces the result is true.
                        success &= isWifiEnabled ? NativeWifi.TurnOnInterfaceRadio(guid) : NativeWifi.TurnOffInterfaceRadio(guid);
                    }
                    return success;
                });
            }
            catch (Exception ex)
            {
                _log?.Error("Wifi enabling failed.", ex);
                return false;
            }
        }
        private bool GetWifiEnabled()
        {
            try
            {
                if (!IsWifiAdapterPresent) return false;
                // Only the first interface and its first radio set are read; any missing piece or
                // error counts as off.
                var iface = NativeWifi.EnumerateInterfaces().FirstOrDefault();
                if (iface == null) return false;
                var radio = NativeWifi.GetInterfaceRadio(iface.Id)?.RadioSets.FirstOrDefault();
                if (radio == null) return false;
                return radio.On == true;
            }
            catch (Exception ex)
            {
                _log?.Error("Wifi adapater setting cannot be read.", ex);
                return false;
            }
        }
        private bool CheckWifiAdapterPresent()
        {
            try
            {
                return NativeWifi.EnumerateInterfaces().Any();
            }
            catch (Exception ex)
            {
                _log?.Error("Wifi adapter setting cannot be read", ex);
                return false;
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
			IsWifiEnabled = GetWifiEnabled();
        }
    }
}

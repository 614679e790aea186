/*
 * Disables and re-enables network adapters through WMI so that re-enabling only touches adapters
 * that were working beforehand. Win32_NetworkAdapter supplies the PnP device IDs of adapters, and
 * Win32_PnPEntity supplies a Status for each ID, which becomes a lowercase ID-to-operational map
 * saved in AppSettings. That map is saved only when at least one adapter is operational, so an
 * all-disabled state never overwrites it. SwitchStatesTo refreshes the map, then calls Enable or
 * Disable on the PnP entities listed in it, under a static lock shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using AbLog.Commons.Interfaces;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model;
using static EasyFirewall.Helpers.WmiHelper;

namespace EasyFirewall.Services {

	public class NetworkAdapterManagementService : INetworkAdapterManager {
		private readonly IAbLog _log;
		private readonly AppSettings _appSettings;

		public NetworkAdapterManagementService(AppSettings appSettings, IAbLog log) {
			_log = log;
			_appSettings = appSettings;
		}

		/// <summary>
		/// Runs the WMI work on a thread-pool task and yields true when at least one Disable call
		/// returned 0.
		/// </summary>
		public async Task<bool> DisableAdapters() {
			return await Task.Run(() => SwitchStatesTo(false));
		}

		public async Task<bool> EnableAdapters() {
			return await Task.Run(() => SwitchStatesTo(true));
		}

		public bool CheckAnyAdaptersEnabled() {
			return RefreshSavedAdapterStates();
		}

		// Checks whether any adapters are enabled.
		// Refreshes the list of states to the settings if any are active/
		// NOTE: Reports any adapter with a Degraded or PredictedFailure state as still operational,
		// because a disabled adapter in these states really doesn't make any sense.
		private bool RefreshSavedAdapterStates() {
			if(CheckAnyAdaptersEnabled(out var refreshedAdapterStates)) {
				_log?.Info("Refreshing saved adapter states...");
				// The whole map is replaced, so a device that is no longer found drops out of the
				// saved states.
				_appSettings.NetworkAdapterDeviceStates = refreshedAdapterStates;
				_appSettings.Save();
				return true;
			} else {
				_log?.Info("All adapters are disabled (Panic Mode active). NOT saving current states.");
				return false;
			}
		}

		private bool CheckAnyAdaptersEnabled(out IDictionary<string, bool> adapterStates) {
			bool anyEnabled = false;
			adapterStates = null;

			// IDs from Win32_NetworkAdapter are matched against Win32_PnPEntity DeviceIDs without
			// regard to case.
			var adapterDeviceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			_log?.Info("Querying WMI for relevant network adapters...");
			using ManagementObjectSearcher adapters =
				new(new SelectQuery("SELECT * FROM Win32_NetworkAdapter") /*NetEnabled has issues, see below*/);
			using ManagementObjectCollection adapterObjects = adapters.Get();

			foreach(ManagementObject adapter in adapterObjects.OfType<ManagementObject>()) {
				var name = string.Empty;
				var netEnabled = false;
				var connectionStatus = string.Empty;
				var pnpDeviceId = string.Empty;
				// The && chain stops at the first read that reports failure, so an adapter is
				// collected only when all four properties were read.
				if(SafeSetFromNamedItem(adapter, "name", ref name, _log) &&
				   SafeSetFromNamedItem(adapter, "NetEnabled", ref netEnabled, _log) && /*Not reliable, see below*/
				   SafeSetFromNamedItem(adapter, "NetConnectionStatus", ref connectionStatus, _log) &&
				   SafeSetFromNamedItem(adapter, "PNPDeviceID", ref pnpDeviceId, _log)) {
					_log?.Info($"Adapter: {name}\n" + $"Enabled: {netEnabled}\n" + $"Status: {connectionStatus}\n" +
					           $"ID: {pnpDeviceId}\n" + "--- --- ---");
					adapterDeviceIds.Add(pnpDeviceId);
				}
			}

			_log?.Info("Querying WMI for relevant network device states...");
			// This is reliable
			using var devices = new ManagementObjectSearcher("Select Name, Status, DeviceID from Win32_PnPEntity");

			if(devices != null) {
				adapterStates = new Dictionary<string, bool>(adapterDeviceIds.Count);
				using var deviceObjects = devices.Get();
				foreach(var device in deviceObjects.OfType<ManagementObject>()) {
					var deviceId = device.GetPropertyValue("DeviceID").ToString();
					// Only PnP entities whose DeviceID was collected from the adapter query get a
					// state entry.
					if(adapterDeviceIds.Contains(deviceId)) {
						var name = device.GetPropertyValue("Name").ToString();
						var status = device.GetPropertyValue("Status").ToString();
						var hardwareOperational = StatusIsOperational(status);
						_log?.Info($"Device '{name}' status: {hardwareOperational} ('{status}') - ID: {deviceId}");
						// Keys are lowercased because SwitchStatesTo looks them up with lowercased
						// IDs.
						adapterStates.Add(deviceId.ToLower(), hardwareOperational);
						// Removing the ID means a later entity with the same ID is not added
						// again.
						adapterDeviceIds.Remove(deviceId);
						anyEnabled |= hardwareOperational;
					}
				}
			}

			// This is false when no collected adapter is operational, including when none was
			// found at all.
			return anyEnabled;
		}


		private static readonly object _wmiLock = new();

		private bool SwitchStatesTo(bool newState) {
			var anyChange = false;

			lock(_wmiLock) {
				// Before disabling, this captures the current states; after a full disable it
				// finds nothing operational and keeps the earlier map, which enabling then relies
				// on.
				RefreshSavedAdapterStates();

				using var devices = new ManagementObjectSearcher(new SelectQuery("Select DeviceID, Name from Win32_PnPEntity"));
				using var deviceObjects = devices.Get();
				foreach(var device in deviceObjects.OfType<ManagementObject>()) {
					string deviceId = null;
					try {
						deviceId = (string)device["DeviceID"];
						deviceId = deviceId.ToLower(); // The DB always holds lowercase versions
					} catch {
						continue;
					}

					if(_appSettings.NetworkAdapterDeviceStates.TryGetValue(deviceId, out var wasOperational)) {
						var methodInvoked = false;
						// With saved states {a: true, b: false}, enabling calls Enable on a only,
						// while disabling calls Disable on both.
						if(newState == true) {
							if(wasOperational) {
								_log?.Info($"Enabling adapter ID: {deviceId}");
								// A WMI return value of 0U counts as success.
								methodInvoked = InvokeWmiMethod(device, "Enable", _log).Equals(0U);
							} else {
								_log?.Info($"Skipping previously disabled adapter ID: {deviceId}");
							}
						} else {
							_log?.Info($"Disabling adapter ID: {deviceId}");
							methodInvoked = InvokeWmiMethod(device, "Disable", _log).Equals(0U);
						}
						anyChange |= methodInvoked;
					}
				}
			}

			return anyChange;
		}

		/// <summary>
		/// "Degraded" and "Pred Fail" count as operational, so such adapters are saved as enabled
		/// and are enabled again later.
		/// </summary>
		private static bool StatusIsOperational(string status) {
			// NEVER return false if the adapter is degraded or predices failure!! DONT CHANGE THIS
			return (status == "OK") || (status == "Degraded") || (status == "Pred Fail");
		}
	}
}

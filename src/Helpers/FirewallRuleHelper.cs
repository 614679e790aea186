/*
 * Reads Windows Firewall rules into FirewallRuleViewModel objects and writes changes back to the
 * system. On Windows 10 and later it uses the WMI class MSFT_NetFirewallRule and its port,
 * address, service and application filters, joined by InstanceID. On older systems it uses the
 * WindowsFirewallHelper FirewallManager. Delete, action change and save each look the rule up
 * again by UniqueId, and use the library rule object first when the view model has one. Paired
 * converters keep WMI codes and library enums in step in both directions. The only shared state is
 * a static cache of default-rule IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using AbLog.Commons.Interfaces;
using EasyFirewall.Model;
using EasyFirewall.Model.Exceptions;
using EasyFirewall.ViewModel.ViewModels;
using Microsoft.Win32;
using WindowsFirewallHelper;
using WindowsFirewallHelper.Addresses;
using WindowsFirewallHelper.InternalHelpers;

namespace EasyFirewall.Helpers
{
    public static class FirewallRuleHelper
    {
        /// <summary>
        /// Profiles value with all three named profiles set. A rule read with all of these flags is
        /// treated like one stored with WMI Profiles 0, and both become int.MaxValue.
        /// </summary>
        public static readonly FirewallProfiles AllValidProfiles = FirewallProfiles.Domain | FirewallProfiles.Private | FirewallProfiles.Public;

        /// <summary>
        /// The protocols that UsesOnlySupportedConditions accepts. A null protocol is counted as
        /// Any.
        /// </summary>
        public static ISet<FirewallProtocol> SupportedProtocols { get; } = new HashSet<FirewallProtocol>
        {
            FirewallProtocol.Any,
            FirewallProtocol.TCP,
            FirewallProtocol.UDP,
        };

        /// <summary>
        /// Filled on the first GetWindowsDefaultFirewallRuleIds call. Nothing in this class resets
        /// it, so a refresh through GetFirewallRules does not read the registry again.
        /// </summary>
        private static ISet<string> _defaultRuleIds = null;

        /// <summary>
        /// Uses the library when the view model holds a library rule, and wraps any failure in
        /// EasyFirewallException. Otherwise it finds the MSFT_NetFirewallRule instance by UniqueId
        /// and deletes it, and throws if no instance is found.
        /// </summary>
        public static void DeleteRule(FirewallRuleViewModel rule)
        {
            if (rule.FirewallRuleHelperRule != null)
            {
                try
                {
                    FirewallManager.Instance.Rules.Remove(rule.FirewallRuleHelperRule);
                }
                catch (Exception e)
                {
                    throw new EasyFirewallException($"Could not delete rule ({rule.UniqueId})", e);
                }
            }
            else
            {
                WmiHelper.GetClassObject("MSFT_NetFirewallRule", rule.UniqueId, out ManagementObject wmiRule);
                if (wmiRule != null)
                    wmiRule.Delete();
                else
                    throw new EasyFirewallException($"Could not delete rule ({rule.UniqueId}) because Id/InstanceId was not found.");
            }
        }

        public static void ModifyAction(bool allow, FirewallRuleViewModel rule)
        {
            // The view model's Action is set before the store is touched, so it keeps the new
            // value even when the lookup below fails and the exception is thrown.
            rule.Action = allow ? FirewallAction.Allow : FirewallAction.Block;

            // The library rule gets the new action through its setter, and this path calls no Put.
            // The WMI path sets the property and then calls Put to write it back.
            if (rule.FirewallRuleHelperRule != null)
                rule.FirewallRuleHelperRule.Action = rule.Action;
            else if (WmiHelper.GetClassObject("MSFT_NetFirewallRule", rule.UniqueId, out ManagementObject wmiRule,
                false))
            {
                wmiRule.SetPropertyValue("Action", FirewallActionToWmiValue(rule.Action));
                wmiRule.Put();
            }
            else
            {
                throw new EasyFirewallException($"Could not modify rule ({rule.UniqueId}) because Id/InstanceId was not found.");
            }
        }

        /// <summary>
        /// Sets a property only when it differs and reports whether it did, so callers know if a
        /// Put is needed. A null stored value counts as changed only when the new value is not
        /// null. Equals on boxed values also compares their types, which is why the converters
        /// below return ushort: GetFirewallRuleFromWMI reads these same properties as ushort.
        /// </summary>
        static bool SetWmiObjectPropertyIfChanged(ManagementObject obj, string propertyName, object propertyValue)
        {
            var hasChanged = ((obj[propertyName])?.Equals(propertyValue) ?? (propertyValue == null)) == false;
            if (hasChanged)
                obj.SetPropertyValue(propertyName, propertyValue);

            return hasChanged;
        }

        /// <summary>
        /// Writes the view model back through WMI in three steps: the rule, then its port filter,
        /// then its application filter. Each step has its own Put, which runs only if something
        /// changed. If the rule instance is not found, nothing is written and no exception is
        /// thrown.
        /// </summary>
        public static void SaveModifiedRule(FirewallRuleViewModel rule, IAbLog log)
        {
            var ruleChanged = false;

            if (WmiHelper.GetClassObject("MSFT_NetFirewallRule", rule.UniqueId, out ManagementObject wmiRule,
                false))
            {
                // The non-short-circuit | makes every SetWmiObjectPropertyIfChanged call run, so
                // all five properties are set even after an earlier one reports a change. Profiles
                // int.MaxValue, which stands for all profiles, is written back as 0.
                ruleChanged |=
                    SetWmiObjectPropertyIfChanged(wmiRule, "Action", FirewallActionToWmiValue(rule.Action)) |
                    SetWmiObjectPropertyIfChanged(wmiRule, "ElementName", rule.Name) |
                    SetWmiObjectPropertyIfChanged(wmiRule, "Direction", FirewallDirectionToWmiValue(rule.Direction)) |
                    SetWmiObjectPropertyIfChanged(wmiRule, "Enabled", BoolToWmiValue(rule.IsEnabled)) |
                    SetWmiObjectPropertyIfChanged(wmiRule, "Profiles", (int)rule.Profiles != int.MaxValue ? (ushort)rule.Profiles : (ushort)0);

                if (ruleChanged)
                    wmiRule.Put();

                if (WmiHelper.GetClassObject("MSFT_NetProtocolPortFilter", rule.UniqueId, out ManagementObject wmiProtocolPort,
                    false, log: log))
                {
                    var portFilterChanged = false;

                    // A null or Any protocol has no ports, so both port lists are written as null.
                    // For example, a TCP rule switched to Any loses its LocalPort and RemotePort
                    // values.
                    var noPorts = (rule.Protocol == FirewallProtocol.Any || rule.Protocol == null);

                    portFilterChanged |= SetWmiObjectPropertyIfChanged(wmiProtocolPort, "LocalPort", noPorts ? null : rule.LocalPortsAsStrings);
                    portFilterChanged |= SetWmiObjectPropertyIfChanged(wmiProtocolPort, "RemotePort", noPorts ? null : rule.RemotePortsAsStrings);
                    portFilterChanged |= SetWmiObjectPropertyIfChanged(wmiProtocolPort, "Protocol", rule.Protocol?.ToString());

                    if (portFilterChanged)
                        wmiProtocolPort.Put();
                }

                // Because of the &&, AppPath is compared and saved only when the rule has an
                // application filter.
                if (WmiHelper.GetClassObject("MSFT_NetApplicationFilter", rule.UniqueId, out ManagementObject wmiApp,
                        false, log: log) &&
                    SetWmiObjectPropertyIfChanged(wmiApp, "AppPath", rule.ApplicationName))
                    wmiApp.Put();
            }
        }

        /// <summary>
        /// Allow is written as 2 and every other action as 4. The reader maps 4 to Block and every
        /// other code to Allow.
        /// </summary>
        static ushort FirewallActionToWmiValue(FirewallAction action)
        {
            return action == FirewallAction.Allow ? (ushort)2 : (ushort)4;
        }

        /// <summary>
        /// Inbound is written as 1 and Outbound as 2. The reader treats 1 as Inbound and any other
        /// value as Outbound.
        /// </summary>
        static ushort FirewallDirectionToWmiValue(FirewallDirection direction)
        {
            return direction == FirewallDirection.Inbound ? (ushort)1 : (ushort)2;
        }

        static ushort BoolToWmiValue(bool value)
        {
            return value ? (ushort)1 : (ushort)0;
        }

        /// <summary>
        /// Returns true only for an enabled rule with Specific scope, no service name, no local or
        /// remote addresses, ports on at most one side, and a protocol of Any, TCP or UDP. For
        /// example, an enabled TCP rule with local port 80 passes, but adding remote port 443 makes
        /// it fail. GetScope gives Specific for an empty remote list, so a rule with no addresses
        /// passes the scope test.
        /// </summary>
        public static bool UsesOnlySupportedConditions(FirewallRuleViewModel rule)
        {
            if (!rule.IsEnabled) return false;

            if (rule.Scope != FirewallScope.Specific)
                return false;

            if (!string.IsNullOrEmpty(rule.ServiceName))
                return false;

            if (rule.LocalAddresses.Any() || rule.RemoteAddresses.Any())
                return false;

            if (rule.LocalPorts.Any() && rule.RemotePorts.Any())
                return false;

            if (!SupportedProtocols.Contains(rule.Protocol ?? FirewallProtocol.Any))
                return false;

            return true;
        }

        /// <summary>
        /// Reads the value names under the firewall's default-policy registry key once and caches
        /// them; GetFirewallRuleFromWMI compares these against InstanceID to set IsDefaultRule. If
        /// the key is missing, key is null and this throws.
        /// </summary>
        public static ISet<string> GetWindowsDefaultFirewallRuleIds(IAbLog log)
        {
            // Later calls return the cached set without reading the registry or logging.
            if (_defaultRuleIds != null)
                return _defaultRuleIds;

            log?.Info("Reading default rules from registry...");
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SharedAccess\Defaults\FirewallPolicy\FirewallRules"))
                _defaultRuleIds = new HashSet<string>(key.GetValueNames());
            log?.Info($"Got {_defaultRuleIds.Count} default rules from registry.");

            return _defaultRuleIds;
        }

        public static IEnumerable<FirewallRuleViewModel> GetFirewallRules(IAbLog log, bool ignoreApplicationNameNull = false)
        {
            // Force cache invalidation on refresh.
            WmiHelper.ClearClassCache();

            var rules = new List<FirewallRuleViewModel>();

            if (WinApiHelper.IsWindowsVersionAtLeast(10, 0, 0))
            {
                // Windows 10 and above - Use WMI
                GetFirewallRulesFromWMI(rules, ignoreApplicationNameNull, log);
            }
            else
            {
                // Older Windows versions - Use INetFwPolicy API
                GetFirewallRulesFromWFH(rules, ignoreApplicationNameNull, log);
            }

            log?.Debug($"Read {rules.Count} rules.");

            return rules;
        }

        /// <summary>
        /// The default-rule IDs are loaded once, before the loop, so every rule is checked against
        /// the same set. Each rule is built in full, filters included, before
        /// ignoreApplicationNameNull can drop it for a null, empty or whitespace AppPath.
        /// </summary>
        static void GetFirewallRulesFromWMI(List<FirewallRuleViewModel> rules, bool ignoreApplicationNameNull, IAbLog log)
        {
            log?.Debug("Fetching firewall rules using WMI...");

            var defaultFWIds = GetWindowsDefaultFirewallRuleIds(log);

            var wmiRuleObjs = WmiHelper.GetClassObjects("MSFT_NetFirewallRule", log: log);
            foreach (var wmiRuleObj in wmiRuleObjs.Values)
            {
                var fwRule = GetFirewallRuleFromWMI(wmiRuleObj, defaultFWIds, log);

                if (ignoreApplicationNameNull && string.IsNullOrWhiteSpace(fwRule.ApplicationName))
                    continue;

                rules.Add(fwRule);
            }
        }

        /// <summary>
        /// Builds one view model from an MSFT_NetFirewallRule instance and the filter instances
        /// that share its InstanceID. Each filter is optional, and a missing filter leaves its view
        /// model properties untouched.
        /// </summary>
        static FirewallRuleViewModel GetFirewallRuleFromWMI(ManagementObject wmiRule, ISet<string> defaultFWIds, IAbLog log)
        {
            // For example, a stored 0 gives int.MaxValue, Domain|Private|Public gives
            // int.MaxValue, and Private alone stays Private.
            FirewallProfiles profiles = (ushort)wmiRule["Profiles"] == 0 ? (FirewallProfiles)int.MaxValue : (FirewallProfiles)(ushort)wmiRule["Profiles"];
            if(profiles.HasFlag(AllValidProfiles))
                profiles = (FirewallProfiles)int.MaxValue;

            // Action 4 reads as Block and any other code as Allow. Direction 1 reads as Inbound
            // and any other value as Outbound. Only Enabled 1 counts as enabled. IsDefaultRule is
            // true when the InstanceID is one of the registry's default-rule names.
            var fwRule = new FirewallRuleViewModel((string)wmiRule["DisplayName"], profiles,
                (string)wmiRule["InstanceID"], log)
            {
                IsDefaultRule = defaultFWIds.Contains((string)wmiRule["InstanceID"]),
                Action = ((ushort)wmiRule["Action"] == 4) ? FirewallAction.Block : FirewallAction.Allow,
                Name = (string)wmiRule["ElementName"],
                Direction = ((ushort)wmiRule["Direction"] == 1) ? FirewallDirection.Inbound : FirewallDirection.Outbound,
                IsEnabled = ((ushort)wmiRule["Enabled"]) == 1
            };

            // Get PortFilter
            if (WmiHelper.GetClassObject("MSFT_NetProtocolPortFilter", wmiRule["InstanceID"].ToString(), out ManagementObject wmiPortFilter, true, log: log))
            {
                // Set ports
                fwRule.LocalPorts = GetPortsFromStrings((string[])wmiPortFilter["LocalPort"]);
                fwRule.RemotePorts = GetPortsFromStrings((string[])wmiPortFilter["RemotePort"]);

                // Set protocol
                fwRule.Protocol = GetProtocolFromString((string)wmiPortFilter["Protocol"]);
            }

            // Get AddressFilter
            if (WmiHelper.GetClassObject("MSFT_NetAddressFilter", wmiRule["InstanceID"].ToString(), out ManagementObject wmiAddressFilter, true, log: log))
            {
                // Set local and remote addresses
                fwRule.LocalAddresses = StringToAddresses((string[])wmiAddressFilter["LocalAddress"]);
                // A null address array becomes an empty one, which GetScope below turns into
                // Specific.
                fwRule.RemoteAddresses = StringToAddresses((string[])wmiAddressFilter["RemoteAddress"]);
            }

            // Update scope, using the addresses we just set
            fwRule.Scope = GetScope(fwRule.RemoteAddresses);

            // Get ServiceFilter
            if (WmiHelper.GetClassObject("MSFT_NetServiceFilter", wmiRule["InstanceID"].ToString(), out ManagementObject wmiServiceFilter, true, log: log))
            {
                // Set service name
                fwRule.ServiceName = (string)wmiServiceFilter["ServiceName"];
            }

            // Get ApplicationFilter
            if (WmiHelper.GetClassObject("MSFT_NetApplicationFilter", wmiRule["InstanceID"].ToString(), out ManagementObject wmiAppFilter, true, log: log))
            {
                // Set application name
                fwRule.ApplicationName = (string)wmiAppFilter["AppPath"];
            }

            return fwRule;
        }

        /// <summary>
        /// A numeric string becomes a protocol by number: "6" gives new FirewallProtocol(6).
        /// Otherwise only the four names below are matched, and the match is case-sensitive.
        /// Anything else returns null, including null itself, "Any", "tcp" and "300", which is too
        /// large for a byte. UsesOnlySupportedConditions treats that null as Any.
        /// </summary>
        static FirewallProtocol GetProtocolFromString(string protocol)
        {
            if (byte.TryParse(protocol, out byte protocolNumber))
            {
                return new FirewallProtocol(protocolNumber);
            }
            else
            {
                switch (protocol)
                {
                    case "ICMPv4":
                        return FirewallProtocol.ICMPv4;
                    case "ICMPv6":
                        return FirewallProtocol.ICMPv6;
                    case "TCP":
                        return FirewallProtocol.TCP;
                    case "UDP":
                        return FirewallProtocol.UDP;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// ApplicationName is checked on the library rule before a view model is created, so
        /// skipped rules never get one.
        /// </summary>
        static void GetFirewallRulesFromWFH(List<FirewallRuleViewModel> rules, bool ignoreApplicationNameNull, IAbLog log)
        {
            log?.Debug("Fetching firewall rules using INetFwPolicy API...");
            foreach (var firewallRule in FirewallManager.Instance.Rules)
            {
                if (ignoreApplicationNameNull && string.IsNullOrWhiteSpace(firewallRule.ApplicationName))
                    continue;

                var fwRule = new FirewallRuleViewModel(firewallRule, log);

                rules.Add(fwRule);
            }
        }

        /// <summary>
        /// WMI returns ports as a string array. Joining it with commas lets PortHelper parse one
        /// list, so ["80", "443"] becomes "80,443". Null gives an empty array.
        /// </summary>
        public static ushort[] GetPortsFromStrings(string[] portStrings)
        {
            if (portStrings == null) return Array.Empty<ushort>();
            return PortHelper.StringToPorts(string.Join(",", portStrings));
        }

        /// <summary>
        /// Null raw strings give Undefined, and any parsed numeric port gives Normal. Otherwise the
        /// first string that starts with one of the keywords below, plus its comma and compared
        /// without regard to case, decides the type. "RPC-EPMap,x" gives RPCEPMap, because its
        /// fourth character is a hyphen, so it does not match "RPC,". A bare "RPC" with no comma
        /// matches nothing and gives Undefined.
        /// </summary>
        public static FirewallPortType GetLocalPortTypeFromPorts(ushort[] ports, string[] localPorts)
        {
            if (localPorts == null) return FirewallPortType.Undefined;
            if (ports.Length > 0) return FirewallPortType.Normal;

            foreach (var localPort in localPorts)
            {
                if (localPort?.StartsWith("RPC,", StringComparison.OrdinalIgnoreCase) == true) return FirewallPortType.Dynamic;
                if (localPort?.StartsWith("RPC-EPMap,", StringComparison.OrdinalIgnoreCase) == true) return FirewallPortType.RPCEPMap;
                if (localPort?.StartsWith("IPHTTPS,", StringComparison.OrdinalIgnoreCase) == true) return FirewallPortType.IPHTTPS;
                if (localPort?.StartsWith("Teredo,", StringComparison.OrdinalIgnoreCase) == true) return FirewallPortType.Teredo;
                if (localPort?.StartsWith("Ply2Disc,", StringComparison.OrdinalIgnoreCase) == true) return FirewallPortType.Ply2Disc;
            }
            return FirewallPortType.Undefined;
        }

        /// <summary>
        /// Uses the same comma-join as GetPortsFromStrings and hands one string to AddressHelper.
        /// Null gives an empty array.
        /// </summary>
        static IAddress[] StringToAddresses(string[] addresses)
        {
            if (addresses == null) return Array.Empty<IAddress>();
            return AddressHelper.StringToAddresses(string.Join(",", addresses));
        }

        /// <summary>
        /// Only a single remote address can widen the scope: SingleIP.Any gives All, and a
        /// LocalSubnet entry gives LocalSubnet. A null list, an empty list, two or more addresses,
        /// or one other address all give Specific.
        /// </summary>
        static FirewallScope GetScope(IAddress[] remoteAddresses)
        {
            if (remoteAddresses != null && remoteAddresses.Length <= 1)
            {
                // Analyze carefully only if there are one or zero remote addresses.
                foreach (var address in remoteAddresses)
                {
                    if (SingleIP.Any.Equals(address))
                    {
                        return FirewallScope.All;
                    }
                    else if (address is LocalSubnet)
                    {
                        return FirewallScope.LocalSubnet;
                    }
                }
            }
            return FirewallScope.Specific;
        }
    }
}

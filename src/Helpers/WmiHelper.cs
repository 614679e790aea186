using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using AbLog.Commons.Interfaces;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// WMI access through System.Management: the firewall classes in root\StandardCimv2, devices in
    /// root\cimv2 and third-party firewalls in root\SecurityCenter2. Every WMI failure is logged and
    /// answered with false, null or an empty dictionary.
    /// </summary>
    public static class WmiHelper
    {
        private const string _firewallScope = @"root\StandardCimv2";
        private const string _securityCenterScope = @"root\SecurityCenter2";

        /// <summary>
        /// Objects of each firewall class by InstanceID, filled on the first cached read of the class
        /// and emptied by ClearClassCache.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, ManagementObject>> _classCache = new();
        private static readonly object _cacheLock = new();

        /// <summary>
        /// Finds the object of a root\StandardCimv2 class with the given InstanceID; with useCache the
        /// class's cached objects are searched, otherwise WMI is queried afresh (for writes).
        /// </summary>
        public static bool GetClassObject(string className, string instanceId, out ManagementObject obj, bool useCache = false, IAbLog log = null)
        {
            obj = null;
            if (useCache)
                return GetClassObjects(className, log).TryGetValue(instanceId, out obj);

            try
            {
                // WQL string literals escape backslashes and quotes with a backslash.
                var escapedId = instanceId.Replace(@"\", @"\\").Replace("'", @"\'");
                obj = Query(_firewallScope, $"SELECT * FROM {className} WHERE InstanceID = '{escapedId}'").FirstOrDefault();
            }
            catch (Exception e)
            {
                log?.Error($"Could not read {className} '{instanceId}' from WMI.", e);
            }
            return obj != null;
        }

        /// <summary>
        /// All objects of a root\StandardCimv2 class by InstanceID, cached until ClearClassCache; a
        /// failed query gives an empty dictionary that is not cached.
        /// </summary>
        public static Dictionary<string, ManagementObject> GetClassObjects(string className, IAbLog log = null)
        {
            lock (_cacheLock)
            {
                if (_classCache.TryGetValue(className, out var cached))
                    return cached;

                var objects = new Dictionary<string, ManagementObject>();
                try
                {
                    foreach (var obj in Query(_firewallScope, $"SELECT * FROM {className}"))
                        objects[(string)obj["InstanceID"]] = obj;
                }
                catch (Exception e)
                {
                    log?.Error($"Could not read {className} objects from WMI.", e);
                    return objects;
                }

                _classCache[className] = objects;
                return objects;
            }
        }

        /// <summary>
        /// All objects of a root\StandardCimv2 class, queried afresh on every call; a failed query gives
        /// an empty list.
        /// </summary>
        public static List<ManagementObject> QueryClassObjects(string className, IAbLog log = null)
        {
            try
            {
                return Query(_firewallScope, $"SELECT * FROM {className}");
            }
            catch (Exception e)
            {
                log?.Error($"Could not read {className} objects from WMI.", e);
                return new List<ManagementObject>();
            }
        }

        /// <summary>
        /// Sets the named property and writes the object back to WMI; false when the write fails.
        /// </summary>
        public static bool PutNamedItem(ManagementObject obj, string name, object value, IAbLog log)
        {
            try
            {
                obj[name] = value;
                obj.Put();
                return true;
            }
            catch (Exception e)
            {
                log?.Error($"Could not write WMI property '{name}'.", e);
                return false;
            }
        }

        /// <summary>
        /// Runs a WQL query in the given namespace; failures are left to the caller.
        /// </summary>
        private static List<ManagementObject> Query(string scope, string wql)
        {
            using var searcher = new ManagementObjectSearcher(scope, wql);
            return searcher.Get().OfType<ManagementObject>().ToList();
        }

        /// <summary>
        /// Empties the class cache, so the next cached read queries WMI again.
        /// </summary>
        public static void ClearClassCache()
        {
            lock (_cacheLock)
                _classCache.Clear();
        }

        /// <summary>
        /// True when the security center lists an enabled firewall product (bits 12-15 of
        /// productState equal 1); name is the first such product's display name.
        /// </summary>
        public static bool IsThirdPartyFirewallEnabled(IAbLog log, out string name)
        {
            name = null;
            try
            {
                foreach (var product in Query(_securityCenterScope, "SELECT displayName, productState FROM FirewallProduct"))
                {
                    if (((Convert.ToUInt32(product["productState"]) >> 12) & 0xF) == 1)
                    {
                        name = (string)product["displayName"];
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                log?.Error("Could not query third-party firewalls from WMI.", e);
            }
            return false;
        }

        /// <summary>
        /// Copies the named property into value; a string target gets the value's text. False when
        /// the property is missing, null or of another type.
        /// </summary>
        public static bool SafeSetFromNamedItem<T>(ManagementObject obj, string name, ref T value, IAbLog log)
        {
            try
            {
                var item = obj[name];
                if (item == null)
                    return false;

                value = typeof(T) == typeof(string) ? (T)(object)item.ToString() : (T)item;
                return true;
            }
            catch (Exception e)
            {
                log?.Error($"Could not read WMI property '{name}'.", e);
                return false;
            }
        }

        /// <summary>
        /// Invokes a parameterless WMI method and returns its return value, or a non-zero code when the call
        /// fails.
        /// </summary>
        public static object InvokeWmiMethod(ManagementObject obj, string method, IAbLog log)
        {
            try
            {
                return obj.InvokeMethod(method, null);
            }
            catch (Exception e)
            {
                log?.Error($"Could not invoke WMI method '{method}'.", e);
                // A non-zero code, as WMI methods report a failure.
                return uint.MaxValue;
            }
        }
    }
}

// Stand-in for the WindowsFirewallHelper library: conversion of rule addresses to and from text.
using System;
using System.Linq;
using System.Net;
using System.Numerics;
using WindowsFirewallHelper.Addresses;

namespace WindowsFirewallHelper.InternalHelpers
{
    /// <summary>
    /// Reads and writes address lists such as "*", "LocalSubnet", "10.0.0.1-10.0.0.9,192.168.1.0/24".
    /// </summary>
    public static class AddressHelper
    {
        /// <summary>
        /// Parses comma-separated addresses: "*" or "Any", "LocalSubnet", single IPs, ranges "a-b"
        /// and subnets "a/bits" or "a/mask". Null or empty text gives an empty array; text that is
        /// no address throws a FormatException.
        /// </summary>
        public static IAddress[] StringToAddresses(string str)
        {
            return (str ?? string.Empty)
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(ParseAddress)
                .ToArray();
        }

        /// <summary>
        /// Writes the addresses comma-separated, each in the form <see cref="StringToAddresses"/> reads.
        /// </summary>
        public static string AddressesToString(IAddress[] addresses)
        {
            return string.Join(",", addresses.Select(a => a.ToString()));
        }

        private static IAddress ParseAddress(string text)
        {
            if (text == "*" || text.Equals("Any", StringComparison.OrdinalIgnoreCase))
            {
                return SingleIP.Any;
            }
            if (text.Equals("LocalSubnet", StringComparison.OrdinalIgnoreCase))
            {
                return new LocalSubnet();
            }

            var parts = text.Split('/', StringSplitOptions.TrimEntries);
            if (parts.Length == 2)
            {
                int bits = int.TryParse(parts[1], out int prefix)
                    ? prefix
                    : IPAddress.Parse(parts[1]).GetAddressBytes().Sum(b => BitOperations.PopCount(b));
                return new NetworkAddress(IPAddress.Parse(parts[0]), bits);
            }

            parts = text.Split('-', StringSplitOptions.TrimEntries);
            if (parts.Length == 2)
            {
                return new IPRange(IPAddress.Parse(parts[0]), IPAddress.Parse(parts[1]));
            }
            return new SingleIP(IPAddress.Parse(text));
        }
    }
}

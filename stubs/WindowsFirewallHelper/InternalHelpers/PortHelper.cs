// Stand-in for the WindowsFirewallHelper library: conversion of port lists to and from text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsFirewallHelper.InternalHelpers
{
    /// <summary>
    /// Reads and writes port lists such as "80,443,1000-1005".
    /// </summary>
    public static class PortHelper
    {
        /// <summary>
        /// Parses comma-separated ports and "a-b" ranges (expanded); pieces that are no port or
        /// range are left out, and null or empty text gives an empty array.
        /// </summary>
        public static ushort[] StringToPorts(string str)
        {
            var ports = new List<ushort>();
            foreach (var piece in (str ?? string.Empty).Split(',', StringSplitOptions.TrimEntries))
            {
                var bounds = piece.Split('-', StringSplitOptions.TrimEntries);
                if (bounds.Length == 1 && ushort.TryParse(bounds[0], out ushort port))
                {
                    ports.Add(port);
                }
                else if (bounds.Length == 2 && ushort.TryParse(bounds[0], out ushort first)
                         && ushort.TryParse(bounds[1], out ushort last) && first <= last)
                {
                    ports.AddRange(Enumerable.Range(first, last - first + 1).Select(p => (ushort)p));
                }
            }
            return ports.ToArray();
        }

        /// <summary>
        /// Writes the ports sorted and comma-separated, with runs of consecutive ports as "a-b".
        /// </summary>
        public static string PortsToString(ushort[] ports)
        {
            var sorted = ports.Distinct().OrderBy(p => p).ToArray();
            var pieces = new List<string>();
            for (int i = 0; i < sorted.Length; i++)
            {
                int start = i;
                while (i + 1 < sorted.Length && sorted[i + 1] == sorted[i] + 1)
                {
                    i++;
                }
                pieces.Add(i == start ? sorted[i].ToString() : $"{sorted[start]}-{sorted[i]}");
            }
            return string.Join(",", pieces);
        }
    }
}

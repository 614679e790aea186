/*
 * Lists current IPv4 UDP endpoints and TCP connections, each with its owning process ID, by
 * calling GetExtendedUdpTable and GetExtendedTcpTable in iphlpapi. Each reader calls the function
 * twice: first with no buffer to learn the size, then into an unmanaged buffer of that size. The
 * buffer holds an entry count and then that many fixed-size rows. The rows are copied into managed
 * structs, and the buffer is freed before any result is yielded. Both methods are iterators, so
 * nothing is read until enumeration starts, and each enumeration reads a fresh table.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using EasyFirewall.Model;

// ReSharper disable InconsistentNaming
// ReSharper disable UnusedVariable
#pragma warning disable 649 // Set by external library

namespace EasyFirewall.Helpers
{
    /// <summary>
    ///     Helps getting current network connections.
    /// </summary>
    /// <remarks>
    ///     https://stackoverflow.com/a/6818886
    /// </remarks>
    public static class NetStatHelper
    {
        // https://docs.microsoft.com/en-us/windows/desktop/api/iprtrmib/nf-iprtrmib-getextendedtcptable
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool sort, int ipVersion,
            TCP_TABLE_CLASS tblClass, int reserved);

        // https://docs.microsoft.com/en-us/windows/desktop/api/iprtrmib/nf-iprtrmib-getextendedudptable
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern uint GetExtendedUdpTable(IntPtr pUdpTable, ref int dwOutBufLen, bool sort, int ipVersion,
            UDP_TABLE_CLASS tblClass, int reserved);

        // https://docs.microsoft.com/en-us/windows/desktop/api/iprtrmib/ne-iprtrmib-_udp_table_class
        enum UDP_TABLE_CLASS
        {
            UDP_TABLE_BASIC,
            /// <summary>
            /// Member order sets the value passed to native code. This member must keep the value
            /// 1, which asks for rows that include the owning process ID.
            /// </summary>
            UDP_TABLE_OWNER_PID,
            UDP_OWNER_MODULE
        }

        // https://docs.microsoft.com/en-us/windows/desktop/api/iprtrmib/ns-iprtrmib-mib_udprow_owner_pid
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_UDPROW_OWNER_PID
        {
            /// <summary>
            /// The field order must follow the native row: three 4-byte fields, so each row is 12
            /// bytes.
            /// </summary>
            public uint dwLocalAddr;
            public uint dwLocalPort;
            public uint dwOwningPid;
        }

        // https://docs.microsoft.com/en-us/windows/desktop/api/iprtrmib/ns-iprtrmib-mib_udptable_owner_pid
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_UDPTABLE_OWNER_PID
        {
            public uint dwNumEntries;
            /// <summary>
            /// Only the count in this struct is used. The rows are read one by one after it,
            /// because their number is known only at run time.
            /// </summary>
            public MIB_UDPROW_OWNER_PID table;
        }

        // https://docs.microsoft.com/en-us/windows/desktop/api/iprtrmib/ne-iprtrmib-_tcp_table_class
        enum TCP_TABLE_CLASS
        {
            TCP_TABLE_BASIC_LISTENER,
            TCP_TABLE_BASIC_CONNECTIONS,
            TCP_TABLE_BASIC_ALL,
            TCP_TABLE_OWNER_PID_LISTENER,
            TCP_TABLE_OWNER_PID_CONNECTIONS,
            /// <summary>
            /// This member must keep the value 5, which asks for both listening and connected rows
            /// with process IDs.
            /// </summary>
            TCP_TABLE_OWNER_PID_ALL,
            TCP_TABLE_OWNER_MODULE_LISTENER,
            TCP_TABLE_OWNER_MODULE_CONNECTIONS,
            TCP_TABLE_OWNER_MODULE_ALL
        }

        // https://docs.microsoft.com/en-us/windows/desktop/api/iprtrmib/ns-iprtrmib-mib_tcprow_owner_pid
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_TCPROW_OWNER_PID
        {
            public uint dwState;
            public uint dwLocalAddr;
            public uint dwLocalPort;
            public uint dwRemoteAddr;
            public uint dwRemotePort;
            public uint dwOwningPid;
        }

        // https://docs.microsoft.com/en-us/windows/desktop/api/iprtrmib/ns-iprtrmib-mib_tcptable_owner_pid
        [StructLayout(LayoutKind.Sequential)]
        struct MIB_TCPTABLE_OWNER_PID
        {
            public uint dwNumEntries;
            public MIB_TCPROW_OWNER_PID table;
        }

        public static IEnumerable<UdpConnection> GetCurrentUdpConnections()
        {
            // With size 0 and a null buffer, the first call only writes the needed size into
            // buffSize. Its return value is not checked.
            var buffSize = 0;

            // Check the incurred length
            GetExtendedUdpTable(IntPtr.Zero, ref buffSize, true, 2, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0);

            var buffTable = Marshal.AllocHGlobal(buffSize);

            MIB_UDPROW_OWNER_PID[] datas;
            try
            {
                // The 2 is AF_INET, so only IPv4 rows are returned, sorted. Any nonzero result,
                // for example because the table grew after the size was read, ends the sequence
                // with no items, and the finally block still frees the buffer.
                if (GetExtendedUdpTable(buffTable, ref buffSize, true, 2, UDP_TABLE_CLASS.UDP_TABLE_OWNER_PID, 0) != 0) yield break;

                MIB_UDPTABLE_OWNER_PID table;
                var buffPtr = buffTable;

                table = (MIB_UDPTABLE_OWNER_PID) Marshal.PtrToStructure(buffPtr, typeof(MIB_UDPTABLE_OWNER_PID));
                // Skips the 4-byte count so that buffPtr points at the first row.
                buffPtr = (IntPtr) ((long) buffPtr + Marshal.SizeOf(table.dwNumEntries));

                datas = new MIB_UDPROW_OWNER_PID[table.dwNumEntries];

                for (var i = 0; i < table.dwNumEntries; i++)
                {
                    var row = (MIB_UDPROW_OWNER_PID) Marshal.PtrToStructure(buffPtr, typeof(MIB_UDPROW_OWNER_PID));
                    datas[i] = row;
                    buffPtr = (IntPtr) ((long) buffPtr + Marshal.SizeOf(row));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffTable);
            }

            foreach (var data in datas)
            {
                var localIp = new IPAddress(BitConverter.GetBytes(data.dwLocalAddr));
                var port = BitConverter.GetBytes(data.dwLocalPort);
                // The port is in network byte order in the low two bytes, so the first byte is the
                // high byte. Port 80 is stored as 0x00, 0x50 and gives 0 * 0x100 + 0x50 = 80.
                var localPortNumber = port[0] * 0x100 + port[1];
                yield return new UdpConnection(localIp, localPortNumber, (int) data.dwOwningPid);
            }
        }

        public static IEnumerable<TcpConnection> GetCurrentTcpConnections()
        {
            var buffSize = 0;

            // Check the incurred length
            GetExtendedTcpTable(IntPtr.Zero, ref buffSize, true, 2, TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0);

            // Put data in buffTable
            var buffTable = Marshal.AllocHGlobal(buffSize);

            MIB_TCPROW_OWNER_PID[] datas;
            try
            {
                if (GetExtendedTcpTable(buffTable, ref buffSize, true, 2, TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL, 0) != 0) yield break;

                MIB_TCPTABLE_OWNER_PID table;
                var buffPtr = buffTable;

                table = (MIB_TCPTABLE_OWNER_PID) Marshal.PtrToStructure(buffPtr, typeof(MIB_TCPTABLE_OWNER_PID));
                buffPtr = (IntPtr) ((long) buffPtr + Marshal.SizeOf(table.dwNumEntries));

                datas = new MIB_TCPROW_OWNER_PID[table.dwNumEntries];

                for (var i = 0; i < table.dwNumEntries; i++)
                {
                    var row = (MIB_TCPROW_OWNER_PID) Marshal.PtrToStructure(buffPtr, typeof(MIB_TCPROW_OWNER_PID));
                    datas[i] = row;
                    buffPtr = (IntPtr) ((long) buffPtr + Marshal.SizeOf(row));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffTable);
            }

            foreach (var data in datas)
            {
                var localIp = new IPAddress(BitConverter.GetBytes(data.dwLocalAddr));
                var remoteIp = new IPAddress(BitConverter.GetBytes(data.dwRemoteAddr));
                var port = BitConverter.GetBytes(data.dwLocalPort);
                var remotePort = BitConverter.GetBytes(data.dwRemotePort);

                // For example, remote port 443 is stored as 0x01, 0xBB and gives 1 * 256 + 187 =
                // 443.
                var localPortNumber = port[0] * 0x100 + port[1];
                var remotePortNumber = remotePort[0] * 0x100 + remotePort[1];

                // The native state number is cast directly, so IpConnectionState values must match
                // the native TCP state codes.
                var state = (IpConnectionState) data.dwState;
                yield return new TcpConnection(localIp, localPortNumber, remoteIp, remotePortNumber, (int) data.dwOwningPid, state);
            }
        }
    }
}

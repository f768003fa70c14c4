/*
 * Removes IPv4 routes in the Windows routing table that point at a given gateway, using
 * GetIpForwardTable and DeleteIpForwardEntry from iphlpapi. DeleteRoutesVia turns the owned
 * networks into (destination, mask) keys and reads the whole forwarding table into unmanaged
 * memory. It then deletes each indirect, non-default row whose next hop is the gateway and whose
 * key is owned. Addresses and masks are compared as uints holding network-order bytes, the same
 * layout as the table rows. Failures are logged rather than thrown, and a failed table read counts
 * as zero rows removed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace DalnoTro.OpenVPNNetworkSdk.Internal
{
    public static class StaleRouteCleaner
    {
        private const uint MIB_IPROUTE_TYPE_INDIRECT = 4;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int NO_ERROR = 0;
        /// <summary>
        /// Caps the read-resize-read loop when the table keeps growing between calls.
        /// </summary>
        private const int MaxTableReadAttempts = 5;

        /// <summary>
        /// Field order and sizes follow the native forward-row layout, so PtrToStructure can read
        /// rows straight from the table buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_IPFORWARDROW
        {
            public uint dwForwardDest;
            public uint dwForwardMask;
            public uint dwForwardPolicy;
            public uint dwForwardNextHop;
            public uint dwForwardIfIndex;
            public uint dwForwardType;
            public uint dwForwardProto;
            public uint dwForwardAge;
            public uint dwForwardNextHopAS;
            public uint dwForwardMetric1;
            public uint dwForwardMetric2;
            public uint dwForwardMetric3;
            public uint dwForwardMetric4;
            public uint dwForwardMetric5;
        }

        /// Deletes indirect routes via `gateway` that match an owned destination. Returns rows removed.
        public static int DeleteRoutesVia(IPAddress? gateway,
            IEnumerable<(IPAddress? Network, byte NetMaskLength)> ownedRoutes,
            Action<string>? log, Action<string, Exception?>? logError)
        {
            log ??= _ => { };
            logError ??= (_, _) => { };

            // With no gateway, or no usable owned IPv4 route, nothing can match, so the table is
            // not read.
            if (gateway == null)
                return 0;

            var ownedKeys = BuildOwnedKeys(ownedRoutes);
            if (ownedKeys.Count == 0)
                return 0;

            uint gatewayBe = ToBigEndian(gateway);

            // Any exception, including from the native calls, is logged and reported as zero
            // removed.
            try
            {
                return DeleteMatchingRoutes(gatewayBe, ownedKeys, log, logError);
            }
            catch (Exception ex)
            {
                logError($"Failed to clean stale routes via gateway {gateway}.", ex);
                return 0;
            }
        }

        /// True for an indirect route via `gatewayBe` whose destination+mask we own.
        public static bool ShouldDelete(MIB_IPFORWARDROW row, uint gatewayBe, ISet<(uint Dest, uint Mask)> ownedKeys)
            => row.dwForwardNextHop == gatewayBe
                && row.dwForwardDest != 0
                && row.dwForwardType == MIB_IPROUTE_TYPE_INDIRECT
                && ownedKeys.Contains((row.dwForwardDest, row.dwForwardMask));

        public static ISet<(uint Dest, uint Mask)> BuildOwnedKeys(
            IEnumerable<(IPAddress? Network, byte NetMaskLength)>? ownedRoutes)
        {
            var keys = new HashSet<(uint, uint)>();
            if (ownedRoutes == null) return keys;

            foreach (var (network, netMaskLength) in ownedRoutes)
            {
                if (network == null || network.AddressFamily != AddressFamily.InterNetwork)
                    continue;

                uint mask = MaskToBigEndian(netMaskLength);
                keys.Add((ToBigEndian(network) & mask, mask));
            }

            return keys;
        }

        private static int DeleteMatchingRoutes(uint gatewayBe, ISet<(uint Dest, uint Mask)> ownedKeys, Action<string> log,
            Action<string, Exception?> logError)
        {
            int size = 0;
            // A call with a zero-size buffer only asks for the needed size; any result other than
            // ERROR_INSUFFICIENT_BUFFER with a positive size means there is nothing to read.
            int sizeError = NativeMethods.GetIpForwardTable(IntPtr.Zero, ref size, false);

            if (sizeError != ERROR_INSUFFICIENT_BUFFER || size <= 0)
            {
                if (sizeError != NO_ERROR)
                    logError($"GetIpForwardTable sizing failed with code {sizeError}.", null);
                return 0;
            }

            // The table can grow between calls; on ERROR_INSUFFICIENT_BUFFER the call updates
            // size, so the next attempt allocates the larger buffer.
            for (int attempt = 0; attempt < MaxTableReadAttempts; attempt++)
            {
                var table = Marshal.AllocHGlobal(size);
                try
                {
                    // DeleteRows finishes before the finally block frees the buffer, which matters
                    // because rows are deleted through pointers into it.
                    int error = NativeMethods.GetIpForwardTable(table, ref size, false);
                    if (error == NO_ERROR)
                        return DeleteRows(table, size, gatewayBe, ownedKeys, log, logError);
                    if (error != ERROR_INSUFFICIENT_BUFFER)
                    {
                        logError($"GetIpForwardTable failed with code {error}.", null);
                        return 0;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(table);
                }
            }

            logError($"GetIpForwardTable kept growing across {MaxTableReadAttempts} attempts; skipped stale-route cleanup.", null);
            return 0;
        }

        private static int DeleteRows(IntPtr table, int size, uint gatewayBe,
            ISet<(uint Dest, uint Mask)> ownedKeys, Action<string> log, Action<string, Exception?> logError)
        {
            // Buffer layout: a 4-byte row count followed by rows of 14 uints (56 bytes) each.
            int rows = Marshal.ReadInt32(table);
            int rowSize = Marshal.SizeOf<MIB_IPFORWARDROW>();

            // Header says how many rows follow; refuse if it could run past the buffer.
            if (rows < 0 || (long)sizeof(int) + (long)rows * rowSize > size)
            {
                logError($"Route table header inconsistent (rows={rows}, buffer={size}); skipped cleanup.", null);
                return 0;
            }

            int removed = 0;
            for (int i = 0; i < rows; i++)
            {
                // Example: row 2 starts at 4 + 2 × 56 = 116 bytes into the buffer.
                IntPtr rowPtr = IntPtr.Add(table, sizeof(int) + i * rowSize);
                var row = Marshal.PtrToStructure<MIB_IPFORWARDROW>(rowPtr);
                if (!ShouldDelete(row, gatewayBe, ownedKeys))
                    continue;

                // Passes the row's own address in the table, so the native call gets exactly the
                // fields the system returned.
                int error = NativeMethods.DeleteIpForwardEntry(rowPtr);
                if (error == NO_ERROR)
                    removed++;
                else
                    logError($"DeleteIpForwardEntry failed with code {error} for {DestinationText(row)}.", null);
            }

            if (removed > 0)
                log($"Removed {removed} stale route(s) left over from the previous gateway.");

            return removed;
        }

        /// <summary>
        /// Reads the four IPv4 bytes in their given network order, so the uint has the same byte
        /// layout as the table's fields.
        /// </summary>
        private static uint ToBigEndian(IPAddress address)
            => BitConverter.ToUInt32(address.GetAddressBytes(), 0);

        /// <summary>
        /// Builds the mask in host order, then writes its bytes most significant first, so the uint
        /// holds network-order bytes like ToBigEndian's; length 24 gives 0xFFFFFF00, stored as
        /// bytes FF FF FF 00. Length 0 is handled separately because a 32-bit shift would leave the
        /// value unchanged.
        /// </summary>
        public static uint MaskToBigEndian(byte netMaskLength)
        {
            if (netMaskLength == 0)
                return 0;
            uint maskHostOrder = uint.MaxValue << (32 - netMaskLength);
            byte[] bytes = { (byte)(maskHostOrder >> 24), (byte)(maskHostOrder >> 16), (byte)(maskHostOrder >> 8), (byte)maskHostOrder };
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Turns the row's network-order uints back into dotted text for the error log.
        /// </summary>
        private static string DestinationText(MIB_IPFORWARDROW row)
            => $"{new IPAddress(row.dwForwardDest)}/{new IPAddress(row.dwForwardMask)}";

        private static class NativeMethods
        {
            [DllImport("iphlpapi.dll")]
            public static extern int GetIpForwardTable(IntPtr pIpForwardTable, ref int pdwSize, bool bOrder);

            [DllImport("iphlpapi.dll")]
            public static extern int DeleteIpForwardEntry(IntPtr pRoute);
        }
    }
}

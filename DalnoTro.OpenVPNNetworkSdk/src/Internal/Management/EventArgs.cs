/*
 * Wraps a single value of any type as event data for events.
 */
using System;

namespace DalnoTro.OpenVPNNetworkSdk.Internal.Management
{
    internal sealed class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) => Value = value;

        public T Value { get; }
    }
}

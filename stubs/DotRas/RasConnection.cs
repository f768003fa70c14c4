// Stand-in for DotRas.RasConnection, RasConnectionStatus, RasConnectionWatcher and
// RasConnectionEventArgs (DotRas.for.Win7 1.3.0): the machine's active RAS connections, here the
// ones this process's dialers made, and the watcher that reports them hung up.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace DotRas
{
    /// <summary>
    /// Connections come into being only through Add and leave the shared Active list only through
    /// HangUp, which raises the static HungUp event outside the lock; each RasConnectionWatcher
    /// with raising enabled subscribes to that event and passes it on as Disconnected.
    /// </summary>
    public sealed class RasConnection
    {
        private static readonly List<RasConnection> Active = new List<RasConnection>();

        internal static event Action<RasConnection> HungUp;

        private RasConnection(string entryName)
        {
            EntryName = entryName;
        }

        public string EntryName { get; }

        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            lock (Active)
            {
                return new ReadOnlyCollection<RasConnection>(Active.ToArray());
            }
        }

        public RasConnectionStatus GetConnectionStatus()
        {
            lock (Active)
            {
                if (!Active.Contains(this))
                {
                    throw new InvalidHandleException("The connection handle is no longer valid.");
                }
            }

            // Every listed connection reports Connected in this stub, whereas DotRas asks Windows
            // and can report other states.
            return new RasConnectionStatus(RasConnectionState.Connected);
        }

        public void HangUp()
        {
            lock (Active)
            {
                if (!Active.Remove(this))
                {
                    return;
                }
            }

            HungUp?.Invoke(this);
        }

        internal static void Add(string entryName)
        {
            var connection = new RasConnection(entryName);
            lock (Active)
            {
                Active.Add(connection);
            }
        }
    }

    public sealed class RasConnectionStatus
    {
        internal RasConnectionStatus(RasConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }

        public RasConnectionState ConnectionState { get; }
    }

    public class RasConnectionEventArgs : EventArgs
    {
        public RasConnectionEventArgs(RasConnection connection)
        {
            Connection = connection;
        }

        public RasConnection Connection { get; }
    }

    public sealed class RasConnectionWatcher : IDisposable
    {
        private bool _enableRaisingEvents;

        public event EventHandler<RasConnectionEventArgs> Disconnected;

#pragma warning disable 67
        // Raised by Windows when watching fails; nothing fails in this stand-in.
        public event EventHandler<ErrorEventArgs> Error;
#pragma warning restore 67

        public bool EnableRaisingEvents
        {
            get => _enableRaisingEvents;
            set
            {
                if (value == _enableRaisingEvents)
                {
                    return;
                }

                _enableRaisingEvents = value;
                if (value)
                {
                    RasConnection.HungUp += OnHungUp;
                }
                else
                {
                    RasConnection.HungUp -= OnHungUp;
                }
            }
        }

        public void Dispose()
        {
            EnableRaisingEvents = false;
        }

        private void OnHungUp(RasConnection connection)
        {
            Disconnected?.Invoke(this, new RasConnectionEventArgs(connection));
        }
    }
}

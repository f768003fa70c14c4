// Stand-in for DotRas.RasDialer, StateChangedEventArgs and DialCompletedEventArgs
// (DotRas.for.Win7 1.3.0): dials a phone book entry. Without a VPN engine it resolves the entry's
// server name; a name that resolves gives an active connection, one that does not fails with
// the error Windows RAS reports for it (868).
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace DotRas
{
    public sealed class RasDialer : IDisposable
    {
        private const int ErrorCannotFindPhoneBookEntry = 623;
        private const int ErrorServerNameNotResolved = 868;

        private readonly object _lock = new object();
        private CancellationTokenSource _dialCancellation;

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        public string EntryName { get; set; }

        public string PhoneBookPath { get; set; }

        /// <summary>
        /// The dialing in this stub never reads these credentials, and its Authenticate and
        /// Authenticated states are reported without checking them, unlike DotRas, which passes
        /// them to Windows RAS for the server to check.
        /// </summary>
        public NetworkCredential Credentials { get; set; }

        public void DialAsync()
        {
            var entry = RasPhoneBook.Find(PhoneBookPath, EntryName)
                        ?? throw new RasException(ErrorCannotFindPhoneBookEntry, "The system could not find the phone book entry for this connection.");

            CancellationTokenSource cancellation;
            lock (_lock)
            {
                if (_dialCancellation != null)
                {
                    throw new InvalidOperationException("The dialer is already dialing.");
                }

                _dialCancellation = cancellation = new CancellationTokenSource();
            }

            Task.Run(() => Dial(entry, cancellation.Token));
        }

        public void DialAsyncCancel()
        {
            lock (_lock)
            {
                _dialCancellation?.Cancel();
            }
        }

        public void Dispose()
        {
            DialAsyncCancel();
        }

        private async Task Dial(RasEntry entry, CancellationToken cancellation)
        {
            try
            {
                // These five states come in a fixed order from the stub itself, unlike DotRas,
                // which raises StateChanged for each state that Windows RAS reports during the
                // dial.
                OnStateChanged(RasConnectionState.OpenPort);
                OnStateChanged(RasConnectionState.ConnectDevice);

                IPAddress[] serverAddresses;
                try
                {
                    serverAddresses = await Dns.GetHostAddressesAsync(entry.PhoneNumber ?? "");
                }
                catch (Exception e) when (e is SocketException || e is ArgumentException)
                {
                    serverAddresses = new IPAddress[0];
                }

                if (serverAddresses.Length == 0)
                {
                    Complete(new RasException(ErrorServerNameNotResolved,
                        "The remote connection was not made because the name of the remote access server did not resolve."), false);
                    return;
                }

                OnStateChanged(RasConnectionState.Authenticate);
                OnStateChanged(RasConnectionState.Authenticated);
                bool cancelled;
                lock (_lock)
                {
                    cancelled = cancellation.IsCancellationRequested;
                    if (!cancelled)
                    {
                        RasConnection.Add(entry.Name);
                    }
                }

                if (cancelled)
                {
                    // Complete reports the cancellation.
                    Complete(null, false);
                    return;
                }

                OnStateChanged(RasConnectionState.Connected);
                Complete(null, true);
            }
            catch (Exception e)
            {
                Complete(e, false);
            }
        }

        private void Complete(Exception error, bool connected)
        {
            bool cancelled;
            lock (_lock)
            {
                cancelled = _dialCancellation?.IsCancellationRequested == true && !connected;
                _dialCancellation = null;
            }

            OnDialCompleted(new DialCompletedEventArgs(cancelled ? null : error, cancelled, connected));
        }

        private void OnStateChanged(RasConnectionState state)
        {
            StateChanged?.Invoke(this, new StateChangedEventArgs(state));
        }

        private void OnDialCompleted(DialCompletedEventArgs args)
        {
            DialCompleted?.Invoke(this, args);
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(RasConnectionState state)
        {
            State = state;
        }

        public RasConnectionState State { get; }
    }

    public class DialCompletedEventArgs : AsyncCompletedEventArgs
    {
        public DialCompletedEventArgs(Exception error, bool cancelled, bool connected)
            : base(error, cancelled, null)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }
}

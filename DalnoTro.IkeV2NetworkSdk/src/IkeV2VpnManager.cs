/*
 * Manages one named Windows RAS IKEv2 VPN entry: it writes the phone book entry and IPsec
 * settings, checks the server certificate, dials, retries some dial failures, and reports state
 * and errors as events. Connect and Disconnect run in order through a task queue, and
 * GetCurrentConnection and DeleteConnection wait for the last queued task before they touch RAS.
 * Callbacks from the dialer, the connection watcher and the timer all pass through
 * InvokeVpnStateChanged, which records the last notified state and adds the event arguments to a
 * blocking collection. A background loop started in the constructor drains that collection and
 * raises ErrorOccured and VpnStateChanged off the callers' threads. The timer is armed on network
 * address changes and emits a correction when the live RAS state differs from the last notified
 * one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using DotRas;

namespace DalnoTro.IkeV2NetworkSdk
{
	/// <summary>
	/// T is the tag carried by each connection config and echoed back in every event, so callers
	/// can tell which connection an event belongs to.
	/// </summary>
	public class IkeV2VpnManager<T>
		where T : class, IEquatable<T>
	{
		/// <summary>
		/// For a single failure, this is raised just before the matching Disconnected state event,
		/// because both come from one queued item.
		/// </summary>
		public event EventHandler<(IkeV2ErrorType error, int? rasErrorCode, string message, Option<T> Tag)> ErrorOccured;
		public event EventHandler<(IkeV2State connectionState, Option<T> tag)> VpnStateChanged;

		private readonly WinProcess _winProcess = new WinProcess();
		/// <summary>
		/// IpSecConfig gets its own WinProcess instance rather than sharing _winProcess, which only
		/// runs the netsh DNS removals.
		/// </summary>
		private readonly IpSecConfig _ipSecConfig = new IpSecConfig(new WinProcess());

		private readonly RasPhoneBook _phoneBook = new RasPhoneBook();
		private readonly string _entryName;
		private readonly string _phoneBookPath = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.AllUsers);
		private readonly RasConnectionWatcher _rasConnectionWatcher = new RasConnectionWatcher();

		/// <summary>
		/// Each retry policy retries only the exception types listed in its RetryOn, with a fixed
		/// sleep between attempts.
		/// </summary>
		private readonly Retry _openPhoneBookRetry;
		private readonly Retry _upsertPhoneBookEntryRetry;
		private readonly Retry _getActiveRasConRetry;
		private readonly Retry _delPhoneBookEntryRetry;
		private readonly Retry _getNetworkInterfacesRetry;

		/// <summary>
		/// Upper bound for dial retries; it is compared against _retryCount in TryToRetryDial.
		/// </summary>
		private readonly int _timesToRetry;
		private readonly Action<string, Exception> _logErrorAction;

		/// <summary>
		/// Serializes enqueueing and state queries; the lock is reentrant, so CheckVpnState can
		/// call GetCurrentConnection while already holding it.
		/// </summary>
		private readonly object _lockObject = new object();
		/// <summary>
		/// Created with no due time, so it stays idle until OnNetworkChanged arms it.
		/// </summary>
		private readonly Timer _checkVpnStateTimer;
		private readonly TaskQueue _taskQueue = new TaskQueue();
		/// <summary>
		/// Each item carries an optional error and an optional state, so a failure and its
		/// Disconnected state are delivered in that order by one consumer.
		/// </summary>
		private readonly
			BlockingCollection<((IkeV2ErrorType error, int? rasErrorCode, string message, Option<T> tag)? errorArgs,
				(IkeV2State connectionState, Option<T> tag)? stateArgs)> _blockingEventsCollections =
				new BlockingCollection<((IkeV2ErrorType error, int? rasErrorCode, string message, Option<T> tag)? errorArgs, (IkeV2State connectionState, Option<T> tag)? stateArgs)
				>();

		private RasDialer _dialer;

		/// <summary>
		/// Set when an event is enqueued, not when it is delivered; CheckVpnState uses it to detect
		/// drift.
		/// </summary>
		private IkeV2State.State _lastNotifiedState;
		/// <summary>
		/// Once true, the phone book is never opened again by this instance.
		/// </summary>
		private bool _isPhoneBookOpened;
		/// <summary>
		/// Reset by each Connect and raised by each failed dial in TryToRetryDial.
		/// </summary>
		private int _retryCount;
		private IkeV2VpnConnectionConfig<T> _lastConnectionConfig;
		/// <summary>
		/// ReDial and CheckVpnState skip their work while this task is unfinished, so they do not
		/// race with a pending connect or disconnect.
		/// </summary>
		private Task _lastQueuedTask;
		private X509Certificate2 _cachedCertificate;

		public IkeV2VpnManager(string entryName, int timesToRetry, Action<string, Exception> logErrorAction = null)
		{
			_entryName = entryName;
			_timesToRetry = timesToRetry;
			// A null logger becomes a no-op, so every later log call can invoke it
			// unconditionally.
			_logErrorAction = logErrorAction ?? ((s, ex) => { });

			_openPhoneBookRetry = new Retry()
				.SetNumOfRetries(10)
				.SetSleepInBetween(TimeSpan.FromMilliseconds(100))
				.WithLog(_logErrorAction)
				.RetryOn(ex => ex is RasException);

			_upsertPhoneBookEntryRetry = new Retry()
				.SetNumOfRetries(10)
				.SetSleepInBetween(TimeSpan.FromMilliseconds(100))
				.WithLog(_logErrorAction)
				.RetryOn(ex => ex is RasException);

			_getActiveRasConRetry = new Retry()
				.SetNumOfRetries(10)
				.SetSleepInBetween(TimeSpan.FromMilliseconds(100))
				.WithLog(_logErrorAction)
				.RetryOn(ex => ex is RasException || ex is InvalidHandleException);

			_delPhoneBookEntryRetry = new Retry()
				.SetNumOfRetries(5)
				.SetSleepInBetween(TimeSpan.FromMilliseconds(100))
				.WithLog(_logErrorAction)
				.RetryOn(ex => ex is RasException || ex is ArgumentException);

			_getNetworkInterfacesRetry = new Retry()
				.SetNumOfRetries(20)
				.SetSleepInBetween(TimeSpan.FromMilliseconds(200))
				.WithLog(_logErrorAction)
				.RetryOn(ex => ex is NetworkInformationException);

			// The constructor overload without a due time leaves the timer dormant.
			_checkVpnStateTimer = new Timer(CheckVpnState);
			SubscribeEvents();

			// The consumer loop ends only once the collection is marked complete for adding.
			Task.Run(ConsumeEventCollection);
		}

		public void Connect(IkeV2VpnConnectionConfig<T> connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			lock (_lockObject)
			{
				// Runs on the queue, so a Connect issued after a Disconnect (or the reverse) runs
				// strictly after it.
				_lastQueuedTask = _taskQueue.Enqueue(async cancelToken =>
				{
					try
					{
						// Any existing connection is dropped before the new entry is written and
						// dialed.
						DisconnectInternal();
						// Certificate check and entry preparation run concurrently; a failure in
						// either stops the dial via the catch.
						await Task.WhenAll(
							ValidateCert(connection.HostName, cancelToken),
							PrepareRasEntry(connection, cancelToken)
						);

						// Stops before dialing when the queue has cancelled this work.
						if (cancelToken.IsCancellationRequested)
						{
							return;
						}

						_retryCount = 0;
						// Recorded before dialing so that dialer callbacks tag their events with
						// this connection's tag.
						_lastConnectionConfig = connection;
						// Returns at once; the outcome arrives through OnStateChange and
						// OnDialComplete.
						DialAsync(connection.Username, connection.Password);
					}
					catch (Exception e)
					{
						// A failed connect is reported as an error plus Disconnected, then any
						// partial connection is hung up.
						HandleException(e, connection.Tag);
						DisconnectInternal();
					}
				});
			}
		}

		public void Disconnect()
		{
			lock (_lockObject)
			{
				// SyncTask.Run wraps the synchronous hang-up so it can sit in the same queue as
				// connects.
				_lastQueuedTask = _taskQueue.Enqueue(_ => SyncTask.Run(DisconnectInternal));
			}
		}

		public (IkeV2State vpnState, Option<T> connectionConfigTag) GetCurrentConnection()
		{
			lock (_lockObject)
			{
				// Blocks until pending connect or disconnect work finishes, so the state read
				// below reflects it.
				_lastQueuedTask?.Wait();

				var rasConnectionState = GetActiveRasConnectionState();
				var tag = _lastConnectionConfig?.Tag;
				if (rasConnectionState == null)
				{
					return (new IkeV2State(IkeV2State.State.Disconnected), tag);
				}

				// A live RAS connection with no recorded config cannot be tagged, so it is hung up
				// and reported as Disconnected.
				if (tag == null)
				{
					DisconnectInternal();
					return (new IkeV2State(IkeV2State.State.Disconnected), default(T));
				}


				// Example: RAS state Authenticating maps to Connecting, with "Authenticating" kept
				// as the internal state name.
				return (Map(rasConnectionState.Value), tag);
			}
		}

		public void DeleteConnection()
		{
			lock (_lockObject)
			{
				_lastQueuedTask?.Wait();

				DisconnectInternal();
				// Cleared so later watcher or dial events carry no tag.
				_lastConnectionConfig = null;
				OpenPhoneBook(CancellationToken.None);

				// Removal failures are retried and then ignored, so deleting a missing or locked
				// entry does not throw.
				_delPhoneBookEntryRetry.IgnoreIfAllFail(() =>
				{
					if (_phoneBook.Entries.Contains(_entryName))
					{
						_phoneBook.Entries.Remove(_entryName);
					}
				});
			}
		}

		private void SubscribeEvents()
		{
			_rasConnectionWatcher.Disconnected += OnWatcherDisconnected;
			_rasConnectionWatcher.Error += OnWatcherError;
			_rasConnectionWatcher.EnableRaisingEvents = true;

			NetworkChange.NetworkAddressChanged += OnNetworkChanged;
		}

		private void CheckVpnState(object state)
		{
			lock (_lockObject)
			{
				if (_lastQueuedTask?.IsCompleted == false)
				{
					return;
				}

				// Re-entering _lockObject here works because Monitor locks are reentrant.
				var currentConnection = GetCurrentConnection();
				// Equal states mean listeners are already up to date, so nothing is emitted.
				if (currentConnection.vpnState.ConnectionState == _lastNotifiedState)
				{
					return;
				}

				_logErrorAction.Invoke(
					$"Checking thread got unexpected Vpn state '{currentConnection.vpnState.ConnectionState}', last notified state was '{_lastNotifiedState}', notifying",
					null);
				InvokeVpnStateChanged(currentConnection);
			}
		}

		private void InvokeVpnStateChanged((IkeV2State vpnState, Option<T> tag) currentConnection, (IkeV2ErrorType, int?, string, Option<T>)? errorArgs = null)
		{
			// Updated before enqueueing, so CheckVpnState compares against what listeners are
			// about to receive.
			_lastNotifiedState = currentConnection.vpnState.ConnectionState;
			_blockingEventsCollections.Add((errorArgs, currentConnection));
		}

		private void OnWatcherDisconnected(object sender, RasConnectionEventArgs args)
		{
			InvokeVpnStateChanged((new IkeV2State(IkeV2State.State.Disconnected), _lastConnectionConfig?.Tag));
		}

		private void OnWatcherError(object sender, ErrorEventArgs args)
		{
			var e = args.GetException();
			HandleException(e, _lastConnectionConfig?.Tag);
		}

		private void HandleException(Exception ex, T tag, [CallerMemberName] string methodForLogging = null)
		{
			var codeNullable = (ex as RasException)?.ErrorCode;

			_logErrorAction.Invoke($"Exception while connecting from {methodForLogging}" +
			                       $" with IKEv2 ({(codeNullable != null ? $"RasErrorCode = {codeNullable.Value}" : "not a RasException")})",
				ex);

			// The innermost message is sent to listeners; for the wrapped exception in
			// ValidateCert, that is the TaskCanceledException's message.
			var innermostException = ex;
			while (innermostException.InnerException != null)
			{
				innermostException = innermostException.InnerException;
			}

			InvokeVpnStateChanged(
				(new IkeV2State(IkeV2State.State.Disconnected), tag),
				(Map(ex), codeNullable, innermostException.Message, tag));
		}


		private void OnNetworkChanged(object sender, EventArgs e)
		{
			// First check comes 5 seconds after a change, then every minute; further changes push
			// the first check back by re-arming.
			_checkVpnStateTimer.Change(TimeSpan.FromSeconds(5), TimeSpan.FromMinutes(1));
		}

		private void ConsumeEventCollection()
		{
			while (!_blockingEventsCollections.IsCompleted)
			{
				try
				{
					// Take blocks until an item arrives; listener exceptions are logged and the
					// loop keeps going.
					var (errorArgs, stateArgs) = _blockingEventsCollections.Take();

					if (errorArgs != null)
					{
						ErrorOccured?.Invoke(this, errorArgs.Value);
					}

					stateArgs = FixStateWithoutTag(stateArgs);
					if (stateArgs != null)
					{
						VpnStateChanged?.Invoke(this, stateArgs.Value);
					}
				}
				catch (Exception e)
				{
					_logErrorAction.Invoke($"Exception while invoking {nameof(ErrorOccured)} or {nameof(VpnStateChanged)} event", e);
				}
			}
		}

		/// <summary>
		/// Drops non-Disconnected states that have no tag, since listeners could not attribute
		/// them; Disconnected always passes.
		/// </summary>
		private (IkeV2State connectionState, Option<T> tag)? FixStateWithoutTag(
			(IkeV2State connectionState, Option<T> tag)? stateArgs)
		{
			if (stateArgs == null)
			{
				return null;
			}

			if (stateArgs.Value.tag.HasValue || stateArgs.Value.connectionState.ConnectionState == IkeV2State.State.Disconnected)
			{
				return stateArgs;
			}

			_logErrorAction.Invoke(
				$"Got {stateArgs.Value.connectionState.ConnectionState} ({stateArgs.Value.connectionState.InternalStateName})" +
				" state, but _currentConnectionConfig was null, ignoring event.", null);
			return null;
		}

		private void DisconnectInternal()
		{
			_dialer?.DialAsyncCancel();
			// Hangs up every active RAS connection, not only the one for this entry.
			foreach (var rasConnection in RasConnection.GetActiveConnections())
			{
				rasConnection.HangUp();
			}
		}

		private async Task PrepareRasEntry(IkeV2VpnConnectionConfig<T> connection, CancellationToken cancelToken)
		{
			if (cancelToken.IsCancellationRequested)
			{
				return;
			}

			var ikeV2Device = RasDevice.Create("WAN Miniport (IKEv2)", RasDeviceType.Vpn);
			// A cancelled open returns without setting the opened flag, so the next call tries
			// again.
			OpenPhoneBook(cancelToken);

			if (cancelToken.IsCancellationRequested)
			{
				return;
			}

			await _upsertPhoneBookEntryRetry.ThrowIfAllFail(async () =>
			{
				if (cancelToken.IsCancellationRequested)
				{
					return;
				}

				await UpsertPhoneBookEntry(ikeV2Device, connection);
			});
		}

		private void OpenPhoneBook(CancellationToken cancellationToken)
		{
			if (_isPhoneBookOpened)
			{
				return;
			}

			_openPhoneBookRetry.ThrowIfAllFail(() =>
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				_phoneBook.Open(_phoneBookPath);
				_isPhoneBookOpened = true;
			});
		}

		private async Task UpsertPhoneBookEntry(RasDevice ikeV2Device, IkeV2VpnConnectionConfig<T> connection)
		{
			// An existing entry is updated in place; IPsec settings are added only when the entry
			// is first created.
			if (_phoneBook.Entries.Contains(_entryName))
			{
				var entry = _phoneBook.Entries[_entryName];
				UpdateRasEntryProperties(entry, ikeV2Device, connection);
				entry.Update();
				return;
			}

			var newEntry = RasEntry.CreateVpnEntry(_entryName, connection.HostName, RasVpnStrategy.IkeV2Only, ikeV2Device);
			UpdateRasEntryProperties(newEntry, ikeV2Device, connection);
			_phoneBook.Entries.Add(newEntry);
			await _ipSecConfig.AddIpSecConfigurations(_entryName, _logErrorAction);
		}

		/// <summary>
		/// Applied on both the update and create paths, so an existing entry ends up with the same
		/// settings as a new one.
		/// </summary>
		private void UpdateRasEntryProperties(RasEntry entry, RasDevice ikeV2Device,
			IkeV2VpnConnectionConfig<T> connection)
		{
			entry.Device = ikeV2Device;
			entry.EntryType = RasEntryType.Vpn;
			entry.VpnStrategy = RasVpnStrategy.IkeV2Only;
			entry.FramingProtocol = RasFramingProtocol.Ppp;
			entry.EncryptionType = RasEncryptionType.RequireMax;
			// IPv6 is turned off on the entry, including the remote default gateway.
			entry.NetworkProtocols.IPv6 = false;
			entry.Options.IPv6RemoteDefaultGateway = false;
			entry.PhoneNumber = connection.HostName;
			entry.DnsAddress = connection.DnsHost;
			entry.DnsAddressAlt = connection.AlternativeDnsHost;
		}

		private async Task ValidateCert(string hostname, CancellationToken cancellationToken)
		{
			using (var certHandler = new HttpClientHandler())
			using (var http = new HttpClient(certHandler) { Timeout = TimeSpan.FromSeconds(7) })
			{
				certHandler.ServerCertificateCustomValidationCallback += ValidateCertCallback;
				// A non-success status throws; a timeout after 7 seconds surfaces as
				// TaskCanceledException and is wrapped, unless the caller cancelled, in which case
				// any error is logged and swallowed.
				try
				{
					(await http.GetAsync($"https://{hostname}:4443/cert", cancellationToken)).EnsureSuccessStatusCode();
				}
				catch (Exception e) when (cancellationToken.IsCancellationRequested)
				{
					_logErrorAction.Invoke("Caught exception while checking server, but connection was cancelled anyway, so ignoring", e);
				}
				catch (TaskCanceledException e)
				{
					throw new Exception("Couldn't reach the server", e);
				}
			}
		}

		private bool ValidateCertCallback(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain,
			SslPolicyErrors policyErrors)
		{
			// A certificate for another host name is refused whatever its chain; the chain status
			// does not report the name, only the policy errors do.
			if ((policyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
			{
				return false;
			}

			// An empty status means the chain built cleanly, but its root must still be the
			// bundled certificate.
			if (chain.ChainStatus.Length == 0)
			{
				return VerifyChain(chain);
			}

			// Any status other than UntrustedRoot (expired, revoked and so on)
			// rejects the server outright. Only a chain whose sole problem is an unknown root is
			// retried after installing the bundled root.
			var failsOtherThanUntrustedRoot = chain.ChainStatus.Any(s => s.Status != X509ChainStatusFlags.UntrustedRoot);
			if (failsOtherThanUntrustedRoot)
			{
				return false;
			}

			// Installs the bundled root in the machine store, then rebuilds the chain with the
			// same policy.
			InstallCertificate();

			using (var newChain = new X509Chain { ChainPolicy = chain.ChainPolicy })
			{
				// Accepts only if the rebuild succeeds, reports no problems and ends at the
				// bundled root.
				return newChain.Build(certificate) && newChain.ChainStatus.Length == 0 && VerifyChain(newChain);
			}
		}

		private bool VerifyChain(X509Chain chain)
		{
			// The last chain element is the root; an empty chain yields false.
			return chain.ChainElements.OfType<X509ChainElement>().LastOrDefault()?.Certificate.Equals(GetCertificate()) ?? false;
		}

		private void DialAsync(string connectionUsername, string connectionPassword)
		{
			// The old dialer is unsubscribed and disposed so its callbacks cannot fire alongside
			// the new one.
			if (_dialer != null)
			{
				_dialer.DialCompleted -= OnDialComplete;
				_dialer.StateChanged -= OnStateChange;
				_dialer.Dispose();
			}

			_dialer = new RasDialer
			{
				EntryName = _entryName,
				PhoneBookPath = _phoneBookPath,
				Credentials = new NetworkCredential(connectionUsername, connectionPassword)
			};
			_dialer.DialCompleted += OnDialComplete;
			_dialer.StateChanged += OnStateChange;
			_dialer.DialAsync();
		}

		private void OnDialComplete(object sender, DialCompletedEventArgs e)
		{
			// Success is already reported through OnStateChange, so nothing is emitted here.
			if (e.Connected)
			{
				return;
			}

			if (e.Error != null)
			{
				TryToRetryDial(e.Error);
				return;
			}

			// No error and no connection (for example a cancelled dial) is reported as a plain
			// Disconnected.
			InvokeVpnStateChanged((new IkeV2State(IkeV2State.State.Disconnected), _lastConnectionConfig?.Tag));
		}

		private async void TryToRetryDial(Exception e)
		{
			// A missing-certificate error installs the certificate and redials without consuming a
			// retry, because the short-circuit skips the increment.
			var isCertMissing = Map(e) == IkeV2ErrorType.CertificateMissingInSystem;

			// Example: with _timesToRetry 3, the first and second failures (count 1 and 2) redial,
			// and the third (count 3) is reported.
			if (!isCertMissing &&
			    (++_retryCount >= _timesToRetry ||
			     !IsReconnectPossible(e)))
			{
				HandleException(e, _lastConnectionConfig?.Tag);
				return;
			}

			try
			{
				if (isCertMissing)
				{
					InstallCertificate();
				}

				await ReDial(e);
			}
			catch (Exception eCert) when (eCert is IOException || eCert is SecurityException || eCert is CryptographicException)
			{
				_logErrorAction.Invoke($"{nameof(TryToRetryDial)}: exception, while installing certificate", eCert);
				HandleException(e, _lastConnectionConfig?.Tag);
			}
		}

		private void InstallCertificate()
		{
			// Writing to the LocalMachine Root store needs write access there; a failure throws to
			// TryToRetryDial's filter or to the certificate check.
			var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);
			store.Add(GetCertificate());
			store.Close();
		}

		private X509Certificate2 GetCertificate()
		{
			if (_cachedCertificate != null)
			{
				return _cachedCertificate;
			}

			// Loaded once from an embedded resource next to this type, then served from
			// _cachedCertificate.
			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType(), "DalnoTroCA.der"))
			{
				var bytes = new byte[stream.Length];
				stream.Read(bytes, 0, bytes.Length);
				return _cachedCertificate = new X509Certificate2(bytes);
			}
		}

		private async Task ReDial(Exception e)
		{
			_logErrorAction.Invoke(
				$"{nameof(TryToRetryDial)}: IKEv2 connection Exception ({(e as RasException)?.ErrorCode}), will retry for the {_retryCount} time after 200ms",
				e);

			// Snapshot used after the delay to detect whether a newer Connect replaced the config.
			var connectionConfig = _lastConnectionConfig;
			if (connectionConfig == null)
			{
				return;
			}

			await Task.Delay(200);
			lock (_lockObject)
			{
				// Gives up when another connect or disconnect has started, so a stale retry cannot
				// redial over newer work.
				if (connectionConfig != _lastConnectionConfig || _lastQueuedTask?.IsCompleted == false)
				{
					return;
				}

				try
				{
					// Reuses the existing dialer with its entry and credentials.
					_dialer.DialAsync();
				}
				catch (Exception exception)
				{
					HandleException(exception, connectionConfig.Tag);
					DisconnectInternal();
				}
			}
		}

		private async void OnStateChange(object sender, StateChangedEventArgs e)
		{
			// Every RAS state change is forwarded; intermediate states become Connecting.
			InvokeVpnStateChanged((Map(e.State), _lastConnectionConfig?.Tag));

			if (e.State == RasConnectionState.Connected)
			{
				await HandleCustomDns();
			}
		}

		private async Task HandleCustomDns()
		{
			var networkInterfaceDnsAddresses = await GetEntryNetworkInterfaceDnsList();
			if (!networkInterfaceDnsAddresses.Any())
			{
				return;
			}

			var customDnsAddresses = GetCustomDnsList();
			// With no custom DNS on the entry, the interface's servers are left untouched.
			if (!customDnsAddresses.Any())
			{
				return;
			}

			var ipAddressesToRemove = networkInterfaceDnsAddresses.Where(ip => !customDnsAddresses.Contains(ip));
			foreach (var ip in ipAddressesToRemove)
			{
				await RemoveDnsEntry(ip);
			}
		}

		private async Task<List<IPAddress>> GetEntryNetworkInterfaceDnsList()
		{
			try
			{
				// The VPN interface is matched by a name equal to the entry name, and only while
				// it is Up.
				var networkInterface = (await GetAllNetworkInterfaces())
					.FirstOrDefault(x => x.Name == _entryName && x.OperationalStatus == OperationalStatus.Up);
				return networkInterface?.GetIPProperties().DnsAddresses.ToList() ?? new List<IPAddress>();
			}
			catch (NetworkInformationException e)
			{
				_logErrorAction.Invoke("Error on getting DnsAddresses", e);
			}

			return new List<IPAddress>();
		}

		private List<IPAddress> GetCustomDnsList()
		{
			lock (_lockObject)
			{
				if (!_phoneBook.Entries.Contains(_entryName))
				{
					return new List<IPAddress>();
				}

				var entry = _phoneBook.Entries[_entryName];
				// IPAddress.Any marks an unset DNS slot and is excluded.
				return new[] { entry.DnsAddress, entry.DnsAddressAlt }.Where(ip => !ip.Equals(IPAddress.Any)).ToList();
			}
		}

		private async Task RemoveDnsEntry(IPAddress ip)
		{
			// The process output is discarded; errors go to the logger.
			await _winProcess.RunProcess("netsh", $"dnsclient delete dnsserver \"{_entryName}\" {ip}", output => { }, _logErrorAction);
		}

		private async Task<NetworkInterface[]> GetAllNetworkInterfaces()
		{
			// Runs on the thread pool and returns an empty array once retries are exhausted.
			return await Task.Run(() => _getNetworkInterfacesRetry.FallbackIfAllFail(NetworkInterface.GetAllNetworkInterfaces, new NetworkInterface[0]));
		}

		/// <summary>
		/// Returns the state of the first active connection for this entry, or null when none
		/// exists.
		/// </summary>
		private RasConnectionState? GetActiveRasConnectionState()
		{
			return _getActiveRasConRetry.ThrowIfAllFail(() => RasConnection
				.GetActiveConnections()
				.FirstOrDefault(x => x.EntryName == _entryName)
				?.GetConnectionStatus()
				.ConnectionState);
		}

		private static IkeV2State Map(RasConnectionState state)
		{
			switch (state)
			{
				case RasConnectionState.Connected:
					return new IkeV2State(IkeV2State.State.Connected);
				case RasConnectionState.Disconnected:
					return new IkeV2State(IkeV2State.State.Disconnected);
				default:
					return new IkeV2State(IkeV2State.State.Connecting, state.ToString());
			}
		}

		private static IkeV2ErrorType Map(Exception e)
		{
			// Exceptions that are not RasException map to Other.
			switch ((e as RasException)?.ErrorCode)
			{
				case unchecked((int) 0x80420112):
					return IkeV2ErrorType.AuthenticationError;
				case 13801:
					return IkeV2ErrorType.CertificateMissingInSystem;
				default:
					return IkeV2ErrorType.Other;
			}
		}

		private static bool IsReconnectPossible(Exception e)
		{
			// Only a RasException with one of these error codes is retried; any other exception is
			// reported at once.
			return e is RasException rasException &&
			       (rasException.ErrorCode == 31 ||
			        rasException.ErrorCode == 628 ||
			        rasException.ErrorCode == 633 ||
			        rasException.ErrorCode == 809 ||
			        rasException.ErrorCode == 868 ||
			        rasException.ErrorCode == 1168 ||
			        rasException.ErrorCode == 1722 ||
			        rasException.ErrorCode == 13849);
		}
	}
}

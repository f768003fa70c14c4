/*
 * Decorates another IManagementStream with connection retries and write pacing. Connect runs the
 * inner connect through a Retry set to NumberOfConnectionRetries with 400 ms pauses on
 * SocketException. It registers portGenerator.Next as the final-error handler and a cancellation
 * check as the per-error handler. WriteLine keeps consecutive writes apart, while reads and
 * disconnects pass straight through.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace DalnoTro.OpenVPNNetworkSdk.Internal.Management
{
    internal sealed class ResilientTcpManagementClient : IManagementStream
    {
        private DateTime _lastMessageWriteTime = DateTime.Now;
        private const int NumberOfConnectionRetries = 7;
        private readonly IManagementStream _decorated;
        private readonly Retry _connectRetry;

        public ResilientTcpManagementClient(IManagementStream managementStream, Action<string>? logAction)
        {
            _decorated = managementStream;
            _connectRetry = new Retry()
                .SetNumOfRetries(NumberOfConnectionRetries)
                .SetSleepInBetween(TimeSpan.FromMilliseconds(400))
                .RetryOn(ex => ex is SocketException);
            if (logAction != null)
                _connectRetry = _connectRetry.WithLog(
                    (str, e) => logAction($"{str}: {e}"));
        }

        public async Task Connect(string host, ManagementPortGenerator portGenerator, CancellationToken cancellationToken)
        {
            _connectRetry.OnFinalError(portGenerator.Next);
            _connectRetry.OnError(cancellationToken.ThrowIfCancellationRequested);
            await _connectRetry.ThrowIfAllFail(() => _decorated.Connect(host, portGenerator, cancellationToken));
        }

        public async Task WriteLine(string message)
        {
            // Example: a write 3 ms after the previous one first waits 10 ms, while one 15 ms
            // later goes out at once. The first write is measured from construction time.
            if ((DateTime.Now - _lastMessageWriteTime).TotalMilliseconds < 10)
                await Task.Delay(10);
            _lastMessageWriteTime = DateTime.Now;
            await _decorated.WriteLine(message);
        }

        public Task<string?> ReadLine(CancellationToken cancellationToken)
            => _decorated.ReadLine(cancellationToken);

        public void Disconnect() => _decorated.Disconnect();
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoTro.OpenVPNNetworkSdk.Internal.Management
{
    /// <summary>
    /// Wraps the OpenVPN management socket as a line-based channel. Lines left over from one socket
    /// read are kept in _messagesQueue and returned before the socket is read again; the text after
    /// the last line break is kept in _partialLine until the rest of its line arrives.
    /// </summary>
    internal class TcpManagementClient : IManagementStream
    {
        private readonly Func<TcpClient> _tcpClientFactory;
        private StreamWriter _streamWriter;
        private TcpClient _tcpClient;
        private NetworkStream _stream;

        private readonly Queue<string> _messagesQueue = new Queue<string>();
        private string _partialLine = "";

        public TcpManagementClient()
        {
            _tcpClientFactory = () => new TcpClient();
        }

        public async Task Connect(string host, ManagementPortGenerator portGenerator, CancellationToken cancellationToken)
        {
            // A client left by a failed attempt is closed before the retry replaces it.
            _tcpClient?.Close();
            _tcpClient = _tcpClientFactory();
            await _tcpClient.ConnectAsync(host, portGenerator.CurrentPort);
            // Cancellation is checked only after the connect finishes, so the token cannot
            // interrupt a pending connect.
            cancellationToken.ThrowIfCancellationRequested();
            _stream = _tcpClient.GetStream();
            // AutoFlush sends each command as soon as it is written.
            _streamWriter = new StreamWriter(_stream) {AutoFlush = true};
        }

        public async Task WriteLine(string message)
        {
            var task = _streamWriter?.WriteLineAsync(message);

            if (task == null)
            {
                throw new InvalidOperationException($"{nameof(_streamWriter)} is null");
            }

            await task;
        }

        public async Task<string> ReadLine(CancellationToken cancellationToken = default)
        {
            // Queued lines come first so replies stay in arrival order.
            if (_messagesQueue.Count > 0) return _messagesQueue.Dequeue();

            var message = await Read(cancellationToken);

            // A closed socket gives zero bytes, which ends the read with an empty string, so this
            // returns null.
            if (string.IsNullOrEmpty(message)) return null;

            var lines = (_partialLine + message).Split(new[] {Environment.NewLine}, StringSplitOptions.None);

            // Only text followed by a line break is a whole line, but for the management password
            // prompt, which OpenVPN ends with none. Other text waits for the rest of its line;
            // empty lines are dropped.
            _partialLine = lines.Last().StartsWith(ManagementInterfaceDriver.PasswordPrompt) ? "" : lines.Last();
            foreach (var line in lines.Take(_partialLine.Length == 0 ? lines.Length : lines.Length - 1).Where(line => line.Length > 0))
                _messagesQueue.Enqueue(line);

            return _messagesQueue.Count > 0 ? _messagesQueue.Dequeue() : await ReadLine(cancellationToken);
        }

        public void Disconnect()
        {
            _streamWriter?.Dispose();
            _stream?.Dispose();
            _tcpClient?.Close();

            _tcpClient = null;
            _streamWriter = null;
            _stream = null;

            // Without this, lines read on an earlier connection would be returned after
            // reconnecting.
            _messagesQueue.Clear();
            _partialLine = "";
        }

        private async Task<string> Read(CancellationToken cancellationToken)
        {
            if (_stream == null) throw new IOException("Could not read from OpenVPN process stream");

            var result = new StringBuilder();
            const int bufferSize = 1024;
            var data = new byte[bufferSize];

            int bytesCount;
            do
            {
                bytesCount = await _stream.ReadAsync(data, 0, data.Length, cancellationToken);
                result.Append(Encoding.ASCII.GetString(data, 0, bytesCount));
            } while (bytesCount == bufferSize);

            return result.ToString();
        }
    }
}

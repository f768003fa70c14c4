// Stand-in for MQTTnet 3.0.16's MQTT client: a small MQTT 3.1.1 client over TCP, with TLS when the
// options ask for it, doing what LorbeRel.Teams.Infrastructure's MqttNotificationsService needs:
// connect, subscribe, publish and receive at QoS 0 and 1, keep-alive pings, disconnect.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Diagnostics;
using MQTTnet.Exceptions;

namespace MQTTnet.Client
{
    internal sealed class MqttClient : IMqttClient
    {
        private const string LogSource = nameof(MqttClient);

        // Packet types, the upper four bits of a packet's first byte.
        private const int Connect = 1;
        private const int ConnAck = 2;
        private const int Publish = 3;
        private const int PubAck = 4;
        private const int Subscribe = 8;
        private const int SubAck = 9;
        private const int PingReq = 12;
        private const int PingResp = 13;
        private const int Disconnect = 14;

        /// <summary>
        /// Fixed at ten seconds for the handshake, each acknowledged request and each keep-alive
        /// ping. MQTTnet 3 takes this timeout from the client options (CommunicationTimeout).
        /// </summary>
        private static readonly TimeSpan CommunicationTimeout = TimeSpan.FromSeconds(10);

        private readonly object _sync = new object();
        private Action<MqttApplicationMessageReceivedEventArgs> _receivedHandler;
        private Func<MqttClientConnectedEventArgs, Task> _connectedHandler;
        private Action<MqttClientDisconnectedEventArgs> _disconnectedHandler;
        private Connection _connection;
        private int _lastPacketId;

        public bool IsConnected
        {
            get
            {
                lock (_sync)
                {
                    return _connection != null && _connection.IsOpen;
                }
            }
        }

        public void UseApplicationMessageReceivedHandler(Action<MqttApplicationMessageReceivedEventArgs> handler)
        {
            _receivedHandler = handler;
        }

        public void UseConnectedHandler(Func<MqttClientConnectedEventArgs, Task> handler)
        {
            _connectedHandler = handler;
        }

        public void UseDisconnectedHandler(Action<MqttClientDisconnectedEventArgs> handler)
        {
            _disconnectedHandler = handler;
        }

        public async Task ConnectAsync(MqttClientOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (IsConnected)
            {
                throw new InvalidOperationException("The client is already connected.");
            }

            var connection = await Open(options);
            lock (_sync)
            {
                _connection = connection;
            }

            Log(MqttNetLogLevel.Info, $"Connected to {options.Host}:{options.Port} as '{options.ClientId}'.");
            _ = ReceiveLoop(connection);
            _ = KeepAliveLoop(connection);

            if (_connectedHandler != null)
            {
                try
                {
                    // The handler gets empty arguments here, unlike MQTTnet, whose connected
                    // arguments carry the server's authenticate result.
                    await _connectedHandler(new MqttClientConnectedEventArgs());
                }
                catch (Exception e)
                {
                    // The caller learns of the failure from ConnectAsync, so no disconnected
                    // handler runs for it.
                    Close(connection, e, false);
                    throw;
                }
            }
        }

        public async Task DisconnectAsync()
        {
            var connection = CurrentConnectionOrNull();
            if (connection == null)
            {
                return;
            }

            try
            {
                await connection.Send(Disconnect << 4, new byte[0]);
            }
            catch (Exception e) when (IsCommunicationFailure(e))
            {
                Close(connection, e, false);
                throw new MqttCommunicationException(e);
            }

            Close(connection, null, false);
        }

        public async Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage)
        {
            if (applicationMessage == null)
            {
                throw new ArgumentNullException(nameof(applicationMessage));
            }

            var connection = CurrentConnection();
            var topic = EncodeString(applicationMessage.Topic);
            // Any level other than AtMostOnce, ExactlyOnce included, goes out at QoS 1 and waits
            // only for a PUBACK. MQTTnet completes QoS 2 with PUBREC, PUBREL and PUBCOMP. The
            // retain bit of the first byte is never set here, unlike MQTTnet, which sends the
            // message's Retain flag.
            if (applicationMessage.QualityOfServiceLevel == MqttQualityOfServiceLevel.AtMostOnce)
            {
                await Send(connection, Publish << 4, topic.Concat(applicationMessage.Payload).ToArray());
            }
            else
            {
                await Request(connection, Publish << 4 | 1 << 1, PubAck,
                    packetId => topic.Concat(EncodeUInt16(packetId)).Concat(applicationMessage.Payload).ToArray());
            }

            return new MqttClientPublishResult(MqttClientPublishReasonCode.Success);
        }

        public async Task<MqttClientSubscribeResult> SubscribeAsync(params MqttTopicFilter[] topicFilters)
        {
            if (topicFilters == null || topicFilters.Length == 0)
            {
                throw new ArgumentException("At least one topic filter is needed.", nameof(topicFilters));
            }

            var connection = CurrentConnection();
            var answer = await Request(connection, Subscribe << 4 | 2, SubAck,
                packetId => EncodeUInt16(packetId)
                    .Concat(topicFilters.SelectMany(f => EncodeString(f.Topic).Concat(new[] { (byte)f.QualityOfServiceLevel })))
                    .ToArray());

            if (answer.Length != 2 + topicFilters.Length)
            {
                throw new MqttProtocolViolationException("The SUBACK does not answer each topic filter.");
            }

            return new MqttClientSubscribeResult(topicFilters
                .Select((f, i) => new MqttClientSubscribeResultItem(f, (MqttClientSubscribeResultCode)answer[2 + i]))
                .ToList());
        }

        /// <summary>
        /// TCP connect, TLS, CONNECT and CONNACK, all within the communication timeout.
        /// </summary>
        private static async Task<Connection> Open(MqttClientOptions options)
        {
            var tcpClient = new TcpClient();
            var handshake = Handshake(tcpClient, options);
            if (await Task.WhenAny(handshake, Task.Delay(CommunicationTimeout)) != handshake)
            {
                tcpClient.Close();
                _ = handshake.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                throw new MqttCommunicationException($"Connecting to {options.Host}:{options.Port} timed out.");
            }

            try
            {
                return await handshake;
            }
            catch (Exception e) when (IsCommunicationFailure(e))
            {
                tcpClient.Close();
                throw new MqttCommunicationException(e);
            }
            catch
            {
                tcpClient.Close();
                throw;
            }
        }

        private static async Task<Connection> Handshake(TcpClient tcpClient, MqttClientOptions options)
        {
            await tcpClient.ConnectAsync(options.Host, options.Port);
            Stream stream = tcpClient.GetStream();

            var tls = options.Tls;
            if (tls != null && tls.UseTls)
            {
                var sslStream = new SslStream(stream, false, (sender, certificate, chain, errors) =>
                    tls.CertificateValidationHandler != null
                        ? tls.CertificateValidationHandler(new MqttClientCertificateValidationCallbackContext(certificate))
                        : errors == SslPolicyErrors.None);
                // A null certificate collection means no client certificate is offered, unlike
                // MQTTnet, which presents the certificates given in its TLS options.
                await sslStream.AuthenticateAsClientAsync(options.Host, null, tls.SslProtocol, false);
                stream = sslStream;
            }

            var connection = new Connection(tcpClient, stream, options.KeepAlivePeriod);
            await connection.Send(Connect << 4, EncodeConnect(options));

            var (type, _, body) = await connection.Receive();
            if (type != ConnAck || body.Length != 2)
            {
                throw new MqttProtocolViolationException("The server did not answer CONNECT with a CONNACK.");
            }

            if (body[1] != 0)
            {
                throw new MqttCommunicationException($"The server refused the connection: {DescribeRefusal(body[1])}.");
            }

            return connection;
        }

        private static byte[] EncodeConnect(MqttClientOptions options)
        {
            // No will flag or will topic and payload are ever encoded, unlike MQTTnet, which sends
            // a will message when the options set one.
            var flags = 0;
            if (options.CleanSession)
            {
                flags |= 0x02;
            }

            if (options.Username != null)
            {
                flags |= 0x80;
                if (options.Password != null)
                {
                    flags |= 0x40;
                }
            }

            var keepAliveSeconds = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, options.KeepAlivePeriod.TotalSeconds));
            var packet = new List<byte>();
            packet.AddRange(EncodeString("MQTT"));
            // Always protocol level 4. MQTTnet can also speak MQTT 3.1.0 and 5.0, as its options
            // choose.
            packet.Add(4); // protocol level of MQTT 3.1.1
            packet.Add((byte)flags);
            packet.AddRange(EncodeUInt16(keepAliveSeconds));
            packet.AddRange(EncodeString(options.ClientId));
            if ((flags & 0x80) != 0)
            {
                packet.AddRange(EncodeString(options.Username));
            }

            if ((flags & 0x40) != 0)
            {
                packet.AddRange(EncodeString(options.Password));
            }

            return packet.ToArray();
        }

        private static string DescribeRefusal(byte returnCode)
        {
            switch (returnCode)
            {
                case 1: return "unacceptable protocol version";
                case 2: return "client identifier rejected";
                case 3: return "server unavailable";
                case 4: return "bad user name or password";
                case 5: return "not authorized";
                default: return $"return code {returnCode}";
            }
        }

        private async Task ReceiveLoop(Connection connection)
        {
            try
            {
                while (true)
                {
                    var (type, flags, body) = await connection.Receive();
                    switch (type)
                    {
                        case Publish:
                            await OnPublish(connection, flags, body);
                            break;
                        case PubAck:
                        case SubAck:
                            if (body.Length < 2)
                            {
                                throw new MqttProtocolViolationException($"Packet of type {type} without a packet identifier.");
                            }

                            connection.Answer(type, DecodeUInt16(body, 0), body);
                            break;
                        case PingResp:
                            connection.PingAnswered();
                            break;
                        default:
                            throw new MqttProtocolViolationException($"Unexpected packet of type {type} from the server.");
                    }
                }
            }
            catch (Exception e)
            {
                Close(connection, e, true);
            }
        }

        private async Task OnPublish(Connection connection, int flags, byte[] body)
        {
            // Only the QoS bits are read. The retain bit (bit 0) and the DUP bit are dropped, so a
            // received message never shows as retained, unlike in MQTTnet.
            var qualityOfServiceLevel = (flags >> 1) & 3;
            // MQTTnet accepts QoS 2 deliveries and answers them with PUBREC. This stub throws
            // instead, which ends the receive loop and drops the connection, so subscribing a
            // filter at QoS 2 can cost the connection.
            if (qualityOfServiceLevel > 1)
            {
                throw new MqttProtocolViolationException($"PUBLISH at QoS {qualityOfServiceLevel}, which was not subscribed to.");
            }

            var offset = 2 + (body.Length >= 2 ? DecodeUInt16(body, 0) : 0);
            if (body.Length < offset + 2 * qualityOfServiceLevel)
            {
                throw new MqttProtocolViolationException("Malformed PUBLISH.");
            }

            var topic = Encoding.UTF8.GetString(body, 2, offset - 2);
            ushort packetId = 0;
            if (qualityOfServiceLevel == 1)
            {
                packetId = DecodeUInt16(body, offset);
                offset += 2;
            }

            var payload = new byte[body.Length - offset];
            Buffer.BlockCopy(body, offset, payload, 0, payload.Length);

            try
            {
                _receivedHandler?.Invoke(new MqttApplicationMessageReceivedEventArgs(
                    new MqttApplicationMessage(topic, payload, (MqttQualityOfServiceLevel)qualityOfServiceLevel)));
            }
            catch (Exception e)
            {
                Log(MqttNetLogLevel.Error, $"The received handler failed on a message on '{topic}'.", e);
            }

            if (qualityOfServiceLevel == 1)
            {
                await Send(connection, PubAck << 4, EncodeUInt16(packetId));
            }
        }

        /// <summary>
        /// Sends PINGREQ whenever nothing was sent for the keep-alive period, and drops the
        /// connection when the server does not answer it.
        /// </summary>
        private async Task KeepAliveLoop(Connection connection)
        {
            if (connection.KeepAlivePeriod <= TimeSpan.Zero)
            {
                return;
            }

            try
            {
                while (connection.IsOpen)
                {
                    var wait = connection.KeepAlivePeriod - connection.SinceLastSent;
                    if (wait > TimeSpan.Zero)
                    {
                        await Task.Delay(wait, connection.Closing);
                        continue;
                    }

                    var answer = connection.ExpectPing();
                    await Send(connection, PingReq << 4, new byte[0]);
                    if (await Task.WhenAny(answer, Task.Delay(CommunicationTimeout, connection.Closing)) != answer)
                    {
                        throw new MqttCommunicationException("The server did not answer the keep-alive ping.");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // the connection was closed
            }
            catch (Exception e)
            {
                Close(connection, e, true);
            }
        }

        private async Task<byte[]> Request(Connection connection, int firstByte, int answerType, Func<ushort, byte[]> body)
        {
            var packetId = (ushort)(((uint)Interlocked.Increment(ref _lastPacketId) - 1) % ushort.MaxValue + 1);
            var answer = connection.Expect(answerType, packetId);
            await Send(connection, firstByte, body(packetId));
            if (await Task.WhenAny(answer, Task.Delay(CommunicationTimeout)) != answer)
            {
                connection.Forget(answerType, packetId);
                throw new MqttCommunicationException($"The server did not answer packet {packetId} in time.");
            }

            return await answer;
        }

        private async Task Send(Connection connection, int firstByte, byte[] body)
        {
            try
            {
                await connection.Send(firstByte, body);
            }
            catch (Exception e) when (IsCommunicationFailure(e))
            {
                var error = new MqttCommunicationException(e);
                Close(connection, error, true);
                throw error;
            }
        }

        private Connection CurrentConnectionOrNull()
        {
            lock (_sync)
            {
                return _connection != null && _connection.IsOpen ? _connection : null;
            }
        }

        private Connection CurrentConnection()
        {
            return CurrentConnectionOrNull() ?? throw new MqttCommunicationException("The client is not connected.");
        }

        /// <summary>
        /// Closes the connection once; the disconnected handler runs only when an established
        /// connection drops, not when the client itself ends it.
        /// </summary>
        private void Close(Connection connection, Exception reason, bool raiseDisconnected)
        {
            if (!connection.Close(reason))
            {
                return;
            }

            lock (_sync)
            {
                if (_connection == connection)
                {
                    _connection = null;
                }
            }

            if (!raiseDisconnected)
            {
                Log(MqttNetLogLevel.Info, "Disconnected.", reason);
                return;
            }

            Log(MqttNetLogLevel.Warning, "The connection was lost.", reason);
            try
            {
                // The handler gets no reason here; the exception only reaches the log line above.
                // MQTTnet's disconnected arguments carry the exception and whether the client had
                // been connected.
                _disconnectedHandler?.Invoke(new MqttClientDisconnectedEventArgs());
            }
            catch (Exception e)
            {
                Log(MqttNetLogLevel.Error, "The disconnected handler failed.", e);
            }
        }

        private static bool IsCommunicationFailure(Exception e)
        {
            return e is IOException || e is SocketException || e is AuthenticationException || e is ObjectDisposedException;
        }

        private static void Log(MqttNetLogLevel level, string message, Exception exception = null)
        {
            MqttNetGlobalLogger.Publish(level, LogSource, message, exception);
        }

        private static byte[] EncodeString(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            return EncodeUInt16((ushort)bytes.Length).Concat(bytes).ToArray();
        }

        private static byte[] EncodeUInt16(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static ushort DecodeUInt16(byte[] buffer, int offset)
        {
            return (ushort)(buffer[offset] << 8 | buffer[offset + 1]);
        }

        /// <summary>
        /// One TCP (or TLS) connection: framed packet reads and serialized writes, the requests
        /// waiting for their acknowledgement, and the pending keep-alive ping.
        /// </summary>
        private sealed class Connection
        {
            private readonly TcpClient _tcpClient;
            private readonly Stream _stream;
            private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
            private readonly CancellationTokenSource _closing = new CancellationTokenSource();
            private readonly ConcurrentDictionary<(int, ushort), TaskCompletionSource<byte[]>> _pending =
                new ConcurrentDictionary<(int, ushort), TaskCompletionSource<byte[]>>();
            private TaskCompletionSource<bool> _ping;
            private long _lastSentTicks = DateTime.UtcNow.Ticks;
            private int _closed;

            public Connection(TcpClient tcpClient, Stream stream, TimeSpan keepAlivePeriod)
            {
                _tcpClient = tcpClient;
                _stream = stream;
                KeepAlivePeriod = keepAlivePeriod;
            }

            public TimeSpan KeepAlivePeriod { get; }

            public bool IsOpen => Volatile.Read(ref _closed) == 0;

            public CancellationToken Closing => _closing.Token;

            public TimeSpan SinceLastSent => TimeSpan.FromTicks(DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastSentTicks));

            public async Task Send(int firstByte, byte[] body)
            {
                var packet = new List<byte>(body.Length + 5) { (byte)firstByte };
                var length = body.Length;
                do
                {
                    var digit = length % 128;
                    length /= 128;
                    packet.Add((byte)(length > 0 ? digit | 0x80 : digit));
                }
                while (length > 0);
                packet.AddRange(body);

                var bytes = packet.ToArray();
                await _writeLock.WaitAsync();
                try
                {
                    await _stream.WriteAsync(bytes, 0, bytes.Length);
                    await _stream.FlushAsync();
                    Interlocked.Exchange(ref _lastSentTicks, DateTime.UtcNow.Ticks);
                }
                finally
                {
                    _writeLock.Release();
                }
            }

            public async Task<(int Type, int Flags, byte[] Body)> Receive()
            {
                var first = (await ReadExactly(1))[0];
                var length = 0;
                var multiplier = 1;
                for (var i = 0; ; i++)
                {
                    if (i == 4)
                    {
                        throw new MqttProtocolViolationException("Malformed remaining length.");
                    }

                    var digit = (await ReadExactly(1))[0];
                    length += (digit & 0x7F) * multiplier;
                    multiplier *= 128;
                    if ((digit & 0x80) == 0)
                    {
                        break;
                    }
                }

                return (first >> 4, first & 0x0F, await ReadExactly(length));
            }

            private async Task<byte[]> ReadExactly(int count)
            {
                var buffer = new byte[count];
                var read = 0;
                while (read < count)
                {
                    var n = await _stream.ReadAsync(buffer, read, count - read);
                    if (n == 0)
                    {
                        throw new MqttCommunicationException("The server closed the connection.");
                    }

                    read += n;
                }

                return buffer;
            }

            public Task<byte[]> Expect(int answerType, ushort packetId)
            {
                var answer = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
                _pending[(answerType, packetId)] = answer;
                if (!IsOpen)
                {
                    Forget(answerType, packetId);
                    answer.TrySetException(new MqttCommunicationException("The connection is closed."));
                }

                return answer.Task;
            }

            public void Forget(int answerType, ushort packetId)
            {
                _pending.TryRemove((answerType, packetId), out _);
            }

            public void Answer(int answerType, ushort packetId, byte[] body)
            {
                // An answer that comes after its request timed out is dropped.
                if (_pending.TryRemove((answerType, packetId), out var answer))
                {
                    answer.TrySetResult(body);
                }
            }

            public Task ExpectPing()
            {
                var ping = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _ping = ping;
                return ping.Task;
            }

            public void PingAnswered()
            {
                _ping?.TrySetResult(true);
            }

            /// <summary>
            /// Returns false when the connection was already closed.
            /// </summary>
            public bool Close(Exception reason)
            {
                if (Interlocked.Exchange(ref _closed, 1) == 1)
                {
                    return false;
                }

                _closing.Cancel();
                _stream.Dispose();
                _tcpClient.Close();

                var error = reason as MqttCommunicationException
                    ?? (reason != null ? new MqttCommunicationException(reason) : new MqttCommunicationException("The connection was closed."));
                foreach (var key in _pending.Keys)
                {
                    if (_pending.TryRemove(key, out var answer))
                    {
                        answer.TrySetException(error);
                    }
                }

                return true;
            }
        }
    }
}

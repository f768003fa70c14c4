/*
 * Drives an OpenVPN management-interface session over an IManagementStream.
 * ConnectToOpenVpnProcess opens the stream and re-arms the one-shot setup flags.
 * LoopCommunicationMessages then reads lines until cancellation, end of stream or a terminal
 * message. IsLastAndHandleMessage matches each line by prefix: it answers the password prompt,
 * runs the setup chain (echo on, state on, bytecount 1, log on all, hold release) one reply at a
 * time, sends the Auth credentials when asked, and turns state and error lines into
 * VpnStateMessageReceived and ErrorMessageReceived events. A terminal message ends the loop with a
 * SIGTERM signal command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.OpenVPNNetworkSdk.Extensions;
using DalnoTro.Utils;

namespace DalnoTro.OpenVPNNetworkSdk.Internal.Management
{
    internal class ManagementInterfaceDriver
    {
        /// <summary>
        /// The management password prompt, the one text OpenVPN ends with no line break.
        /// </summary>
        internal const string PasswordPrompt = "ENTER PASSWORD:";

        private readonly IManagementStream _managementStream;
        private readonly Action<string> _logAction;
        private readonly Action<string, Exception> _logErrorAction;

        /// <summary>
        /// Set by ConnectToOpenVpnProcess; when it holds no value, the password prompt goes
        /// unanswered.
        /// </summary>
        private Option<string> _managementPassword;
        /// <summary>
        /// One-shot flags for the setup chain. Each is true after ConnectToOpenVpnProcess and is
        /// cleared once its command is sent, so a repeated &gt;HOLD or SUCCESS line does not resend
        /// echo on, state on, bytecount 1 or log on all.
        /// </summary>
        private bool _holdListeningEnabled;
        private bool _successEchoNotificationsListeningEnabled;
        private bool _successStateNotificationsListeningEnabled;
        private bool _byteNotificationsSuccessListeningEnabled;
        /// <summary>
        /// Starts false and becomes true after the first hold release, so a later &gt;HOLD gets a
        /// hold release without rerunning the setup chain.
        /// </summary>
        private bool _holdOnReconnectionListeningEnabled;
        /// <summary>
        /// Auth credentials stored by LoopCommunicationMessages and read when OpenVPN asks for
        /// them; the send methods assume they were set.
        /// </summary>
        private string? _username;
        private string? _password;

        public event EventHandler<EventArgs<OpenVpnConnectionState>>? VpnStateMessageReceived;
        public event EventHandler<EventArgs<OpenVpnError>>? ErrorMessageReceived;

        public ManagementInterfaceDriver(IManagementStream managementStream, Action<string>? logAction,
            Action<string, Exception>? logErrorAction)
        {
            _managementStream = managementStream;
            // Null log callbacks become no-ops, so later calls need no null checks.
            _logAction = logAction ?? (s => { });
            _logErrorAction = logErrorAction ?? ((s, e) => { });
        }

        public async Task ConnectToOpenVpnProcess(string host, Option<string> managementPassword,
            ManagementPortGenerator portGenerator, CancellationToken cancellationToken)
        {
            _managementPassword = managementPassword;
            // Drops any earlier connection before connecting, so one driver can be pointed at a
            // new OpenVPN process.
            _managementStream.Disconnect();
            await _managementStream.Connect(host, portGenerator, cancellationToken);
            // Flags are reset only after Connect succeeds; this must run before
            // LoopCommunicationMessages for the setup chain to start.
            _holdListeningEnabled = true;
            _successEchoNotificationsListeningEnabled = true;
            _successStateNotificationsListeningEnabled = true;
            _byteNotificationsSuccessListeningEnabled = true;
            _holdOnReconnectionListeningEnabled = false;
        }

        public async Task LoopCommunicationMessages(string username, string password,
            CancellationToken cancellationToken = default)
        {
            _username = username;
            _password = password;
            try
            {
                while (true)
                {
                    // Exits: cancellation (checked here or thrown by ReadLine) and a terminal
                    // message both fall through to SIGTERM, while a null line means the stream
                    // ended and returns without sending anything.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    string message;
                    try
                    {
                        message = await _managementStream.ReadLine(cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }

                    if (message == null)
                        return;
                    if (await IsLastAndHandleMessage(message))
                    {
                        break;
                    }
                }

                await SendTerminationSignal();
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                // If cancellation is what broke the read or write, it surfaces as
                // OperationCanceledException; any other IOException or InvalidOperationException
                // is only logged, and the method returns normally.
                cancellationToken.ThrowIfCancellationRequested();
                _logErrorAction("Failed to read/write message from management interface.", ex);
            }
        }

        /// <summary>
        /// Returns true only for a terminal line: a &gt;STATE line judged by IsLastStateMessage, or
        /// a known error from IsKnownError. Handled setup replies also pass through IsKnownError
        /// and so normally return false.
        /// </summary>
        private async Task<bool> IsLastAndHandleMessage(string message)
        {
            // BYTECOUNT lines are kept out of the log because bytecount 1 makes them arrive every
            // second.
            if (!message.StartsWith(">BYTECOUNT"))
                LogMessage(message);

            // The branches are exclusive, so a line triggers at most one command. The chain
            // advances because each command's SUCCESS reply matches the next branch; for example,
            // 'SUCCESS: real-time echo notification set to ON' sends state on.
            if (message.StartsWith(PasswordPrompt))
                await EnterPassword();
            else if (message.StartsWithIgnoringCase(">HOLD"))
                await Hold();
            else if (message.StartsWithIgnoringCase("SUCCESS: real-time echo notification set to ON"))
                await SendStateOn();
            else if (message.StartsWithIgnoringCase("SUCCESS: real-time state notification set to ON"))
                await SendByteCount();
            else if (message.StartsWithIgnoringCase("SUCCESS: bytecount"))
                await SendLogOnAll();
            else if (message.StartsWithIgnoringCase("SUCCESS: real-time log notification set"))
                await SendHoldRelease();
            else if (message.StartsWithIgnoringCase(">PASSWORD:Need"))
                await SendUsername();
            else if (message.StartsWithIgnoringCase("SUCCESS: 'Auth' username entered"))
                await SendPassword();
            else if (message.StartsWithIgnoringCase(">STATE"))
                return IsLastStateMessage(message);

            return IsKnownError(message);
        }

        /// <summary>
        /// The tap-adapter text is searched for anywhere in the line and is checked before the
        /// generic &gt;FATAL case, so a line carrying it is reported as NoTapAdapterFound rather
        /// than Other.
        /// </summary>
        private bool IsKnownError(string message)
        {
            if (message.StartsWithIgnoringCase(">PASSWORD:Verification Failed: 'Auth'"))
            {
                ErrorMessageReceived?.Invoke(this,
                    new EventArgs<OpenVpnError>(new OpenVpnError(OpenVpnErrorType.AuthenticationError, message)));
                return true;
            }

            if(message.IndexOf("FATAL:All tap-windows6 adapters on this system are currently in use or disabled.") != -1)
            {
                ErrorMessageReceived?.Invoke(this,
                    new EventArgs<OpenVpnError>(new OpenVpnError(OpenVpnErrorType.NoTapAdapterFound, message)));
                return true;
            }

            // MANAGEMENT: lines count as errors only when they contain 'fail', in any case.
            if ((message.StartsWithIgnoringCase(">FATAL")) || 
                (message.StartsWithIgnoringCase("Options error:")) ||
                (message.StartsWithIgnoringCase("MANAGEMENT:") && message.ContainsIgnoringCase("fail")))
            {
                ErrorMessageReceived?.Invoke(this,
                    new EventArgs<OpenVpnError>(new OpenVpnError( OpenVpnErrorType.Other, message)));
                return true;
            }
            
            return false;
        }

        private async Task SendTerminationSignal() => await SendMessage("signal SIGTERM");

        private async Task EnterPassword()
        {
            if (_managementPassword.HasValue)
                await SendManagementPassword();
        }

        /// <summary>
        /// On the first &gt;HOLD only echo on is sent, because reconnection release is still off;
        /// on a later &gt;HOLD echo on is skipped and hold release is sent.
        /// </summary>
        private async Task Hold()
        {
            await SendEchoOn();
            await SendHoldReleaseOnReconnection();
        }

        private async Task SendEchoOn()
        {
            if (_holdListeningEnabled)
            {
                await SendMessage("echo on");
                _holdListeningEnabled = false;
            }
        }

        private async Task SendStateOn()
        {
            if (_successEchoNotificationsListeningEnabled)
            {
                await SendMessage("state on");
                _successEchoNotificationsListeningEnabled = false;
            }
        }

        private async Task SendByteCount()
        {
            if (_successStateNotificationsListeningEnabled)
            {
                await SendMessage("bytecount 1");
                _successStateNotificationsListeningEnabled = false;
            }
        }

        private async Task SendLogOnAll()
        {
            if (_byteNotificationsSuccessListeningEnabled)
            {
                await SendMessage("log on all");
                _byteNotificationsSuccessListeningEnabled = false;
            }
        }

        private async Task SendHoldRelease()
        {
            // Unconditional: the log-on SUCCESS reply is the last setup step, and releasing the
            // hold lets OpenVPN proceed.
            await SendMessage("hold release");
            _holdOnReconnectionListeningEnabled = true;
        }

        private async Task SendHoldReleaseOnReconnection()
        {
            if (_holdOnReconnectionListeningEnabled)
                await SendMessage("hold release");
        }

        private async Task SendUsername() => await SendMessage("username 'Auth' " + EscapeArgument(_username!));

        /// <summary>
        /// Goes through SendMessageWithPassword so the password text does not reach the log.
        /// </summary>
        private async Task SendPassword() => await SendMessageWithPassword("password 'Auth' " + EscapeArgument(_password!));

        private async Task SendManagementPassword()
        {
            // Logs a placeholder in place of the management password.
            _logAction($"Management < *management_password*");
            await _managementStream.WriteLine(_managementPassword.Value);
        }

        /// <summary>
        /// Keys are compared ignoring case. EXITING maps to Disconnected and RECONNECTING maps to
        /// Connecting; unlisted states raise no event.
        /// </summary>
        private static readonly Dictionary<string, OpenVpnConnectionState> StateMapping = new Dictionary<string, OpenVpnConnectionState>(StringComparer.OrdinalIgnoreCase)
        {
            { "WAIT", OpenVpnConnectionState.Waiting },
            { "AUTH", OpenVpnConnectionState.Auth },
            { "GET_CONFIG", OpenVpnConnectionState.GetConfig },
            { "ASSIGN_IP", OpenVpnConnectionState.AssignIp },
            { "CONNECTING", OpenVpnConnectionState.Connecting },
            { "CONNECTED", OpenVpnConnectionState.Connected },
            { "DISCONNECTED", OpenVpnConnectionState.Disconnected },
            { "EXITING", OpenVpnConnectionState.Disconnected },
            { "RECONNECTING", OpenVpnConnectionState.Connecting },
        };

        private bool IsLastStateMessage(string message)
        {
            var split = message.Split(',');
            // A line with no comma has no state field and is ignored.
            if (split.Length <= 1)
                return false;
            string state = split[1];
            // The description is empty when the line stops right after the state.
            string description = split.Length > 2 ? split[2] : "";
            if (state.EqualsIgnoringCase("CONNECTED") && description.EqualsIgnoringCase("ERROR"))
            {
                var openVpnError = new OpenVpnError(OpenVpnErrorType.Other, message);
                ErrorMessageReceived?.Invoke(this,
                    new EventArgs<OpenVpnError>(openVpnError));
                return true;
            }
            
            if (StateMapping.TryGetValue(state, out var value))
            {
                if (value == OpenVpnConnectionState.Unknown || value == OpenVpnConnectionState.Disconnecting)
                    return true;
                VpnStateMessageReceived?.Invoke(this, new EventArgs<OpenVpnConnectionState>(value));
            }

            return false;
        }

        private async Task SendMessage(string message)
        {
            _logAction($"Management < {message}");
            await _managementStream.WriteLine(message);
        }

        private async Task SendMessageWithPassword(string message)
        {
            _logAction($"Management < password 'Auth' [...]");
            await _managementStream.WriteLine(message);
        }

        private void LogMessage(string message)
        {
            // Empty lines are not logged.
            if (!string.IsNullOrEmpty(message))
                _logAction($"Management >{message}");
        }

        /// <summary>
        /// Example: a "b\c" becomes "a\ b\\c" inside quotes, which keeps the username or password
        /// one argument to OpenVPN's parser.
        /// </summary>
        internal static string EscapeArgument(string value)
        {
            // Backslashes are doubled first, so the backslashes added before quotes and spaces are
            // not escaped a second time.
            return "\"" +
                   value
                       .Replace("\\", "\\\\")
                       .Replace("\"", "\\\"")
                       .Replace(" ", "\\ ")
                   + "\"";
        }
    }
}

// Stand-in for openvpn-lorberelteams.exe, the OpenVPN engine that DalnoTro.OpenVPNNetworkSdk's
// OpenVpnProcessHarness starts, for runs on Linux under Mono only. It opens no tunnel and talks to
// no server: it takes the harness's arguments, the config on stdin (up to Ctrl+Z) and the
// management password after the "Enter Management Password:" prompt on stderr, listens on the
// management port and answers the management interface as OpenVPN does: password, hold
// release, the 'Auth' username and password request, the states up to CONNECTED, byte counts,
// and "signal SIGTERM", which ends it. An empty username or password gets the AUTH_FAILED a
// server gives. It also ends when its stdin closes, standing in for the --service exit event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OpenVpnStandIn
{
    internal static class Program
    {
        private const string TunnelAddress = "10.8.0.2";
        private const char Eof = (char)26;

        private static readonly object WriteLock = new object();
        private static readonly List<string> LogHistory = new List<string>();
        private static Dictionary<string, List<string>> _options;
        private static Stream _client;
        private static bool _held;
        private static bool _echo;
        private static bool _stateOn;
        private static bool _logOn;
        private static string _username;
        private static string _password;
        private static Timer _byteCountTimer;
        private static string _remoteHost = "";
        private static string _remotePort = "";
        private static string _protocol = "udp";
        private static bool _authUserPass;

        private static int Main(string[] args)
        {
            _options = ParseOptions(args);
            if (!_options.TryGetValue("management", out var management) || management.Count < 2)
            {
                Console.WriteLine("Options error: this stand-in needs --management IP port [pw-file]");
                return 1;
            }

            var stdin = Console.OpenStandardInput();
            ReadConfig(_options.TryGetValue("config", out var config) && config.Count > 0 && config[0] != "stdin"
                ? File.ReadAllText(config[0])
                : ReadUntilEof(stdin));

            string managementPassword = null;
            if (management.Count > 2 && management[2] == "stdin")
            {
                Console.Error.Write("Enter Management Password:");
                Console.Error.Flush();
                var buffer = new byte[256];
                var count = stdin.Read(buffer, 0, buffer.Length);
                managementPassword = Encoding.UTF8.GetString(buffer, 0, Math.Max(count, 0)).TrimEnd('\r', '\n');
            }

            new Thread(() => ExitWhenStdinCloses(stdin)) { IsBackground = true }.Start();

            _held = _options.ContainsKey("management-hold");
            var listener = new TcpListener(IPAddress.Parse(management[0]), int.Parse(management[1]));
            listener.Start();
            Log($"MANAGEMENT: TCP Socket listening on [AF_INET]{management[0]}:{management[1]}");
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    Log($"MANAGEMENT: Client connected from [AF_INET]{client.Client.RemoteEndPoint}");
                    Serve(client.GetStream(), managementPassword);
                    Log("MANAGEMENT: Client disconnected");
                }
            }
        }

        private static void Serve(Stream stream, string managementPassword)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            lock (WriteLock)
                _client = stream;
            try
            {
                if (managementPassword != null)
                {
                    Send("ENTER PASSWORD:", false);
                    while (reader.ReadLine() != managementPassword)
                        Send("ERROR: bad password");
                    Send("SUCCESS: password is correct");
                }

                Send(">INFO:OpenVPN Management Interface Version 5 -- type 'help' for more info");
                if (_held)
                    Send(">HOLD:Waiting for hold release:0");
                else if (_authUserPass && _password == null)
                    Send(">PASSWORD:Need 'Auth' username/password");

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!Handle(ParseLine(line)))
                        return;
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                lock (WriteLock)
                    _client = null;
            }
        }

        /// <summary>
        /// Returns false when the client asks to close the session.
        /// </summary>
        private static bool Handle(List<string> command)
        {
            var name = command.Count > 0 ? command[0] : "";
            var argument = command.Count > 1 ? command[1] : "";
            switch (name)
            {
                case "echo":
                    _echo = argument == "on";
                    Send($"SUCCESS: real-time echo notification set to {(_echo ? "ON" : "OFF")}");
                    break;
                case "state":
                    // Any argument other than on turns notifications off here. OpenVPN also takes
                    // a bare state and state all, which print the current state or its history.
                    _stateOn = argument == "on";
                    Send($"SUCCESS: real-time state notification set to {(_stateOn ? "ON" : "OFF")}");
                    break;
                case "bytecount":
                    var seconds = int.TryParse(argument, out var interval) ? interval : 0;
                    _byteCountTimer?.Dispose();
                    // Here >BYTECOUNT always reports 0,0, while OpenVPN sends the bytes that went
                    // in and out of the tunnel.
                    _byteCountTimer = seconds > 0
                        ? new Timer(_ => Send(">BYTECOUNT:0,0"), null, seconds * 1000, seconds * 1000)
                        : null;
                    Send("SUCCESS: bytecount interval changed");
                    break;
                case "log":
                    _logOn = argument == "on";
                    Send($"SUCCESS: real-time log notification set to {(_logOn ? "ON" : "OFF")}");
                    if (command.Skip(1).Contains("all"))
                    {
                        lock (LogHistory)
                            LogHistory.ToList().ForEach(entry => Send(entry));
                        Send("END");
                    }
                    break;
                case "hold":
                    // Here any argument other than release, including on and off, only reports the
                    // flag. OpenVPN's hold on and hold off set it.
                    if (argument != "release")
                    {
                        Send($"SUCCESS: hold={(_held ? 1 : 0)}");
                        break;
                    }
                    Send("SUCCESS: hold release succeeded");
                    if (_held)
                    {
                        _held = false;
                        Start();
                    }
                    break;
                case "username":
                case "password":
                    if (argument != "Auth")
                    {
                        Send($"ERROR: no '{argument}' password is currently needed at this time");
                        break;
                    }
                    var value = command.Count > 2 ? command[2] : "";
                    if (name == "username")
                        _username = value;
                    else
                        _password = value;
                    Send($"SUCCESS: 'Auth' {name} entered, but not yet verified");
                    if (_username != null && _password != null)
                        new Thread(Connect) { IsBackground = true }.Start();
                    break;
                case "signal":
                    // OpenVPN also accepts SIGHUP, SIGUSR1 and SIGUSR2; this stub answers those
                    // with an error.
                    if (argument != "SIGTERM" && argument != "SIGINT")
                    {
                        Send($"ERROR: signal '{argument}' is not handled by this stand-in");
                        break;
                    }
                    Send($"SUCCESS: signal {argument} thrown");
                    Exit(argument, 0);
                    break;
                case "exit":
                case "quit":
                    return false;
                default:
                    // help also lands here, while OpenVPN answers it with its list of commands.
                    Send("ERROR: unknown command, enter 'help' for more options");
                    break;
            }
            return true;
        }

        private static void Start()
        {
            if (_authUserPass)
                Send(">PASSWORD:Need 'Auth' username/password");
            else
                new Thread(Connect) { IsBackground = true }.Start();
        }

        private static void Connect()
        {
            State("RESOLVE");
            State(_protocol.StartsWith("tcp") ? "TCP_CONNECT" : "WAIT");
            State("AUTH");
            if (_authUserPass && (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password)))
            {
                Log("AUTH: Received control message: AUTH_FAILED");
                Send(">PASSWORD:Verification Failed: 'Auth'");
                Exit("auth-failure", 1);
            }
            State("GET_CONFIG");
            State("ASSIGN_IP", "", TunnelAddress);
            State("ADD_ROUTES");
            // The remote address here is the host as written in the config, while OpenVPN reports
            // the resolved IP address. The last three fields stay empty here.
            State("CONNECTED", "SUCCESS", TunnelAddress, _remoteHost, _remotePort);
            Log("Initialization Sequence Completed");
        }

        private static void Exit(string reason, int exitCode)
        {
            Log($"SIGTERM[soft,{reason}] received, process exiting");
            State("EXITING", reason);
            Environment.Exit(exitCode);
        }

        private static void State(string state, string description = "", string localAddress = "",
            string remoteAddress = "", string remotePort = "")
        {
            Log($"MANAGEMENT: >STATE:{Now()},{state},{description},{localAddress},{remoteAddress},{remotePort},,,");
            if (_stateOn)
                Send($">STATE:{Now()},{state},{description},{localAddress},{remoteAddress},{remotePort},,,");
        }

        private static void Log(string message)
        {
            Console.WriteLine(message);
            lock (LogHistory)
                LogHistory.Add($"{Now()},I,{message}");
            if (_logOn)
                Send($">LOG:{Now()},I,{message}");
        }

        private static void Send(string message, bool endLine = true)
        {
            var bytes = Encoding.ASCII.GetBytes(endLine ? message + "\r\n" : message);
            lock (WriteLock)
            {
                try
                {
                    _client?.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    _client = null;
                }
            }
        }

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Of the config, only the first remote, proto and auth-user-pass take effect. Inline
        /// blocks and every other directive are skipped.
        /// </summary>
        private static void ReadConfig(string text)
        {
            var inBlock = false;
            foreach (var rawLine in text.Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("</"))
                {
                    inBlock = false;
                    continue;
                }
                if (inBlock || line.StartsWith("#") || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("<"))
                {
                    inBlock = true;
                    continue;
                }

                var words = ParseLine(line.TrimStart('-'));
                if (words.Count == 0)
                    continue;
                if (words[0] == "remote" && words.Count > 1 && _remoteHost.Length == 0)
                {
                    _remoteHost = words[1];
                    _remotePort = words.Count > 2 ? words[2] : "1194";
                }
                else if (words[0] == "proto" && words.Count > 1)
                    _protocol = words[1];
                else if (words[0] == "auth-user-pass")
                    _authUserPass = true;
            }
        }

        private static string ReadUntilEof(Stream stdin)
        {
            var text = new StringBuilder();
            int value;
            while ((value = stdin.ReadByte()) != -1 && value != Eof)
                text.Append((char)value);
            return text.ToString();
        }

        private static void ExitWhenStdinCloses(Stream stdin)
        {
            var buffer = new byte[256];
            while (stdin.Read(buffer, 0, buffer.Length) > 0)
            {
            }
            Exit("stdin-closed", 0);
        }

        private static Dictionary<string, List<string>> ParseOptions(string[] args)
        {
            var options = new Dictionary<string, List<string>>();
            List<string> current = null;
            foreach (var arg in args)
            {
                if (arg.StartsWith("--"))
                    options[arg.Substring(2)] = current = new List<string>();
                else
                    current?.Add(arg);
            }
            return options;
        }

        /// <summary>
        /// Splits a line as OpenVPN does: blanks separate words, double quotes group and allow
        /// backslash escapes, single quotes group literally.
        /// </summary>
        private static List<string> ParseLine(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            var inWord = false;
            var quote = '\0';
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (quote == '\'')
                {
                    if (c == '\'')
                        quote = '\0';
                    else
                        word.Append(c);
                }
                else if (c == '\\' && i + 1 < line.Length)
                {
                    word.Append(line[++i]);
                    inWord = true;
                }
                else if (quote == '"' && c == '"')
                    quote = '\0';
                else if (quote == '\0' && (c == '"' || c == '\''))
                {
                    quote = c;
                    inWord = true;
                }
                else if (quote == '\0' && char.IsWhiteSpace(c))
                {
                    if (inWord)
                        words.Add(word.ToString());
                    word.Clear();
                    inWord = false;
                }
                else
                {
                    word.Append(c);
                    inWord = true;
                }
            }
            if (inWord)
                words.Add(word.ToString());
            return words;
        }
    }
}

/*
 * Drives the SDK's internal management-interface types by reflection, with the test playing
 * OpenVPN's side on a loopback listener. The listener binds the port generator's CurrentPort, the
 * same generator object passed to ConnectToOpenVpnProcess. The test sends a password prompt in two
 * writes 200 ms apart. It then checks that the driver answers with one line that quotes the
 * username, backslash and space escaped.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.OpenVPNNetworkSdk;
using DalnoTro.Utils;
using Xunit;

namespace LorbeRel.Teams.Tests.OpenVpn
{
    /// <summary>
    /// The SDK's management interface driver over its TCP client, as OpenVpnDriver joins them,
    /// talking to a management port the test serves (both classes are internal to the SDK).
    /// </summary>
    public class ManagementInterfaceTests
    {
        [Fact]
        public async Task ARequestSplitAcrossReads_IsAnsweredWithTheUsernameAsOneArgument()
        {
            var port = Internal("ManagementPortGenerator");
            var listener = new TcpListener(IPAddress.Loopback, (int)port.GetType().GetProperty("CurrentPort").GetValue(port));
            listener.Start();
            try
            {
                // The driver wraps a new TcpManagementClient. Its two remaining constructor
                // arguments are null.
                var driver = Internal("Management.ManagementInterfaceDriver", Internal("Management.TcpManagementClient"), null, null);
                // Started before AcceptTcpClientAsync, because the accept completes only once this
                // connect reaches the listener.
                var connecting = Call(driver, "ConnectToOpenVpnProcess", "127.0.0.1", Option<string>.None, port, CancellationToken.None);
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    // NoDelay sends each write at once, so ">PASS" and the rest of the line reach
                    // the driver in separate reads.
                    client.NoDelay = true;
                    await connecting;
                    var loop = Call(driver, "LoopCommunicationMessages", @"DOMAIN\first last", "secret", CancellationToken.None);
                    var stream = client.GetStream();
                    await Write(stream, ">PASS");
                    await Task.Delay(200);
                    await Write(stream, "WORD:Need 'Auth' username/password\r\n");

                    var reading = new StreamReader(stream, Encoding.ASCII).ReadLineAsync();
                    Assert.Same(reading, await Task.WhenAny(reading, Task.Delay(TimeSpan.FromSeconds(10))));
                    // The expected line doubles the backslash in DOMAIN\first, escapes the space
                    // and wraps the whole name in double quotes, so it arrives as one argument.
                    Assert.Equal(@"username 'Auth' ""DOMAIN\\first\ last""", await reading);
                    // Closing the connection lets the communication loop finish, so awaiting it
                    // does not hang.
                    client.Close();
                    await loop;
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Looks up the type under the SDK's Internal namespace, throwing if it is missing, and
        /// calls a constructor of any visibility.
        /// </summary>
        private static object Internal(string type, params object[] args) =>
            Activator.CreateInstance(typeof(OpenVpnManager<>).Assembly.GetType("DalnoTro.OpenVPNNetworkSdk.Internal." + type, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

        /// <summary>
        /// Finds a public instance method by name and returns its result as a Task.
        /// </summary>
        private static Task Call(object target, string method, params object[] args) =>
            (Task)target.GetType().GetMethod(method).Invoke(target, args);

        private static Task Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using DalnoTro.KillSwitchSdk;
using Xunit;

namespace LorbeRel.Teams.Tests.KillSwitch
{
    /// <summary>
    /// Runs KillSwitchManager against the firewall library beside the assembly (off Windows, the
    /// stubs/winapi stand-in, whose blocked state is shared by the whole test process).
    /// </summary>
    [Collection("Machine state")]
    public class KillSwitchManagerTests
    {
        private readonly List<string> _allowedPrograms = new List<string>
        {
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorbeRel.Teams.exe")
        };

        private static KillSwitchManager CreateManager() =>
            new KillSwitchManager("TAP-LorbeRel Teams Windows Adapter V9", "LorbeRel Teams IKEv2 Connection", "", _ => { });

        [Fact]
        public void BlockThenStop_BlockingTwiceIsNoError()
        {
            var manager = CreateManager();

            manager.BlockNonVpnTraffic(_allowedPrograms);
            manager.BlockNonVpnTraffic(_allowedPrograms);
            Assert.True(manager.IsNonVpnTrafficBlocked());

            manager.StopBlockingTraffic();
            Assert.False(manager.IsNonVpnTrafficBlocked());
        }
    }
}

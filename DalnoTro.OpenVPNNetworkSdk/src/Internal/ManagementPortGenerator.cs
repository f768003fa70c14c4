/*
 * Holds a management port picked at random from 54000 to 54998, since Random.Next excludes its
 * upper bound; the constructor picks the first port and Next replaces it.
 */
using System;

namespace DalnoTro.OpenVPNNetworkSdk.Internal
{
    internal sealed class ManagementPortGenerator
    {
        private readonly Random _random = new Random();

        public ManagementPortGenerator() => GenerateNextPort();

        public int CurrentPort { get; private set; }

        public void Next() => GenerateNextPort();

        private void GenerateNextPort() => CurrentPort = _random.Next(54000, 54999);

        public override string ToString() => CurrentPort.ToString();
    }
}

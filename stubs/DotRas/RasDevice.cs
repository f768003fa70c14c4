// Stand-in for DotRas.RasDevice (DotRas.for.Win7 1.3.0): the RAS device an entry dials through.
namespace DotRas
{
    public sealed class RasDevice
    {
        private RasDevice(string name, RasDeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; }

        public RasDeviceType DeviceType { get; }

        public static RasDevice Create(string name, RasDeviceType deviceType)
        {
            return new RasDevice(name, deviceType);
        }
    }
}

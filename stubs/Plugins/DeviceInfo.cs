// Stand-in for Plugin.DeviceInfo (the DeviceInfo plugin, not served here): facts about the device
// the app runs on, here this machine.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        /// <summary>
        /// The name the device's owner gave it.
        /// </summary>
        string DeviceName { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        private static readonly IDeviceInfo implementation = new DeviceInfoImplementation();

        public static IDeviceInfo Current => implementation;
    }

    internal class DeviceInfoImplementation : IDeviceInfo
    {
        public string DeviceName => Environment.MachineName;
    }
}

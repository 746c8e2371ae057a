// Stand-in for Plugin.Connectivity (the Connectivity plugin, not served here): whether the device
// has a network connection, here whether this machine has a network interface up. The loopback
// interface counts, since the API the app talks to may be on this machine.
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        /// <summary>
        /// Whether a network connection is available.
        /// </summary>
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private static readonly IConnectivity implementation = new ConnectivityImplementation();

        public static IConnectivity Current => implementation;
    }

    internal class ConnectivityImplementation : IConnectivity
    {
        /// <summary>
        /// Linux reports the loopback interface's status as Unknown rather than Up, so loopback
        /// counts unless it is down.
        /// </summary>
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(n =>
            n.OperationalStatus == OperationalStatus.Up
            || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down));
    }
}

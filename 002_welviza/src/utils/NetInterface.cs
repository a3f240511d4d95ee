using System.Net.NetworkInformation;

namespace welviza.utils
{
    /// <summary>
    /// A network adapter with its IPv4 address and a reachable gateway.
    /// </summary>
    public class NetInterface
    {
        public readonly NetworkInterface networkInterface;
        public readonly string ip;
        public readonly string gateway;

        public NetInterface(NetworkInterface networkInterface, string ip, string gateway)
        {
            this.networkInterface = networkInterface;
            this.ip = ip;
            this.gateway = gateway;
        }

        public override string ToString()
        {
            return networkInterface.Name + ": " + ip + " via " + gateway;
        }
    }
}

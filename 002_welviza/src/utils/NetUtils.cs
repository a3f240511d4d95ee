/*
 * Collects the machine's IPv4 addresses from System.Net.NetworkInformation, either as a flat list
 * or as adapter, address and gateway triples. GetAllNetInterfaces pairs each adapter's first valid
 * IPv4 address with its first usable gateway, which can optionally be confirmed by ping.
 * IsRightIPv4 is the text check for both addresses and gateways. No state is kept between calls,
 * so each call reads the adapters afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace welviza.utils
{
    public class NetUtils
    {

        /// <summary>
        /// 获取本机IPv4地址
        /// </summary>
        /// <returns>本机IPv4地址，包括有线网与无线网，以及虚拟机内的地址</returns>
        public static List<IPAddress> GetAllLocalIPAddress()
        {
            List<IPAddress> list = new List<IPAddress>();
            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // An adapter is skipped if its description contains "Loopback" (a
                    // case-sensitive match) or if it is not Up. Every IPv4 unicast address of each
                    // remaining adapter is kept.
                    if (!networkInterface.Description.Contains("Loopback") && networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation unicastIPAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                list.Add(unicastIPAddressInformation.Address);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // If the enumeration throws, the catch swallows it and the addresses gathered before
            // the failure are returned.
            return list;
        }

        /// <summary>
        /// 得到全部的本机IP地址，以及对应的网关地址
        /// </summary>
        /// <param name="checkPing">是否检查ping通网关</param>
        public static List<NetInterface> GetAllNetInterfaces(bool checkPing)
        {
            List<NetInterface> result = new List<NetInterface>();
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            if (nis == null || nis.Length == 0)
            {
                return result;
            }
            // A single Ping is reused for every gateway probe and is disposed after the loop. It
            // is created even when checkPing is false.
            Ping ping = new Ping();
            foreach (NetworkInterface ni in nis)
            {
                // The empty string marks "none found". Only the first IPv4 unicast address that
                // passes IsRightIPv4 is kept.
                string ip = "";
                IPInterfaceProperties ipp = ni.GetIPProperties();
                foreach (UnicastIPAddressInformation ia in ipp.UnicastAddresses)
                {
                    if (ia.Address.AddressFamily == AddressFamily.InterNetwork
                        && IsRightIPv4(ia.Address.ToString()))
                    {
                        ip = ia.Address.ToString();
                        break;
                    }
                }
                string gateway = "";
                foreach (GatewayIPAddressInformation g in ipp.GatewayAddresses)
                {
                    gateway = g.Address.ToString();
                    // The first usable gateway listed is kept. Each ping waits at most 100 ms.
                    if (!IsRightIPv4(gateway) || (checkPing && ping.Send(gateway, 100).Status != IPStatus.Success))
                    {
                        gateway = "";
                    }
                    else
                    {
                        break;
                    }
                }
                // An adapter lacking either an address or a usable gateway is left out, so this
                // method needs no status or loopback filter.
                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(gateway))
                {
                    result.Add(new NetInterface(ni, ip, gateway));
                }
            }
            ping.Dispose();
            return result;
        }

        /// <summary>
        /// 检查是否合法的IPv4地址
        /// </summary>
        public static bool IsRightIPv4(string ip)
        {
            if (string.IsNullOrEmpty(ip))
            {
                return false;
            }

            string[] items = ip.Split('.');
            if (items.Length != 4)
            {
                return false;
            }

            for (int i = 0; i < items.Length; i++)
            {
                int p;
                // An empty part, as in "1..2.3", fails to parse. int.TryParse accepts a leading
                // sign and surrounding white space, so a part such as "+1" still counts.
                if (!int.TryParse(items[i], out p))
                {
                    return false;
                }

                if (p < 0 || p > 255)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

using System;
using System.Net.Sockets;
using welviza.connect;

namespace welviza.device.ios
{
    /// <summary>
    /// A usbmux tunnel to one port of an iPhone. Send and Receive return 0 or an IOSError code.
    /// </summary>
    class IOSDeviceConnector
    {
        private readonly string udid;
        private readonly int port;
        private TcpClient tunnel;
        private readonly byte[] buffer = new byte[1024 * 100];

        public IOSDeviceConnector(string udid, int port)
        {
            this.udid = udid;
            this.port = port;
        }

        public bool Prepare()
        {
            try
            {
                tunnel = Usbmux.Connect(udid, port);
                if (tunnel != null) tunnel.ReceiveTimeout = 0;
            }
            catch (Exception e)
            {
                WTLog.FileLine("IOSDeviceConnector.Prepare failed: " + e.Message);
                tunnel = null;
            }
            return tunnel != null;
        }

        public int Send(byte[] buf, int count)
        {
            try
            {
                tunnel.GetStream().Write(buf, 0, count);
                return (int)IOSError.SUCCESS;
            }
            catch (Exception)
            {
                return (int)(tunnel == null ? IOSError.CONNECTION_BROKEN : IOSError.CRASH_ERROR);
            }
        }

        /// <summary>
        /// Blocks until the device sends something; input then holds it.
        /// </summary>
        public int Receive(ref ByteArray input)
        {
            try
            {
                int count = tunnel.GetStream().Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    return (int)IOSError.CONNECTION_BROKEN;
                }
                input = new ByteArray(buffer, 0, count);
                return (int)IOSError.SUCCESS;
            }
            catch (Exception)
            {
                return (int)(tunnel == null ? IOSError.CONNECTION_BROKEN : IOSError.CRASH_ERROR);
            }
        }

        public void Close()
        {
            var t = tunnel;
            tunnel = null;
            t?.Close();
        }
    }
}

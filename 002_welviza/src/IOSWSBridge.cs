/*
 * Bridges one local TCP client to an iOS device connection. Start prepares the device connector,
 * binds a loopback listener at the requested port or the next free one, and starts a server
 * thread. That thread accepts one client and runs two threads that copy data each way until either
 * side ends; then it closes the device and the listener. The flags IsServerRunning, manualClose
 * and exceptionHappened are shared by Stop and these threads. An unexpected failure with no manual
 * stop is reported through OnError. Start returns the bound port, or -1 on failure.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using welviza.connect;
using welviza.device.ios;


namespace welviza
{
    internal class IOSWSBridge
    {
        private readonly IOSDeviceConnector devHandler;
        /// <summary>
        /// Called on a thread-pool task after an unexpected bridge failure; Stop sets it to null,
        /// so no report follows a manual stop.
        /// </summary>
        private Action<string> OnError;

        //本地tcp监听
        private int localPort;
        /// <summary>
        /// Listener closed and nulled under lock(this) by both Stop and the server thread, so
        /// whichever runs second sees null and skips the close.
        /// </summary>
        private Socket tcpSocket = null;


        /// <summary>
        /// Cleared by Stop or by either copy thread to end both copy loops; while true, Start
        /// returns the current port at once.
        /// </summary>
        private bool IsServerRunning = false;
        private Thread ServerThread = null;
        /// <summary>
        /// Set only by Stop; it keeps the server thread from reporting an error when the stop was
        /// asked for.
        /// </summary>
        private bool manualClose = false;
        private bool exceptionHappened = false;
        
        public IOSWSBridge(string udid, int rport, Action<string> onerror)
        {
            devHandler = new IOSDeviceConnector(udid, rport);
            OnError = onerror;
        }
        

        //开启一个本地侦听Socket
        private int StartListenSocket(int lport)
        {
            // Bounds the search to 100 ports: if 1936 through 1940 are busy, a request for 1936
            // returns 1941.
            int count = 0;
            try
            {
                // Drops any earlier listener before binding again.
                tcpSocket?.Close();
            }
            catch (Exception e)
            {
                //ignored
            }

            while (count < 100)
            {
                try
                {
                    tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Binds to loopback only, so only processes on this machine can connect.
                    tcpSocket.Bind(new IPEndPoint(IPAddress.Loopback, lport));
                    tcpSocket.Listen(10);
                    WTLog.FileLine("ios start tcp socket success, port: " + lport);
                    return lport;
                }
                catch (Exception e)
                {
                    try
                    {
                        // Each failed socket is closed before the next port is tried, so handles
                        // do not pile up.
                        tcpSocket?.Close();
                    }
                    catch (Exception e1)
                    {
                        //ignored
                    }

                    count++;
                    WTLog.FileLine("ios start tcp socket failed: " + lport + " is using try next port: " + (lport + 1));
                    ++lport;
                }
            }

            // Reached only after 100 ports in a row failed to bind.
            return -1;
        }

        //启动服务
        public int Start(int lport)
        {
            // A repeated Start ignores the new lport and keeps the bound one.
            if (IsServerRunning)
            {
                return this.localPort;
            }
            // Clears the failure flag left by a previous session.
            exceptionHappened = false;

            //初始化开启与真实设备连接的桥接线程
            if (!devHandler.Prepare())
            {
                devHandler.Close();
                WTLog.FileLine("IOSDeviceHandler prepare failed!");
                return -1;
            }

            try
            {
                // StartListenSocket returns -1 when no port could be bound, and the bridge is then
                // not started.
                localPort = StartListenSocket(lport);
                if (localPort > 0)
                {
                    // Returns once the server thread starts; it does not wait for a client.
                    StartBridge();
                }
            }
            catch (Exception e)
            {
                WTLog.FileLine("ios start local server failed: " + e);
                localPort = -1;
            }

            // On any failure no listening socket stays open, and the prepared device is closed.
            if (localPort <= 0)
            {
                try
                {
                    tcpSocket?.Close();
                }
                catch (Exception e)
                {
                    //ignored
                }

                tcpSocket = null;
                devHandler.Close();
            }

            return localPort;
        }

        //停止服务
        public void Stop()
        {
            // The callback is cleared and manualClose set before the device is closed, so the
            // server thread, which ends because of that close, does not report an error.
            OnError = null;
            manualClose = true;
            IsServerRunning = false;
            WTLog.FileLine("beg IOSWSBridge stop!");
            devHandler.Close();
            this.ServerThread = null;
            //先关闭连接
            lock (this)
            {
                // Same lock as the server thread's cleanup, so the listener is closed at most
                // once.
                if (tcpSocket != null)
                {
                    try
                    {
                        tcpSocket.Close();
                    }
                    catch (Exception e)
                    {
                    }

                    tcpSocket = null;
                }
            }

            WTLog.FileLine("IOSWSBridge stop success!");
        }

        //开启转发桥接
        private void StartBridge()
        {
            WTLog.FileLine("StartBridge!");
            IsServerRunning = true;
            ServerThread = new Thread(() =>
            {
                // Stop may have nulled the listener before this thread got to run.
                if (tcpSocket == null)
                {
                    WTLog.FileLine("IOSWSBridge tcpSocket is null!");
                    return;
                }

                try
                {
                    WTLog.FileLine("IOSWSBridge start!");
                    //4、从客户端获取一个请求。
                    Socket socket = tcpSocket.Accept();

                    //5、开启数据连接通道
                    if (socket != null && IsServerRunning)
                    {
                        // Blocks until both copy threads have finished.
                        BridgeRunning(socket);
                    }
                }
                catch (Exception e)
                {
                    //ignored
                }

                // Reached when the bridge ends or when Accept throws, for example because Stop
                // closed the listener.
                devHandler.Close();
                //先关闭连接
                lock (this)
                {
                    if (tcpSocket != null)
                    {
                        try
                        {
                            tcpSocket.Close();
                        }
                        catch (Exception e)
                        {
                        }

                        tcpSocket = null;
                    }
                }

                //异常了，则尝试一次重连
                if (exceptionHappened && !manualClose)
                {
                    WTLog.FileLine("ios bridge exception happened, try reconnect");
                    // The callback runs on a pool task, so this thread exits without waiting for
                    // it.
                    Task.Run(() => { OnError?.Invoke("ios bridage unknown error!"); });
                    return;
                }

                WTLog.FileLine("IOSWSBridge finish!");
            });
            ServerThread.Start();
        }

        //接受vcam数据
        private void ReceiveBridge(Socket socket)
        {
            //这里要放在方法调用内部，因为Receive是阻塞运行的
            byte[] buf = new byte[1024 * 100];
            // The 100 KB buffer (102400 bytes) is the most one Receive call can pass on.
            while (IsServerRunning)
            {
                // Zero means the client closed its side; the loop ends without marking an error.
                int count = socket.Receive(buf);
                if (count > 0)
                {
                    // Any nonzero result from the device send counts as a failure.
                    if (devHandler.Send(buf, count) != 0)
                    {
                        exceptionHappened = true;
                        WTLog.FileLine("IOSDeviceHandler send error! end bridge");
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
        }


        //将摄像头数据传输给客户端
        private void SendBridge(Socket socket)
        {
            // Connected turns false once the other thread closes the socket.
            while (IsServerRunning && socket.Connected)
            {
                ByteArray input = null;
                //read 阻塞
                if (devHandler.Receive(ref input) != 0)
                {
                    // A read ended by the client's side closing the device is no error.
                    exceptionHappened = exceptionHappened || IsServerRunning;
                    WTLog.FileLine("IOSDeviceHandler receive error! end bridge");
                    return;
                }

                // A null result is skipped and the loop reads again.
                if (input != null)
                {
                    //发送
                    socket.Send(input.array, input.offset, input.count, SocketFlags.None);
                }
            }
        }

        //agent-桥梁
        private void BridgeRunning(Socket socket)
        {
            //接收客户端数据线程
            var receiveThread = new Thread(() =>
            {
                // Whichever direction ends first clears IsServerRunning and closes the socket,
                // which stops the other's blocking call, so both threads exit. The client's end
                // also closes the device, whose read would otherwise wait for data.
                try
                {
                    ReceiveBridge(socket);
                }
                catch (Exception e)
                {
                    // Any exception from the client side marks the session as failed.
                    exceptionHappened = true;
                }

                IsServerRunning = false;
                try
                {
                    socket.Close(); //关闭，中断发送
                }
                catch (Exception e1)
                {
                    //ignored
                }
                // Only the client direction closes the device, ending a pending device read in the
                // send thread.
                devHandler.Close();
            });

            //发送摄像头数据线程
            var sendThread = new Thread(() =>
            {
                try
                {
                    SendBridge(socket);
                }
                catch (Exception e)
                {
                    // Any exception while writing to the client marks the session as failed.
                    exceptionHappened = true;
                }

                IsServerRunning = false;
                try
                {
                    socket.Close(); //关闭，中断发送
                }
                catch (Exception e1)
                {
                    //ignored
                }
            });



            receiveThread.Start();
            sendThread.Start();

            // Both joins hold the server thread's cleanup until each direction is finished.
            receiveThread.Join();
            sendThread.Join();
        }
    }
}

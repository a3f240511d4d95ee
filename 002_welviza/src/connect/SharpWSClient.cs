/*
 * Wraps a WebSocketSharp connection behind IWSClient and forwards text and binary messages to the
 * base-class events. Connect replaces any previous socket, connects synchronously with a timeout,
 * and reports success only if the socket is alive afterwards. The first binary frame starts a
 * background watchdog that raises OnReconnect after about a second without new frames. Error and
 * close events funnel into Close, which clears _client first, so nested or repeated closes notify
 * at most once per socket.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace welviza.connect
{
    class SharpWSClient : IWSClient
    {
        private WebSocket _client;
        /// <summary>
        /// DateTime.Now ticks of the latest binary frame; the watchdog only tests whether it
        /// changed.
        /// </summary>
        private long newestFrameTime;
        /// <summary>
        /// Non-null once the watchdog has started, which stops later frames from starting another
        /// one.
        /// </summary>
        private Action reconnectTask;

        public override void Close(string reason, bool notify)
        {
            if (_client != null)
            {
                WTLog.FileLine("SharpWSClient.Close: " + reason);
                // _client is cleared before closing, so an OnClientClose or OnClientErr fired
                // during client.Close finds null and returns, and OnClose is raised at most once.
                WebSocket client = _client;
                _client = null;
                try
                {
                    client?.Close();
                }    
                catch (Exception e)
                {
                    WTLog.FileLine("SharpWSClient.Close: exception: " + e);
                }
                if (notify)
                {
                    OnClose?.Invoke(this, reason);
                }
            }
        }

        public override bool Connect(string uri, int timeoutMs = 3000)
        {
            if (_client != null)
            {
                WTLog.FileLine("SharpWSClient.Connect, cur connection state illegal, dispose it");
                // Handlers are detached first so that closing the stale socket cannot call back
                // into Close and clear the new client.
                _client.OnMessage -= OnClientMsg;
                _client.OnClose -= OnClientClose;
                _client.OnError -= OnClientErr;
                try
                {
                    _client.Close(); 
                }
                catch
                {
                    // ignore
                }
            }

            _client = new WebSocket(uri);
            _client.OnOpen += (sender, e) =>
            {
                WTLog.FileLine("SharpWSClient.OnOpen");
            };
            _client.OnMessage += OnClientMsg;
            _client.OnClose += OnClientClose;
            _client.OnError += OnClientErr;

            // One timeout for the TCP connect and the handshake.
            _client.WaitTime = TimeSpan.FromMilliseconds(timeoutMs);

            // Routes the library's own log output into the file log.
            _client.Log.Output = (data, msg) =>
            {
                WTLog.FileLine("SharpWSClient.Log: " + data);
            };

            try
            {
                _client.Connect();
            }
            catch (Exception e)
            {
                WTLog.FileLine(e);
                Close("Connect error", false);
                return false;
            }
            
            // An error or close event raised during Connect can run Close and null _client, so
            // this is checked before IsAlive is read.
            if (_client == null)
            {
                return false;
            }
            
            // A socket that is not alive once Connect returns is treated as a timeout and closed
            // without notifying.
            if (!_client.IsAlive)
            {
                WTLog.FileLine("SharpWSClient.Connect, connect timeout!");
                Close("Connect timeout", false);
                return false;
            }
            return true;
        }

        private void OnClientMsg(object sender, MessageEventArgs e)
        {
            if (e.IsText)
            {
                OnTextMessage?.Invoke(this, e.Data);
                return;
            }

            if (e.IsBinary)
            {
                newestFrameTime = DateTime.Now.Ticks;
                OnBinaryMessage?.Invoke(this, new ByteArray(e.RawData));
                // Only the first binary frame starts the watchdog.
                if (reconnectTask == null)
                {
                    reconnectTask = () =>
                    {
                        int noframeCount = 0;
                        long lastDeltaTime = newestFrameTime;
                        
                        while (_client != null)
                        {
                            // The watchdog polls every 200 ms. Five consecutive polls with no new
                            // frame (noframeCount > 4) make about 1 s, after which OnReconnect
                            // fires and the loop ends.
                            Thread.Sleep(200);
                            // Exits quietly once Close has cleared the client.
                            if (_client == null) break;
                            
                            // 检测到卡住则尝试重连
                            long curFrameTime = newestFrameTime;
                            if (curFrameTime == lastDeltaTime)
                            {
                                noframeCount++;
                                WTLog.FileLine("SharpWSClient reconnectTask warning count: " + noframeCount);
                                if (noframeCount > 4)
                                {
                                    OnReconnect?.Invoke(this, "No frame received for 1s");
                                    break;
                                }
                            }
                            else
                            {
                                lastDeltaTime = curFrameTime;
                                noframeCount = 0;
                            }
                        }
                    };
                    Task.Run(reconnectTask);
                }
            }
        }

        private void OnClientErr(object sender, ErrorEventArgs e)
        {
            WTLog.FileLine("SharpWSClient.OnClientErr: " + e.Message);
            // Passing notify as true makes both error and server close raise OnClose.
            Close("OnClientErr", true);
        }
        
        private void OnClientClose(object sender, CloseEventArgs e)
        {
            WTLog.FileLine("SharpWSClient.OnClientClose: " + e.Reason);
            Close("OnClientClose", true);
        }
        
        public override void Send(string msg)
        {
            // Sends only on a live socket; otherwise the message is logged and dropped.
            if (_client != null && _client.IsAlive)
            {
                try
                {
                    _client.Send(msg);
                }
                catch (Exception e)
                {
                    WTLog.FileLine("SharpWSClient.Send exception: " + e);
                }
            }
            else
            {
                WTLog.FileLine("SharpWSClient.Send failed, client not alive: " + msg);
            }
        }
    }
    
}

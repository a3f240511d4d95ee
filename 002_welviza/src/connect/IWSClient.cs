using System;

namespace welviza.connect
{
    /// <summary>
    /// A websocket client to the phone. The events are plain delegate fields so that subclasses
    /// can raise them.
    /// </summary>
    abstract class IWSClient
    {
        public EventHandler<string> OnTextMessage;
        public EventHandler<ByteArray> OnBinaryMessage;
        public EventHandler<string> OnClose;
        public EventHandler<string> OnReconnect;

        public abstract bool Connect(string uri, int timeoutMs = 3000);

        public abstract void Send(string msg);

        public abstract void Close(string reason, bool notify);
    }
}

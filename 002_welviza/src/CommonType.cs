/*
 * Declares connection event callbacks, view and feedback delegates, and enums for form part kinds
 * and render backends.
 */
namespace welviza
{
    /// <summary>
    /// Receives the connection outcome, decoded frames and disconnect events.
    /// </summary>
    internal interface CommListener
    {
        void OnConnectError(string error);
        void OnConnectSuccess();
        void OnReceiveFrame(DecodeFrame frame);
        void OnDisconnected();
    }

    public delegate void SelectedCallback(NetworkDeviceItemView view);
    public delegate void DeleteDeviceCallback(NetworkDeviceItemView view);
    public delegate void FeedbackCallback(bool success);
    internal delegate void AppFoundCallback();
    public enum FormPartType
    {
        KV,
        TEXT_FILE,
        BINARY_FILE
    }

    public enum RenderType
    {
        OpenGL,
        CPU
    }
}

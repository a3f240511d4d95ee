namespace welviza
{
    /// <summary>
    /// The update server's answer: the newest version and the URL of its installer.
    /// </summary>
    public class UpdateInfo
    {
        public string version;
        public string url;
    }
}

/*
 * Builds the argument strings of adb commands and runs them through CMD.FuckRun, returning what
 * adb prints.
 */
namespace welviza.pc
{
    /// <summary>
    /// Calls of the adb tool.
    /// </summary>
    public static class ADBCMD
    {
        /// <summary>
        /// A bare name, so the program is found by the normal process lookup rather than at a fixed
        /// path.
        /// </summary>
        public const string ADB = "adb";

        public static string Run(string args)
        {
            // Each command is logged before it runs.
            WTLog.FileLine("adb " + args);
            return CMD.FuckRun(ADB, args);
        }

        public static void StartServer()
        {
            Run("start-server");
        }

        /// <summary>
        /// Stops the adb server.
        /// </summary>
        public static void Exit()
        {
            Run("kill-server");
        }

        public static string Devices()
        {
            return Run("devices -l");
        }

        public static string Forward(string serial, int lport, int rport)
        {
            // Example: serial X, lport 8000, rport 9000 gives "-s X forward tcp:8000 tcp:9000".
            return Run("-s " + serial + " forward tcp:" + lport + " tcp:" + rport);
        }

        public static string RemoveForward(string serial, int lport)
        {
            return Run("-s " + serial + " forward --remove tcp:" + lport);
        }
    }
}

/*
 * Holds an action string, a message and an error flag.
 */
namespace welviza
{
    public class MsgItem
    {
        public string action;

        public string msg;

        public bool err;
    }
}

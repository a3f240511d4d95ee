/*
 * Runs an action once on a thread-pool task after a fixed delay, unless Cancel sets the shared
 * flag before the delay ends.
 */
using System;
using System.Threading.Tasks;

namespace welviza
{
    class MyCancelableTask
    {
        private bool cancelFlag = false;
        private readonly int delayMs;
        private readonly System.Action action;

        public MyCancelableTask(int delayMs, System.Action action)
        {
            this.delayMs = delayMs;
            this.action = action;
        }

        public void Cancel()
        {
            this.cancelFlag = true;
        }

        public void Run()
        {
            Task.Run(async () => {
                await Task.Delay(this.delayMs);
                // The flag is checked only once the delay is over, so a Cancel after the action
                // has started has no effect.
                if (!this.cancelFlag)
                {
                    this.action.Invoke();
                }
            });
        }
    }

}

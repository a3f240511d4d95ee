/*
 * Splits a process list into contiguous slices, runs a SearchTask on each slice in its own thread,
 * and merges the results. The tasklist lookup for modules matching "welviza*" is merged in too,
 * giving one item per pid. All threads write to finalTask, and it lives as long as the object. A
 * second Search on the same instance returns the same list with the earlier items still in it.
 * Search returns only after every worker thread has been joined.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace welviza.pc
{
    class MultiThreadSearchTask
    {
        private readonly List<TaskItem> finalTask = new List<TaskItem>();

        public List<TaskItem> Search(int maxThreads, bool slow = false)
        {
            var processes = System.Diagnostics.Process.GetProcesses();
            return Search(processes, maxThreads, slow);
        }

        /// <summary>
        /// Worker threads call this at the same time, so the merge runs under a lock. Items for
        /// which IsWelviZa is true are skipped. A pid that is already present is dropped, so the
        /// first entry for each pid wins.
        /// </summary>
        private void AddTask(List<TaskItem> taskItems)
        {
            lock (finalTask)
            {
                foreach (var titem in taskItems)
                {
                    if (!titem.IsWelviZa())
                    {
                        bool exists = false;
                        foreach (var item in finalTask)
                        {
                            if (item.pid == titem.pid)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            finalTask.Add(titem);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Slice size example: 250 processes and 4 threads give 62 per slice. The slices are 62,
        /// 62, 62, 62 and 2, so five threads start, more than maxThreads. With 3 processes and 8
        /// threads the division gives 0, the size falls back to 20, and one slice of 3 results.
        /// </summary>
        public List<TaskItem> Search(System.Diagnostics.Process[] processes, int maxThreads, bool slow = false)
        {
            int maxCount = processes.Length / maxThreads;
            if (maxCount <= 0)
            {
                maxCount = 20;
            }
            List<Thread> threads = new List<Thread>();

            for (int i = 0; i < processes.Length; )
            {
                // The last slice takes whatever remains.
                int count = ((maxCount > processes.Length - i) ? processes.Length - i : maxCount);
                // subPs is declared inside the loop, so each thread's closure sees its own slice.
                var subPs = new System.Diagnostics.Process[count];
                Array.Copy(processes, i, subPs, 0, count);
                var thread = new Thread(() =>
                {
                    var taskItems = new SearchTask(subPs).Search(slow);
                    AddTask(taskItems);
                });
                i += count;

                thread.Start();
                threads.Add(thread);
            }

            // Runs on the calling thread while the workers run, merging through the same lock.
            var modules = TaskList.ListUsingModule("welviza*");
            AddTask(modules);

            foreach (var item in threads)
            {
                // Join has no timeout, so a worker that never finishes blocks Search.
                item.Join();
            }
            // Returns the shared list itself, not a copy.
            return finalTask;
        }
    }
}

using System.Collections.Generic;
using System.Threading;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Info object about opened threads
    /// </summary>
    public class ThreadManager
    {
        /// <summary>
        /// Dictionary of thread id and the thread object (the resource behind).
        /// </summary>
        internal Dictionary<int, System.Threading.Thread> Threads = new Dictionary<int, System.Threading.Thread>();


        /// <summary>
        /// Gets a value indicating whether all threads are aborted
        /// </summary>
        public bool IsAborted { get; set; }

        /// <summary>
        /// Used as a shared lock while the thread table is read or changed.
        /// </summary>
        internal bool ShowThreadInfo = false;

        private EngineContainer _container;

        internal int MaxThreads
        {
            get
            {
                // Read from runtime data on every access, so a changed limit applies at once; a
                // missing key gives 0, which makes the limit count as reached even with no
                // threads.
                return _container.RuntimeData.Get<int>("r_max_threads", 0);
            }
        }

        public ThreadManager(EngineContainer c)
        {
            _container = c;
        }

        /// <summary>
        /// If the number of running threads has reached the thread limit
        /// </summary>
        /// <returns>true if no new thread can be started without exceeding the limit</returns>
        internal bool IsThreadLimitReached()
        {
            // Count and limit are checked under the container lock shared with add and remove, but
            // a caller can still race between this check and adding a thread.
            lock (_container.ThisLock)
            {
                return (Threads.Count >= MaxThreads);
            }
        }


        /// <summary>
        /// Adds a new thread to our list.
        /// </summary>
        /// <param name="id">Thread ID</param>
        internal void AddThreadId(int id, Thread t)
        {
            lock (_container.ThisLock)
            {
                // A duplicate id is ignored, so the first thread registered under that id is kept.
                if (!Threads.ContainsKey(id))
                {
                    Threads.Add(id, t);
                }
            }
        }
        /// <summary>
        /// Removes a thread from our list.
        /// </summary>
        /// <param name="id">Thread ID</param>
        internal void RemoveThreadId(int id)
        {
            lock (_container.ThisLock)
            {
                // Removing an unknown id does nothing, so calling this twice for one thread is
                // harmless.
                if (Threads.ContainsKey(id))
                {
                    Threads.Remove(id);
                }
            }
        }

    }

    public class ThreadParams
    {
        public int ThreadId;
        public IWorkflowCompositeItem Parent;
        public Dictionary<string, ActionParam> ModParams;

        public ThreadParams(int id, Dictionary<string, ActionParam> modParams, IWorkflowCompositeItem parent)
        {
            ThreadId = id;
            Parent = parent;
            // The map is always created, so ModParams is never null even when modParams is null.
            ModParams = new Dictionary<string, ActionParam>();
            if (modParams != null)
            {
                foreach (KeyValuePair<string, ActionParam> pair in modParams)
                {
                    // Each value is cloned so that a thread changing its parameters does not
                    // affect other threads or the source; a null value in the source throws here.
                    ModParams.Add(pair.Key, pair.Value.Clone());
                }
            }
        }
    }
}

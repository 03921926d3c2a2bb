// Stand-in for IFilterTextReader: the job that the extracting processes are put into.
using System;
using System.Collections.Generic;

namespace IFilterTextReader
{
    /// <summary>
    /// Groups the processes that take part in text extraction (on Windows a job object, so filter
    /// processes end with their parent). Here extraction runs inside the calling process and
    /// starts no other process, so the job only records the handles it was given.
    /// </summary>
    public class Job
    {
        private readonly List<IntPtr> _processes = new List<IntPtr>();

        public Job()
        {
        }

        /// <summary>Adds a process by its handle; false for an empty handle.</summary>
        public bool AddProcess(IntPtr processHandle)
        {
            if (processHandle == IntPtr.Zero) return false;
            lock (_processes)
            {
                if (!_processes.Contains(processHandle)) _processes.Add(processHandle);
            }
            return true;
        }
    }
}

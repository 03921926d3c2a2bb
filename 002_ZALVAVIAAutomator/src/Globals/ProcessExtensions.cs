using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;

namespace ZALVAVIA.Automator.Globals
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// The process that started process: read from /proc/&lt;id&gt;/stat where that exists
        /// (Linux), else from WMI (Win32_Process.ParentProcessId). Throws if the parent has
        /// already exited.
        /// </summary>
        public static Process ParentProcess(this Process process)
        {
            int parentId;
            var stat = "/proc/" + process.Id.ToString(CultureInfo.InvariantCulture) + "/stat";
            if (File.Exists(stat))
            {
                // "pid (name) state ppid ...": the name may contain blanks, so fields are counted
                // after the closing parenthesis.
                var text = File.ReadAllText(stat);
                var fields = text.Substring(text.LastIndexOf(')') + 2).Split(' ');
                parentId = int.Parse(fields[1], CultureInfo.InvariantCulture);
            }
            else
            {
                using (var wmiProcess = new ManagementObject("win32_process.handle='" + process.Id.ToString(CultureInfo.InvariantCulture) + "'"))
                {
                    wmiProcess.Get();
                    parentId = Convert.ToInt32(wmiProcess["ParentProcessId"], CultureInfo.InvariantCulture);
                }
            }
            return Process.GetProcessById(parentId);
        }
    }
}

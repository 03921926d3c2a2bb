using System;
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Provides basic class for global/local variables.
    /// </summary>
    public interface IWorkflowRuntimeData
    {
        /// <summary>
        /// Sets any key and value to runtime data.
        /// </summary>
        /// <typeparam name="T">Type of any value.</typeparam>
        void Set<T>(string key, T value);

        /// <summary>
        /// Typed lookup of a runtime value by key.
        /// </summary>
        T Get<T>(string key);

        /// <summary>
        /// Returns value with desired type for given key or default value.
        /// </summary>
        /// <typeparam name="T">Type of any object.</typeparam>
        /// <param name="key">Existing key in runtime data.</param>
        /// <param name="defaultValue">Default value in case of missing key.</param>
        /// <returns>Value sotred in RuntimeData or default value.</returns>
        T Get<T>(string key, T defaultValue);
        /// <summary>
        /// Shared object to lock on when runtime data is touched from several threads.
        /// </summary>
        object ThisLock { get; set; }
        /// <summary>
        /// stackCounter tracks nested resolution depth; callers start at 0.
        /// </summary>
        string ResolveVariables(string input, bool isRegExScope, int stackCounter = 0);
        /// <summary>
        /// Reporting extension that activities in this run write to.
        /// </summary>
        IReportingExtension Reporting { get; set; }
        Dictionary<String, Object> GetVariables();
    }
}

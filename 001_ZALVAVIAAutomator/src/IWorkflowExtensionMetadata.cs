using System;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Provides metadata for the extention class.
    /// </summary>
    public interface IWorkflowExtensionMetadata
    {
        /// <summary>
        /// Array with codes / IDs of actions.
        /// </summary>
        string[] Id { get; }
        /// <summary>
        /// The arrays sit beside Id and describe each action code; keep them in matching order.
        /// </summary>
        string[] Category { get; }
        string[] Subject { get; }
        string[] Check { get; }
        /// <summary>
        /// Licence keys the actions require.
        /// </summary>
        string[] LicKey { get; }
        string[] Parameters { get; }
        string[] CommonParams { get; }
    }
}

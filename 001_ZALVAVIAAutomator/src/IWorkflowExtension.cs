using System;
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Extension provides possibility to extend matchup and integrate real actions to manipulate with data and files.
    /// </summary>
    public interface IWorkflowExtension
    {
        /// <summary>
        /// Results for each rule this extension handled.
        /// </summary>
        ActivityResults[] RuleResults { set; get; }

        /// <summary>
        /// Executes the extension code, which contains one or more actions corresponding to matchup activities or individual actions.
        /// </summary>
        void Run(IWorkflowActivity rule, Dictionary<String, ActionParam> modParams);

        /// <summary>
        /// A method allowing important initialization.
        /// </summary>
        /// <param name="context">Optional context to be passed.</param>
        void Initialize(string context = null);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using ZALVAVIA.Automator;

// The engine keeps static state (Config, the licence data): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// Rules as the profile designer writes them: every parameter the action declares
    /// (WorkflowExtensionExport.Parameters of the built extensions in out/WorkflowExtensions),
    /// empty unless given.
    /// </summary>
    public static class ActionRule
    {
        private static readonly Lazy<Dictionary<string, string[]>> Declared = new Lazy<Dictionary<string, string[]>>(() =>
            new[] { "WorkflowExtension_Database.dll", "WorkflowExtension_Office.dll", "WorkflowExtension_PowerShell.dll" }
                .Select(file => Assembly.LoadFrom(Path.Combine(EngineTestHost.OutDir, "WorkflowExtensions", file)))
                .SelectMany(assembly => assembly.GetTypes())
                .SelectMany(type => type.GetCustomAttributes<WorkflowExtensionExportAttribute>()
                    .Concat(type.GetMethods().SelectMany(method => method.GetCustomAttributes<WorkflowExtensionExportAttribute>())))
                .Where(export => !string.IsNullOrEmpty(export.Id))
                .ToDictionary(export => export.Id, export => export.Parameters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)));

        public static string Act(string guid, string actionId, params string[] parameters)
        {
            var given = new List<string>(parameters);
            foreach (var name in Declared.Value[actionId])
                if (!Enumerable.Range(0, given.Count / 2).Any(i => given[2 * i] == name))
                    given.AddRange(new[] { name, "" });
            return EngineTestHost.Rule(guid, actionId, given.ToArray());
        }
    }
}

/*
 * Describes one extension action by its identifying strings, its parameter names and the delegate
 * that runs it. Both parameter lists are parsed once in the constructor from comma-separated
 * strings, and the assembly path is taken from the delegate. UnknownExtensionMethod is an
 * all-empty entry whose Run does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVAVIA.Automator
{
    public class WorkflowExtensionMethod
    {
        public string Category { get; }
        public string Subject { get; }
        public string Id { get; }
        public string Name { get; }
        public string LicKey { get; }
        public string[] Parameters { get; }
        public string CommonParametersString { get; }
        public string[] CommonParameters { get; }
        public Action<IWorkflowActivity, Dictionary<string, ActionParam>> Run { get; }
        public string AssemblyPath { get; }


        public WorkflowExtensionMethod(
            string category, string subject, string id, string name, string licKey, string parameters, string commonParameters, Action<IWorkflowActivity, Dictionary<string, ActionParam>> run)
        {
            Category = category;
            Subject = subject;
            Id = id;
            Name = name;
            LicKey = licKey;
            Run = run;
            Parameters = ParseParameters(parameters);
            CommonParametersString = commonParameters;
            CommonParameters = ParseParameters(commonParameters);
            // For an instance delegate, the assembly comes from the target's type; when Target is
            // null, it comes from the method's module. AssemblyPath is null when run is null.
            AssemblyPath = run == null ? null : (run.Target?.GetType().Assembly ?? run.Method.Module.Assembly).Location;
        }

        /// <summary>
        /// Splits on commas, dropping empty entries and "..." but trimming nothing, so "a,
        /// b,,...,c" gives ["a", " b", "c"]. A null or empty input gives an empty array.
        /// </summary>
        private static string[] ParseParameters(string parameters)
        {
            if (string.IsNullOrEmpty(parameters))
                return new string[] { };
            return parameters
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(parameter => parameter != "...")
                .ToArray();
        }

        /// <summary>
        /// For example, "Files", "Copy" and "Copy file" give "Files =&gt; Copy =&gt; Copy file".
        /// </summary>
        public override string ToString()
        {
            return Category + " => " + Subject + " => " + Name;
        }
    }


    public class UnknownExtensionMethod : WorkflowExtensionMethod
    {
        public UnknownExtensionMethod() : base(
            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
            (activity, modParams) => { })
        {
        }
    }
}

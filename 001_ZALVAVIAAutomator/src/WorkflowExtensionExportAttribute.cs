using System;
using System.ComponentModel.Composition;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// MEF metadata of a workflow extension action (see IWorkflowExtensionMetadata). AllowMultiple
    /// makes MEF collect each property into the string arrays the metadata view reads index by index.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class WorkflowExtensionExportAttribute : Attribute
    {
        public string Id { get; set; }
        public string Category { get; set; }
        public string Subject { get; set; }
        public string Check { get; set; }
        public string LicKey { get; set; }
        public string Parameters { get; set; }
        public string CommonParams { get; set; }
    }

    /// <summary>
    /// MEF metadata of a reporting extension (see IReportingExtensionMetadata).
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class ReportingExportAttribute : Attribute
    {
        public string Format { get; set; }
    }
}

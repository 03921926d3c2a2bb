/*
 * Extension helpers for NodeComparisonResults and PartUserRights flag tests, change detection on
 * view nodes, PDF file checks, ectd code categories and outline title text. Is is the bit test
 * that IsAny, IsModified and both IsContentModified overloads rely on. The view-node overload
 * falls back to branch results for merged or combined nodes.
 */
using System.Linq;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// True only when every bit of value is set in result: ContentNew|NodeModified tested with
        /// ContentNew is true, and a zero value is always true.
        /// </summary>
        public static bool Is(this NodeComparisonResults result, NodeComparisonResults value)
        {
            return (result & value) == value;
        }

        public static bool IsAny(this NodeComparisonResults result, params NodeComparisonResults[] values)
        {
            // False for an empty list.
            return values.Any(v => result.Is(v));
        }

        public static bool IsModified(this NodeComparisonResults result, bool ignoreDelete = false)
        {
            var ournew = result.Is(NodeComparisonResults.ContentModified) ||
                         result.Is(NodeComparisonResults.ContentNew) ||
                         result.Is(NodeComparisonResults.NodeModified) ||
                         result.Is(NodeComparisonResults.NodeNew) ||
                         result.Is(NodeComparisonResults.MergeModified);

            // With ignoreDelete true, a result whose only flag is ContentRemoved reads as
            // unmodified.
            if (!ignoreDelete)
            {
                ournew = ournew || result.Is(NodeComparisonResults.ContentRemoved);
            }
            return ournew;
        }

        public static bool IsContentModified(this NodeComparisonResults result, bool ignoreDelete = false)
        {
            var ournew =
                result.Is(NodeComparisonResults.ContentModified) ||
                result.Is(NodeComparisonResults.ContentNew);

            if (!ignoreDelete)
            {
                ournew = ournew || result.Is(NodeComparisonResults.ContentRemoved);
            }
            return ournew;
        }

        public static bool IsContentModified(
            this ViewNodeDTO node,
            bool ignoreDelete = false)
        {
            // This check always ignores ContentRemoved, so a bare removal falls through to the
            // branch test.
            if (!node.Stats.ComparisonResults.IsContentModified(true))
            {
                if (node.Node.MergeWithChilds || node.Node.DocumentsCombined)
                {
                    // Branch results count only for merged or combined nodes with at least one
                    // branch page, and there removals do count.
                    if (node.Stats.BranchPageCount > 0)
                    {
                        return node.Stats.BranchComparisonResults.IsModified();
                    }
                }
                return false;
            }
            return true;
        }

        public static bool HasPdfContent(this NodeDTO node)
        {
            return node.HasContent && IsPdfExtension(node.ReferencedFile);
        }

        public static bool HasPdfContent(this ViewNodeDTO node)
        {
            return node.HasContent && IsPdfExtension(node.ReferencedFile);
        }

        public static bool IsPdfExtension(string fileName)
        {
            // Lower-casing first lets "Report.PDF" match, and a null name gives false.
            return 
                fileName != null && 
                fileName.ToLowerInvariant().EndsWith(".pdf");
        }

        public static string Category(this ECodeDTO code)
        {
            // Null for a null code or the name "node". Past this line, Namespace must not be null.
            if (code == null || code.Name == "node") return null;
            if (
                    !(code.Namespace.StartsWith("ectd:") || 
                    code.Namespace.StartsWith("ectd4:")))
                return null;
            // Checked before the namespace, so an internal code under "ectd4:study" gives
            // "internal".
            if (code.Category == "internal") return "internal";
            if (code.Namespace.StartsWith("ectd:ectd") || 
                code.Namespace.StartsWith("ectd4:ich")) return "ectd:ectd";
            // Either prefix family maps to one "ectd:" name, so "ectd4:study" gives "ectd:study".
            // Other accepted namespaces give "ectd:regional".
            if (code.Namespace.StartsWith("ectd:study") || 
                code.Namespace.StartsWith("ectd4:study")) return "ectd:study";
            return "ectd:regional";
        }

        public static bool IsAllowed(this PartUserRights rights, PartUserRights right)
        {
            return (rights & right) == right;
        }

        public static System.Collections.Generic.IEnumerable<string> TitleAttribues(this ViewNodeDTO node)
        {
            // Runs lazily on enumeration, in definition order. For each outline-visible core
            // attribute it yields the first matching attribute's values joined by commas, such as
            // "1,2", and skips absent or empty attributes.
            foreach (var type in node.Node.Definition.CoreAttributes.Where(a =>
                a.ShowInOutline))
            {
                var attr = node.Node.Attributes.FirstOrDefault(a => a.Key == type.Key);
                if (attr != null && attr.Value.Any())
                {
                    yield return string.Join(",", attr.Value.Select(v => v.ToString()));
                }
            }
        }
    }
}

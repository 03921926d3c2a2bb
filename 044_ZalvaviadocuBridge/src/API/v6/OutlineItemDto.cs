/*
 * Abstract base for outline entries such as PartDto. It holds identity, generation, title and
 * sequence, plus a Path that is copied when set and reads as empty rather than null. It also
 * carries review-state permissions, an absolute page and counts summarizing the entry's branch.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.API.v6
{
    public abstract class OutlineItemDto
    {
        private string[] _path;
        public string Id { get; set; }
        public int Generation { get; set; }
        public string Title { get; set; }
        public string Sequence { get; set; }
        public bool HasChildren { get; set; }

        public IEnumerable<string> Path
        {
            get => _path ?? new string[0];
            set => _path = value?.ToArray();
        }

        public bool CanSetReviewState { get; set; }
        public bool CanSetBranchReviewState { get; set; }

        public int AbsolutePage { get; set; }

        public int BranchNodeCount { get; set; }
        public int BranchPageCount { get; set; }
        public int BranchNodesWithContent { get; set; }
        public bool BranchIsModified { get; set; }
    }
}

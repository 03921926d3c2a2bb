/*
 * Orders strings so that runs of digits compare by numeric value, with letters compared
 * case-insensitively. Each string is split once into alternating text and digit parts and cached,
 * then the parts are compared pairwise. The eCTD sequence check uses it to order a sorted
 * dictionary of sequence folder names.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZALVAVIA.eValidator
{
    public class NaturalSortComparer<T> : IComparer<string>, IDisposable
    {
        private bool isAscending;
        /// <summary>
        /// Cache of split results keyed by the original string; it grows with each distinct string
        /// compared until Dispose clears it.
        /// </summary>
        private Dictionary<string, string[]> table = new Dictionary<string, string[]>();

        public NaturalSortComparer(bool inAscendingOrder = true)
        {
            this.isAscending = inAscendingOrder;
        }

        #region IComparer<string> Members
        int IComparer<string>.Compare(string x, string y)
        {

            if (x == y)
                return 0;

            string[] x1, y1;
            if (!this.table.TryGetValue(x, out x1))
            {
                // The capturing group keeps digit runs in the result, so "seq10a" splits to
                // ["seq","10","a"] and "0010" to ["","0010",""]; spaces are removed first.
                x1 = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
                this.table.Add(x, x1);
            }
            if (!this.table.TryGetValue(y, out y1))
            {
                y1 = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
                this.table.Add(y, y1);
            }

            int returnVal;

            // Example: "a2" vs "a10" gives ["a","2",""] vs ["a","10",""]; the first differing part
            // is 2 vs 10, so "a2" sorts first.
            for (int i = 0; i < x1.Length && i < y1.Length; i++)
            {
                if (x1[i] != y1[i])
                {
                    returnVal = PartCompare(x1[i], y1[i]);
                    if (returnVal != 0)
                        return isAscending ? returnVal : -returnVal;
                }
            }
            // When all shared parts are equal, the string with fewer parts returns 1 and sorts
            // after the longer one, reversed when descending.
            if (y1.Length > x1.Length)
            {
                returnVal = 1;
            }
            else if (x1.Length > y1.Length)
            {
                returnVal = -1;
            }
            else
            {
                returnVal = 0;
            }
            return isAscending ? returnVal : -returnVal;
        }

        #endregion
        private static int PartCompare(string left, string right)
        {
            int x, y;
            // A part is compared numerically only if both sides parse as int; a digit run too
            // large for int falls back to text comparison.
            if (!int.TryParse(left, out x))
                return string.Compare(left, right, StringComparison.InvariantCultureIgnoreCase);

            if (!int.TryParse(right, out y))
                return string.Compare(left, right, StringComparison.InvariantCultureIgnoreCase);

            return x.CompareTo(y);
        }

        /// <summary>
        /// After this the cache is null, so the comparer cannot be used again.
        /// </summary>
        public void Dispose()
        {
            table.Clear();
            table = null;
        }
    }
}

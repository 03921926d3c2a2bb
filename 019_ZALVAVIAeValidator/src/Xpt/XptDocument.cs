/*
 * Holds a read transport file: its members in a list, plus the file-level version, operating
 * system and creation and modification timestamps.
 */
using System;
using System.Collections.Generic;

namespace ZALVAVIA.eValidator.Xpt
{
    public class XptDocument
    {
        #region Properties

        public List<XptMember> Members { get; set; } = new List<XptMember>();
        public string SasVersion { get; set; }
        public string OperatingSystem { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModificationDate { get; set; }

        #endregion
    }
}

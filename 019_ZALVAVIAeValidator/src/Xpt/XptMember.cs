/*
 * Holds one member data set: its header fields, its variable descriptions in NameStrs and its
 * observations.
 */
using System;
using System.Collections.Generic;

namespace ZALVAVIA.eValidator.Xpt
{
    public class XptMember
    {
        public bool IsDataSetCreated { get; set; } = false;
        public string DataSetName { get; set; }
        public string SasVersion { get; set; }
        public string OperatingSystem { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModificationDate { get; set; }
        public string DataSetLabel { get; set; }
        public string DataSetType { get; set; }
        /// <summary>
        /// The CSV writer and the value search both walk this list in order and use its entries as
        /// keys into each observation's values.
        /// </summary>
        public List<XptNameStr> NameStrs { get; set; } = new List<XptNameStr>();
        public List<XptObservation> Observations { get; set; } = new List<XptObservation>();
    }
}

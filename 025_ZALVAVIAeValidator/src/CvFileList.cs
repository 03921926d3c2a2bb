/*
 * Serializes as a root element with repeated cv children and answers lookups over the loaded files
 * by exact oid, oid prefix, oid plus code, or all entries. Exact lookups use a dictionary built
 * either in the constructor or lazily on the first GetByOid call after deserialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ZALVAVIA.eValidator
{
    [XmlRoot("root")]
    public class CvFileList
    {
        [XmlElement("cv")]
        public CvFile[] CvFiles;

        private Dictionary<string, CvFile> _cvOidDictionary;

        /// <summary>
        /// Used by XmlSerializer; the identifier dictionary is built on the first GetByOid call on
        /// such an instance.
        /// </summary>
        public CvFileList()
        {
        }

        public CvFileList(IEnumerable<CvFile> cvFiles)
        {
            CvFiles = cvFiles.ToArray();
            // Files with a null oid or the oid "na" are left out, and ToDictionary throws
            // ArgumentException if two remaining files share an oid.
            _cvOidDictionary = CvFiles.Where(cv => cv.Oid != null && !cv.Oid.Equals("na")).ToDictionary(cv => cv.Oid);
        }

        public IEnumerable<CvFile> GetByOidStart(string startOfOid)
        {
            // The prefix search scans the array directly, so files with oid "na" are still
            // returned; an empty prefix yields nothing rather than every file.
            return string.IsNullOrEmpty(startOfOid) ? Enumerable.Empty<CvFile>() : CvFiles.Where(cv => cv.Oid != null && cv.Oid.StartsWith(startOfOid));
        }

        public CvFile GetByOid(string oid)
        {
            if (string.IsNullOrEmpty(oid))
            {
                return null;
            }

            // This uses the same filter as the constructor, so deserialized and directly built
            // instances resolve the same oids.
            if (_cvOidDictionary == null)
            {
                _cvOidDictionary = CvFiles.Where(cv => cv.Oid != null && !cv.Oid.Equals("na")).ToDictionary(cv => cv.Oid);
            }

            if (!_cvOidDictionary.TryGetValue(oid, out var result))
            {
                return null;
            }

            return result;
        }

        public CvEntry GetByOidAndCode(string oid, string code)
        {
            var cvFile = GetByOid(oid);
            if (cvFile == null)
            {
                return null;
            }

            // The code comparison is exact and case-sensitive, and the first matching entry wins
            // when codes repeat.
            return cvFile.CvEntries.FirstOrDefault(entry => entry.Code.Equals(code));
        }

        public IEnumerable<CvEntry> GetAllEntries()
        {
            // Entries from every file are flattened in array order, including files the oid
            // dictionary leaves out.
            return CvFiles.SelectMany(cv => cv.CvEntries);
        }
    }
}

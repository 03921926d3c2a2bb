/*
 * Adapts the static CSV writer to the reader's callbacks. It holds the output writer, separator
 * and meta-data flag, writes one header row per member and writes one row per observation.
 */
using System.IO;

namespace ZALVAVIA.eValidator.Xpt
{
    internal class XptCsvConvertingJob
    {
        private readonly StreamWriter _writer;
        private readonly string _separationString;
        private readonly bool _onlyMetaData;

        internal XptCsvConvertingJob(StreamWriter writer, string separationString, bool onlyMetaData)
        {
            _writer = writer;
            _separationString = separationString;
            _onlyMetaData = onlyMetaData;
        }

        internal bool WriteHeaders(XptMember member)
        {
            XptCsvWriter.WriteHeaders(member, _writer, _separationString);
            // The header row is always written, and false is returned only when meta-data alone
            // was asked for.
            return !_onlyMetaData;
        }

        internal bool WriteObservation(XptMember member, XptObservation observation)
        {
            XptCsvWriter.WriteObservation(member, _writer, observation, _separationString);
            return true;
        }
    }
}

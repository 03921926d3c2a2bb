/*
 * Turns a transport file into CSV. ConvertToCsv wires a reader to a converting job, whose
 * callbacks write a header row of variable names for each member and then one row per observation.
 * Both rows follow NameStrs order, and fields are quoted when needed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZALVAVIA.eValidator.Xpt
{
    internal class XptCsvWriter
    {
        public static void ConvertToCsv(Stream inputStream, Stream outputStream, string separationString, bool onlyMetaData)
        {
            // A null or empty separator falls back to a comma.
            if(string.IsNullOrEmpty(separationString))
                separationString = ",";

            // Disposing the StreamWriter also closes outputStream, so the caller's stream is
            // closed when this method returns.
            using (var writer = new StreamWriter(outputStream))
            {
                var job = new XptCsvConvertingJob(writer, separationString, onlyMetaData);
                var reader = new XptReader(nameStrReadFunction : job.WriteHeaders, observationCheckFunction : job.WriteObservation, fileAlignedCharColumns : true);
                reader.ReadDocument(inputStream);
            }
        }

        internal static void WriteHeaders(XptMember xptMember, StreamWriter writer, string separationString)
        {
            writer.WriteLine(string.Join(separationString,
                xptMember.NameStrs.Select(str => QuoteCsvField(str.Name, separationString))));
        }

        internal static string QuoteCsvField(string value, string separationString)
        {
            // A comma always forces quoting, even when another separator is in use, and embedded
            // quotes are doubled, so a"b becomes "a""b".
            if (value.Contains(",") || 
                value.Contains("\"") || 
                value.Contains("\r") || 
                value.Contains("\n") ||
                value.Contains(separationString))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\"");
                foreach (var nextChar in value)
                {
                    sb.Append(nextChar);
                    if (nextChar == '"')
                        sb.Append("\"");
                }
                sb.Append("\"");

                return sb.ToString();
            }

            return value;
        }

        internal  static void WriteObservation(XptMember xptMember, StreamWriter writer, XptObservation xptObservation, string separationString)
        {
            var fields = new List<string>(xptMember.NameStrs.Count);

            foreach (var nameStr in xptMember.NameStrs)
            {
                // Fields follow the same NameStrs order as the header row, so each value lines up
                // under its column name.
                fields.Add(QuoteCsvField(xptObservation.Values[nameStr].ToString(), separationString));
            }

            writer.WriteLine(string.Join(separationString, fields));
        }
    }
}

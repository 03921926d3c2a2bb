/*
 * Maps report contexts to a report_context row plus four child tables keyed by job_id, and each
 * public method opens its own connection. Create, Persist and Delete run in one transaction each.
 * Write rewrites the context row, then replaces all child rows and renumbers group and finding ids
 * from 1. Load reads the matching context rows first, then each child table per context, and
 * attaches findings to groups by the stored group id. The inherited CurrentContext is set by
 * Create and by GetReportContext(jobId) for the current job, and cleared by Delete. Persist and
 * the four-argument lookup leave it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;
using Npgsql;
using Zalvavia.JobManagementServices.Report.Contracts.v1;

namespace ZALVAVIA.Automator.ReportStorage
{
    /// <summary>
    /// Report storage in the reporting database (ADO.NET, provider from the connection string
    /// settings). A report context is stored per job with its finding groups, findings,
    /// attributes and severities; the tables are those of ReportStorage.sql (PostgreSQL). All values go in as
    /// parameters.
    /// </summary>
    public class ZalvaviaDataReportStorage : BaseReportStorage
    {
        /// <summary>
        /// Maps a language code, case-insensitively, to a column of report_translation. Only these
        /// fixed values are ever joined into the SQL text.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "en", "en" }, { "de", "de" }, { "fr", "fr" }, { "ja", "ja" }, { "zh", "zh" }, { "pl", "pl" }, { "ru", "ru" }
        };

        /// <summary>
        /// Load reads the columns by ordinal in exactly this order, so a change here must be
        /// matched there.
        /// </summary>
        private const string SelectContext = "SELECT job_id, translation_context, translation_revision, application, sequence, job_description, report_description, base_path, report_path, created_utc, runtime, profile, user_id, result_ok_color, report_structure FROM report_context";

        private readonly ConnectionStringSettings _connectionStringSettings;
        private readonly DbProviderFactory _factory;

        public ZalvaviaDataReportStorage(ConnectionStringSettings connectionStringSettings)
        {
            // Null settings fail here at construction, not later at the first Open.
            _connectionStringSettings = connectionStringSettings ?? throw new ArgumentNullException(nameof(connectionStringSettings));
            // Npgsql is not registered machine-wide on the .NET Framework, so its factory is taken
            // directly; other providers (System.Data.SqlClient by default) come from the registry.
            _factory = string.Equals(connectionStringSettings.ProviderName, "Npgsql", StringComparison.OrdinalIgnoreCase)
                ? NpgsqlFactory.Instance
                : DbProviderFactories.GetFactory(string.IsNullOrEmpty(connectionStringSettings.ProviderName) ? "System.Data.SqlClient" : connectionStringSettings.ProviderName);
        }

        /// <summary>
        /// Stores a new report context. A job that already has one (a resumed job) keeps it, gets
        /// the finding groups it lacks, and goes on with it.
        /// </summary>
        public override ReportContext Create(ReportContext reportContext)
        {
            // Connection and transaction are disposed at the end of the block. If anything throws
            // before Commit, disposing the uncommitted transaction rolls it back.
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                // This read runs inside the same transaction, so the existence check and the write
                // see the same state.
                var existing = Load(connection, transaction, "WHERE job_id = @job_id", "job_id", reportContext.JobId).FirstOrDefault();
                if (existing != null)
                {
                    // Existing groups keep their stored state, and only new FindingIds are
                    // appended. Example: stored ids {a, b}, incoming {b, c} gives {a, b, c}, with
                    // b as stored.
                    existing.FindingGroups.AddRange(reportContext.FindingGroups.Where(group => existing.FindingGroups.All(g => g.FindingId != group.FindingId)));
                    // From here on, the stored context replaces the argument. Callers must use the
                    // return value, because the object they passed is not the one kept.
                    reportContext = existing;
                }

                // The row is inserted only when none existed. In both cases Write rewrites every
                // child row from the merged list.
                Write(connection, transaction, reportContext, existing == null);
                transaction.Commit();
            }

            CurrentContext = reportContext;
            return reportContext;
        }

        public override void Persist(ReportContext updatedContext, bool removePrevious)
        {
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                // removePrevious deletes the context row as well as its children, so exists below
                // is false and the context is inserted anew. Without it, an existing row is
                // updated in place.
                if (removePrevious) DeleteRows(connection, transaction, updatedContext.JobId);
                // Convert.ToInt32 accepts COUNT(*) whether the provider returns it as int or long.
                var exists = Convert.ToInt32(Command(connection, transaction, "SELECT COUNT(*) FROM report_context WHERE job_id = @job_id", "job_id", updatedContext.JobId).ExecuteScalar()) > 0;
                Write(connection, transaction, updatedContext, !exists);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Reads a job's report context; for the job being written it becomes the current one.
        /// </summary>
        public override ReportContext GetReportContext(string jobId)
        {
            ReportContext reportContext;
            using (var connection = Open())
            {
                // Without a transaction, this reads only committed state.
                reportContext = Load(connection, null, "WHERE job_id = @job_id", "job_id", jobId).FirstOrDefault();
            }

            // The loaded context becomes current only when none is set or it belongs to the same
            // job. Other jobs are returned without changing it. This check is plain string
            // equality, so null and "" differ here.
            if (reportContext != null && (CurrentContext == null || CurrentContext.JobId == jobId)) CurrentContext = reportContext;
            return reportContext;
        }

        /// <summary>
        /// The report named after its profile, of a job or else the latest of an application
        /// (and sequence).
        /// </summary>
        public override ReportContext GetReportContext(string jobId, string reportName, string application = null, string sequence = null)
        {
            using (var connection = Open())
            {
                if (!string.IsNullOrEmpty(jobId))
                {
                    // With a job id, application and sequence are ignored.
                    return Load(connection, null, "WHERE job_id = @job_id AND profile = @profile", "job_id", jobId, "profile", reportName).FirstOrDefault();
                }

                // Without a job id, the newest context by created_utc wins. A null application
                // goes in as DBNull, and application = NULL is never true in SQL, so the result is
                // then null.
                return string.IsNullOrEmpty(sequence)
                    ? Load(connection, null, "WHERE application = @application AND profile = @profile ORDER BY created_utc DESC", "application", application, "profile", reportName).FirstOrDefault()
                    : Load(connection, null, "WHERE application = @application AND sequence = @sequence AND profile = @profile ORDER BY created_utc DESC", "application", application, "sequence", sequence, "profile", reportName).FirstOrDefault();
            }
        }

        /// <summary>
        /// The application's reports as &lt;application name=".."&gt; with one &lt;sequence&gt;
        /// element per stored report.
        /// </summary>
        public override string GetAppSequencesFromDatabase(string application)
        {
            // A null application still yields an element, named "".
            var xApplication = new XElement("application", new XAttribute("name", application ?? ""));
            using (var connection = Open())
            using (var reader = Command(connection, null, "SELECT sequence, job_id, profile, created_utc FROM report_context WHERE application = @application ORDER BY sequence, created_utc", "application", application).ExecuteReader())
            {
                while (reader.Read())
                {
                    // NULL sequence, profile or date become empty attributes. job_id is read
                    // without a null check. SpecifyKind labels the date as UTC without shifting
                    // it, so the "o" format ends in "Z".
                    xApplication.Add(new XElement("sequence",
                        new XAttribute("name", reader.IsDBNull(0) ? "" : reader.GetString(0)),
                        new XAttribute("job_id", reader.GetString(1)),
                        new XAttribute("report_name", reader.IsDBNull(2) ? "" : reader.GetString(2)),
                        new XAttribute("created_utc", reader.IsDBNull(3) ? "" : DateTime.SpecifyKind(reader.GetDateTime(3), DateTimeKind.Utc).ToString("o"))));
                }
            }

            return xApplication.ToString();
        }

        public override void Delete(ReportContext reportContext)
        {
            // A null context is a no-op, so CurrentContext is left alone as well.
            if (reportContext == null) return;

            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                // Child rows go first and the context row last, all in one transaction.
                DeleteRows(connection, transaction, reportContext.JobId);
                transaction.Commit();
            }

            // CurrentContext is cleared only for the same object reference. The rows are deleted
            // either way.
            if (ReferenceEquals(CurrentContext, reportContext)) CurrentContext = null;
        }

        public override string GetTranslation(string context, int revision, string i18N, string language)
        {
            // The column is one of the fixed language columns, never taken from the input.
            if (!LanguageColumns.TryGetValue(language ?? "", out var column)) column = "en";

            using (var connection = Open())
            {
                // Only the parameters carry user input; the column name is one of the fixed values
                // above.
                var text = Command(connection, null, "SELECT " + column + " FROM report_translation WHERE context = @context AND revision = @revision AND i18n = @i18n", "context", context, "revision", revision, "i18n", i18N).ExecuteScalar() as string;
                // ExecuteScalar gives null when no row matches and DBNull for a NULL column. "as
                // string" turns both into null, and the key itself is returned. An empty text
                // falls back to the key too.
                return string.IsNullOrEmpty(text) ? i18N : text;
            }
        }

        public override int GetCurrentRevision(string contextIdentifier)
        {
            using (var connection = Open())
            {
                var revision = Command(connection, null, "SELECT MAX(revision) FROM report_translation WHERE context = @context", "context", contextIdentifier).ExecuteScalar();
                // MAX over no rows yields NULL, so a context without translations has revision 0.
                // Convert.ToInt32 copes with whatever integer type the provider returns.
                return revision == null || revision is DBNull ? 0 : Convert.ToInt32(revision);
            }
        }

        #region database

        private DbConnection Open()
        {
            // The caller owns the opened connection and must dispose it; every caller here wraps
            // it in using.
            var connection = _factory.CreateConnection();
            connection.ConnectionString = _connectionStringSettings.ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// A command with its parameters given as name, value pairs (null goes in as DBNull).
        /// </summary>
        private static DbCommand Command(DbConnection connection, DbTransaction transaction, string sql, params object[] parameters)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            // Arguments are read as name/value pairs, and a trailing odd element is ignored.
            // Example: ("job_id", "J1", "profile", null) gives @job_id = "J1" and @profile =
            // DBNull.
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                var parameter = command.CreateParameter();
                // The "@" prefix is added here, so callers pass bare names that match the
                // @-placeholders in the SQL.
                parameter.ParameterName = "@" + parameters[i];
                parameter.Value = parameters[i + 1] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }

            return command;
        }

        private static void DeleteRows(DbConnection connection, DbTransaction transaction, string jobId, bool childrenOnly = false)
        {
            // The table names are a fixed list, never input. Child tables are cleared before the
            // context row.
            foreach (var table in new[] { "report_finding", "report_finding_group", "report_attribute_value", "report_severity" })
            {
                Command(connection, transaction, "DELETE FROM " + table + " WHERE job_id = @job_id", "job_id", jobId).ExecuteNonQuery();
            }

            // Write passes childrenOnly so that the context row it has just written survives.
            if (!childrenOnly) Command(connection, transaction, "DELETE FROM report_context WHERE job_id = @job_id", "job_id", jobId).ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the context row (insert or update) and replaces its finding groups, findings,
        /// attributes and severities; group and finding ids are numbered per job.
        /// </summary>
        private static void Write(DbConnection connection, DbTransaction transaction, ReportContext reportContext, bool insert)
        {
            // A flat name/value list in the shape Command expects. job_id must stay first, because
            // the UPDATE skips the first column and filters on it.
            var values = new object[]
            {
                "job_id", reportContext.JobId, "translation_context", reportContext.TranslationContext, "translation_revision", reportContext.TranslationRevision,
                "application", reportContext.Application, "sequence", reportContext.Sequence, "job_description", reportContext.JobDescription,
                "report_description", reportContext.ReportDescription, "base_path", reportContext.BasePath, "report_path", reportContext.ReportPath,
                "created_utc", reportContext.CreatedUtc, "runtime", reportContext.Runtime, "profile", reportContext.Profile, "user_id", reportContext.UserId,
                "result_ok_color", reportContext.ResultOkColor, "report_structure", reportContext.ReportStructure
            };
            // The names come from the even positions: 15 pairs give 15 columns.
            var columns = Enumerable.Range(0, values.Length / 2).Select(i => (string)values[2 * i]).ToList();

            // The UPDATE sets every column except job_id. Its affected-row count is not checked,
            // so updating a missing row silently writes nothing.
            var sql = insert
                ? "INSERT INTO report_context (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select(c => "@" + c)) + ")"
                : "UPDATE report_context SET " + string.Join(", ", columns.Skip(1).Select(c => c + " = @" + c)) + " WHERE job_id = @job_id";
            Command(connection, transaction, sql, values).ExecuteNonQuery();

            // All child rows are removed and rewritten from the in-memory lists. A group removed
            // in memory therefore disappears from the database too.
            DeleteRows(connection, transaction, reportContext.JobId, true);

            // Ids restart at 1 on every write and are written back onto the objects. Finding ids
            // run across all groups: groups with 2 and 1 findings get group ids 1 and 2, finding
            // ids 1 to 3, and the third finding gets FindingGroupIdFk 2.
            long groupId = 0, findingId = 0;
            foreach (var group in reportContext.FindingGroups)
            {
                // The caller's objects are changed in place, so after a write they carry the job
                // id and their new ids.
                group.JobId = reportContext.JobId;
                group.Id = ++groupId;
                Command(connection, transaction,
                    "INSERT INTO report_finding_group (job_id, id, type, parent_id, idx, finding_id, finding_name, severity, completed, show_in_summary) VALUES (@job_id, @id, @type, @parent_id, @idx, @finding_id, @finding_name, @severity, @completed, @show_in_summary)",
                    "job_id", group.JobId, "id", group.Id, "type", (int)group.Type, "parent_id", group.ParentId, "idx", group.Index, "finding_id", group.FindingId,
                    "finding_name", group.FindingName, "severity", group.Severity, "completed", group.Completed, "show_in_summary", group.ShowInSummary).ExecuteNonQuery();

                foreach (var finding in group.Findings)
                {
                    finding.FindingGroupIdFk = group.Id;
                    finding.Id = ++findingId;
                    Command(connection, transaction,
                        "INSERT INTO report_finding (job_id, id, finding_group_id, subject, subject_code, item_type, item_id, detail, finding_count) VALUES (@job_id, @id, @finding_group_id, @subject, @subject_code, @item_type, @item_id, @detail, @finding_count)",
                        "job_id", group.JobId, "id", finding.Id, "finding_group_id", group.Id, "subject", finding.Subject, "subject_code", finding.SubjectCode,
                        "item_type", finding.ItemType, "item_id", finding.ItemId, "detail", finding.Detail, "finding_count", finding.Count).ExecuteNonQuery();
                }
            }

            // Attributes and severities have no generated id. They are inserted as they stand,
            // once per write, after the child tables were cleared.
            foreach (var attribute in reportContext.AttributeValues)
            {
                Command(connection, transaction,
                    "INSERT INTO report_attribute_value (job_id, attribute_key, attribute_index, attribute_value) VALUES (@job_id, @attribute_key, @attribute_index, @attribute_value)",
                    "job_id", reportContext.JobId, "attribute_key", attribute.Key, "attribute_index", attribute.Index, "attribute_value", attribute.Value).ExecuteNonQuery();
            }

            foreach (var severity in reportContext.Severities)
            {
                Command(connection, transaction,
                    "INSERT INTO report_severity (job_id, severity_level, name, color, finding_count) VALUES (@job_id, @severity_level, @name, @color, @finding_count)",
                    "job_id", reportContext.JobId, "severity_level", severity.Level, "name", severity.Name, "color", severity.Color, "finding_count", severity.Count).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Report contexts matching the where clause, each with all its aggregates.
        /// </summary>
        private static List<ReportContext> Load(DbConnection connection, DbTransaction transaction, string where, params object[] parameters)
        {
            var reportContexts = new List<ReportContext>();
            // The where clause is joined into the SQL text, and callers pass only fixed literals,
            // with values as parameters. All context rows are read and the reader is closed before
            // the child queries, since a connection generally allows only one open reader at a
            // time.
            using (var reader = Command(connection, transaction, SelectContext + " " + where, parameters).ExecuteReader())
            {
                while (reader.Read())
                {
                    // job_id, translation_revision and runtime are read directly, so a NULL in
                    // them throws. Nullable text columns go through GetString.
                    reportContexts.Add(new ReportContext
                    {
                        JobId = reader.GetString(0),
                        TranslationContext = GetString(reader, 1),
                        TranslationRevision = reader.GetInt32(2),
                        Application = GetString(reader, 3),
                        Sequence = GetString(reader, 4),
                        JobDescription = GetString(reader, 5),
                        ReportDescription = GetString(reader, 6),
                        BasePath = GetString(reader, 7),
                        ReportPath = GetString(reader, 8),
                        CreatedUtc = reader.IsDBNull(9) ? (DateTime?)null : reader.GetDateTime(9),
                        Runtime = reader.GetInt32(10),
                        Profile = GetString(reader, 11),
                        UserId = reader.IsDBNull(12) ? (int?)null : reader.GetInt32(12),
                        ResultOkColor = GetString(reader, 13),
                        ReportStructure = GetString(reader, 14)
                    });
                }
            }

            foreach (var reportContext in reportContexts)
            {
                // Maps the stored group id to its group, so the findings below can be attached to
                // it.
                var groups = new Dictionary<long, FindingGroup>();
                using (var reader = Command(connection, transaction, "SELECT id, type, parent_id, idx, finding_id, finding_name, severity, completed, show_in_summary FROM report_finding_group WHERE job_id = @job_id ORDER BY id", "job_id", reportContext.JobId).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var group = new FindingGroup
                        {
                            JobId = reportContext.JobId,
                            Id = reader.GetInt64(0),
                            Type = (StructureType)reader.GetInt32(1),
                            ParentId = GetString(reader, 2),
                            Index = reader.GetInt32(3),
                            FindingId = reader.GetString(4),
                            FindingName = GetString(reader, 5),
                            Severity = reader.GetInt32(6),
                            Completed = reader.GetBoolean(7),
                            ShowInSummary = reader.GetBoolean(8)
                        };
                        // A repeated group id for one job makes Dictionary.Add throw.
                        groups.Add(group.Id, group);
                        reportContext.FindingGroups.Add(group);
                    }
                }

                using (var reader = Command(connection, transaction, "SELECT id, finding_group_id, subject, subject_code, item_type, item_id, detail, finding_count FROM report_finding WHERE job_id = @job_id ORDER BY id", "job_id", reportContext.JobId).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A finding whose group id has no group throws KeyNotFoundException.
                        // Findings keep the order of their ids within each group.
                        groups[reader.GetInt64(1)].Findings.Add(new Finding
                        {
                            Id = reader.GetInt64(0),
                            FindingGroupIdFk = reader.GetInt64(1),
                            Subject = GetString(reader, 2),
                            SubjectCode = GetString(reader, 3),
                            ItemType = GetString(reader, 4),
                            ItemId = GetString(reader, 5),
                            Detail = GetString(reader, 6),
                            Count = reader.GetInt32(7)
                        });
                    }
                }

                // Attribute values come back sorted by key, then by index, not in the order they
                // were written.
                using (var reader = Command(connection, transaction, "SELECT attribute_key, attribute_index, attribute_value FROM report_attribute_value WHERE job_id = @job_id ORDER BY attribute_key, attribute_index", "job_id", reportContext.JobId).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        reportContext.AttributeValues.Add(new ReportAttributeValue { JobId = reportContext.JobId, Key = reader.GetString(0), Index = reader.GetInt32(1), Value = GetString(reader, 2) });
                    }
                }

                using (var reader = Command(connection, transaction, "SELECT severity_level, name, color, finding_count FROM report_severity WHERE job_id = @job_id ORDER BY severity_level", "job_id", reportContext.JobId).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        reportContext.Severities.Add(new ReportSeverity { JobId = reportContext.JobId, Level = reader.GetInt32(0), Name = GetString(reader, 1), Color = GetString(reader, 2), Count = reader.GetInt32(3) });
                    }
                }
            }

            return reportContexts;
        }

        private static string GetString(DbDataReader reader, int ordinal)
        {
            // Turns a NULL column into a null string instead of letting GetString throw.
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }

        #endregion
    }
}

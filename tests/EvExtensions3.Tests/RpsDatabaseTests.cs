/*
 * Checks the submission cache kept in PostgreSQL, on the server named by ENTERPRISE_PG or a local
 * default. RunOnDatabase probes the server, starts the engine on one sequence of an application,
 * points its cache at the database through two runtime variables, and runs the profile. The test
 * runs a first application on sequence 2 and reads its stored sequence numbers back with its own
 * query. It then runs a second application whose only submission unit reuses an id of the first,
 * and expects the global-scope check to resolve that id to the first application.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.RpsTests;

namespace Enterprise.Tests
{
    /// <summary>
    /// The submission cache in PostgreSQL (ENTERPRISE_PG, default: the local evcache database).
    /// </summary>
    public class RpsDatabaseTests
    {
        private static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("ENTERPRISE_PG") ?? "Host=127.0.0.1;Port=5432;Database=evcache;Username=evcache;Password=evcache";

        private static DbConnection Open()
        {
            // The provider is looked up by the invariant name "Npgsql". This lookup is outside the
            // try, so a missing provider registration surfaces unwrapped.
            var connection = DbProviderFactories.GetFactory("Npgsql").CreateConnection();
            connection.ConnectionString = ConnectionString;
            try
            {
                connection.Open();
            }
            catch (Exception e)
            {
                // The original exception is kept as InnerException, and its message is appended
                // after the connection string that was tried.
                throw new InvalidOperationException("PostgreSQL is needed for the database submission cache (ENTERPRISE_PG=\"" + ConnectionString + "\"): " + e.Message, e);
            }
            return connection;
        }

        private static EngineContainer RunOnDatabase(RpsApplication app, string rules, int sequence)
        {
            // The connection is opened and closed at once only to fail early, with Open's message,
            // when the server cannot be reached.
            Open().Dispose();
            var engine = StartWithProfile(Profile(rules, "RPS"), app.Folder, sequence.ToString());
            // Both cache variables are set after the engine starts and before RunProfile, so the
            // profile's rules run against the database cache.
            engine.RuntimeData.Set("r_submission_cache", "database");
            engine.RuntimeData.Set("r_submission_cache_db_connection_string_settings", new ConnectionStringSettings("submission_cache", ConnectionString, "Npgsql"));
            engine.RunProfile();
            return engine;
        }

        [Fact]
        public void DatabaseCacheStoresSequencesAndFindsSubmissionUnitIdOfAnotherApplication()
        {
            var first = new RpsApplication();
            var engine = RunOnDatabase(first, Scope(first) + Rule("P", "{D604188A-DD86-4542-AC02-79FC1821986D}", "save_success_to", "r_ok_P", "save_error_to", "", "report_error", "true"), 2);
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_ok_S"));
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_ok_P"));
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                // Ordering makes the two reads come back as "1" then "2". A missing row reads as
                // null and fails the comparison.
                command.CommandText = "SELECT sequence_number FROM sc_submission_unit WHERE application_id_extension = @p0 ORDER BY sequence_number";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "p0";
                parameter.Value = first.Number;
                command.Parameters.Add(parameter);
                using (var reader = command.ExecuteReader())
                    Assert.Equal(new[] { "1", "2" }, Enumerable.Range(0, 2).Select(_ => reader.Read() ? reader.GetString(0) : null));
            }

            // another application whose first submission unit reuses the id of the first one's sequence 2
            var second = new RpsApplication(number: first.Number == "999999" ? "100000" : (int.Parse(first.Number) + 1).ToString(), submissionUnitIds: new[] { first.SubmissionUnitIds[1] }, sequences: 1);
            // The second application's number is the first plus one, so 123456 gives 123457, and
            // 999999 wraps to 100000 to keep six digits. It runs on its only sequence, 1.
            engine = RunOnDatabase(second, Scope(second, 1) + Check("U1", "{716945E1-B8A1-4549-93EB-F906FAA4E9AA}", "use_global_scope", "true"), 1);

            Assert.Equal(true, engine.RuntimeData.Get<object>("r_ok_S"));
            var item = Result(engine, "U1").Element("item");
            // target_id joins the unit id, the owning application's number and the sequence with
            // '|'. The reused id must therefore point to sequence 2 of the first application.
            Assert.Equal(first.SubmissionUnitIds[1] + "|" + first.Number + "|2", (string)item.Attribute("target_id"));
        }
    }
}

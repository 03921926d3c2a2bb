/*
 * Runs the archive, checksum, configuration, lock and password actions through the test engine.
 * Each test builds its inputs in a fresh temp folder and joins several Rule strings into one
 * profile for Run. It then checks the variables the rules saved and the findings they reported.
 * The assertions depend on rules running in the order they are joined: Z2 and Z3 extract the zip
 * that Z1 writes, and U4 to U6 work on the lock file that U3 creates. The last test starts a timer
 * thread that releases a held file while the engine waits on it.
 */
using System.IO;
using System.IO.Compression;
using Xunit;
using static Enterprise.Tests.ActionsHost;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// Action identifiers passed as the second argument of Rule. Extract is reused by Z2, Z3,
        /// Z5 and Z6, so one action covers zip, tar.gz and plain gzip input.
        /// </summary>
        private const string Extract = "{0A6FBE5F-7764-4959-8E09-92294F27606A}";
        private const string CreateZip = "{9F7943DF-0E24-46CA-887C-6F53FBA46389}";
        private const string CreateTarGz = "{3E1FE452-B92B-4F72-86AF-151135F92E02}";

        [Fact]
        public void ArchivesAreCreatedAndExtracted()
        {
            // The source tree holds a top-level file and a nested one, so each round trip can be
            // checked for both depths.
            var dir = NewTempFolder("archives");
            var src = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "A");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "B");
            // ex receives every successful extraction; wrong is a separate target used only by the
            // rule with the bad password.
            var ex = Directory.CreateDirectory(Path.Combine(dir, "ex")).FullName;
            var wrong = Directory.CreateDirectory(Path.Combine(dir, "wrong")).FullName;
            // A gzip of one file rather than an archive, which makes Z6 write a single file named
            // without the .gz suffix.
            using (var gz = new GZipStream(File.Create(Path.Combine(dir, "note.txt.gz")), CompressionMode.Compress))
                gz.Write(new byte[] { 0x4e, 0x21 }, 0, 2);

            // Z1 zips src with a password and Z2 unpacks it with the same one. Z3 uses a different
            // password with report_error, so it must fail. Z4 and Z5 round trip a tar.gz, and Z6
            // gunzips the single file.
            var engine = Run(
                Rule("Z1", CreateZip, "path", src, "zip_name", Path.Combine(dir, "x.zip"), "password", "secret", "save_success_to", "r_zipped") +
                Rule("Z2", Extract, "file", Path.Combine(dir, "x.zip"), "extract_to", ex, "use_file_name_as_root_folder", "true", "password", "secret", "save_path_name_to", "r_zip_dir", "save_success_to", "r_unzipped") +
                Rule("Z3", Extract, "file", Path.Combine(dir, "x.zip"), "extract_to", wrong, "password", "guess", "report_error", "true", "save_success_to", "r_guessed") +
                Rule("Z4", CreateTarGz, "path", src, "archive_name", Path.Combine(dir, "y.tar.gz"), "save_success_to", "r_tarred") +
                Rule("Z5", Extract, "file", Path.Combine(dir, "y.tar.gz"), "extract_to", ex, "use_file_name_as_root_folder", "true", "save_success_to", "r_untarred") +
                Rule("Z6", Extract, "file", Path.Combine(dir, "note.txt.gz"), "extract_to", ex, "save_success_to", "r_gunzipped"));

            Assert.Equal("true", engine.Var("r_zipped"));
            Assert.Equal("true", engine.Var("r_unzipped"));
            // With use_file_name_as_root_folder the archive name minus its extension becomes the
            // root folder, so x.zip unpacks into ex/x, and that folder is the path saved to
            // r_zip_dir.
            Assert.Equal(Path.Combine(ex, "x"), engine.Var("r_zip_dir"));
            Assert.Equal("B", File.ReadAllText(Path.Combine(ex, "x", "sub", "b.txt")));
            // A wrong password yields false rather than an exception, and report_error makes the
            // failure produce exactly one finding for Z3.
            Assert.Equal("false", engine.Var("r_guessed"));
            Assert.Single(engine.Report().Findings("Z3"));
            Assert.Equal("true", engine.Var("r_tarred"));
            Assert.Equal("true", engine.Var("r_untarred"));
            // y.tar.gz unpacks into a folder named y.tar, so only the last extension is removed
            // from the archive name.
            Assert.Equal("A", File.ReadAllText(Path.Combine(ex, "y.tar", "a.txt")));
            Assert.Equal("true", engine.Var("r_gunzipped"));
            // The two bytes written into the gzip stream come back as the text of the extracted
            // file.
            Assert.Equal("N!", File.ReadAllText(Path.Combine(ex, "note.txt")));
        }

        [Fact]
        public void ChecksumConfigLocksAndDecryptionTest()
        {
            var dir = NewTempFolder("utilities");
            var config = Path.Combine(dir, "profile.config");
            // p_cfg_a has a value and p_cfg_b is present but empty, while p_cfg_c, which U2
            // requires, is absent.
            File.WriteAllText(config, "<settings><setting name=\"p_cfg_a\">1</setting><setting name=\"p_cfg_b\"></setting></settings>");
            // The locks folder does not exist yet; U3's create_lock_folder has to create it.
            var locks = Path.Combine(dir, "locks");

            // U3 sets lock L1 and U4 checks the text of the lock file against a regex. U5 asks for
            // the same lock again and must fail. U6 releases it. U7 passes a password value that
            // was never encrypted.
            var engine = Run(
                Rule("U1", "{3A4DF182-12D8-4091-8CF9-E01F92EAD455}", "source_string", "abc", "algorithm", "sha256", "save_checksum_to", "r_sha") +
                Rule("U2", "{65C76FA3-DDD4-42B8-B064-24F73D103A39}", "config_file", config, "variables_required", "p_cfg_a,p_cfg_c", "report_empty_as_error", "true", "save_success_to", "r_cfg_ok", "save_error_to", "r_cfg_error") +
                Rule("U3", "{13D7D8C0-2049-4C22-AA45-80ED4E71633E}", "lock_name", "L1", "lock_path", locks, "create_lock_folder", "true", "save_success_to", "r_locked") +
                Rule("U4", "{CDEF3524-5032-47D4-9F11-EF9697DC2E05}", "file", Path.Combine(locks, "L1"), "regex_for_content", "^\\?$", "save_success_to", "r_lock_file", "save_result_to", "") +
                Rule("U5", "{13D7D8C0-2049-4C22-AA45-80ED4E71633E}", "lock_name", "L1", "lock_path", locks, "save_error_to", "r_lock_again") +
                Rule("U6", "{50D8CDBA-52AD-4D2C-8CE6-B34F156D8CAB}", "lock_name", "L1", "lock_path", locks, "save_success_to", "r_released") +
                Rule("U7", "{01FE5814-2543-4F14-8F4F-A18EA4F33756}", "password", "not-encrypted"));

            // The expected SHA-256 digest of "abc" as lowercase hex with no separators, which
            // fixes the output format of the checksum action.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", engine.Var("r_sha"));
            // Values from the config file are loaded even though the check fails.
            Assert.Equal("1", engine.Var("p_cfg_a"));
            Assert.Equal("false", engine.Var("r_cfg_ok"));
            // r_cfg_ok is false because p_cfg_c is missing and, with report_empty_as_error,
            // because p_cfg_b is empty. The error text lists missing names, then empty names,
            // joined by a vertical bar.
            Assert.Equal("Missing variables: p_cfg_c|Empty variables: p_cfg_b", engine.Var("r_cfg_error"));
            Assert.Equal("true", engine.Var("r_locked"));
            Assert.Equal("true", engine.Var("r_lock_file"));
            // A lock name already held makes the second attempt fail, and the error text carries
            // the lock name.
            Assert.Contains("Lock already set:L1", engine.Var("r_lock_again"));
            Assert.Equal("true", engine.Var("r_released"));
            // Releasing the lock deletes its file from the lock folder.
            Assert.False(File.Exists(Path.Combine(locks, "L1")));
            // A password that cannot be decrypted gives a finding on U7 instead of stopping the
            // profile.
            Assert.Contains("Error decrypting password!", engine.FindingText("U7"));
        }

        [Fact]
        public void FailedExtractionGivesItsErrorTextAndALockIsObtainedAfterAWaitTimedOut()
        {
            var dir = NewTempFolder("utilities-errors");
            var locks = Directory.CreateDirectory(Path.Combine(dir, "locks")).FullName;
            // Four arbitrary bytes, so the file has a .zip name but is not a readable archive.
            File.WriteAllBytes(Path.Combine(dir, "broken.zip"), new byte[] { 1, 2, 3, 4 });
            // another holder keeps the lock file for two seconds
            var held = new FileStream(Path.Combine(locks, "L1"), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            // The timer fires once, 2000 ms after creation, on a thread-pool thread and closes the
            // stream, which frees the lock file in the middle of the run.
            using (new System.Threading.Timer(_ => held.Dispose(), null, 2000, System.Threading.Timeout.Infinite))
            {
                // L1 waits one second while the file is held for two, so it times out. L2 waits up
                // to ten seconds and gets the lock once the timer has closed the stream.
                var engine = Run(
                    Rule("E1", Extract, "file", Path.Combine(dir, "broken.zip"), "extract_to", dir, "save_error_to", "r_extract_error", "save_success_to", "r_extracted") +
                    Rule("L1", "{13D7D8C0-2049-4C22-AA45-80ED4E71633E}", "lock_name", "L1", "lock_path", locks, "timeout_wait", "1", "save_success_to", "r_first", "save_error_to", "r_first_error") +
                    Rule("L2", "{13D7D8C0-2049-4C22-AA45-80ED4E71633E}", "lock_name", "L1", "lock_path", locks, "timeout_wait", "10", "save_success_to", "r_second", "save_error_to", "r_second_error"));

                // NotEqual accepts r_extracted being either false or never set, so the test only
                // requires that the failed extraction did not report success.
                Assert.NotEqual("true", engine.Var("r_extracted"));
                Assert.NotEmpty(engine.Var("r_extract_error"));
                Assert.Contains("Could not obtain lock in time", engine.Var("r_first_error"));
                Assert.Equal("true", engine.Var("r_second"));
            }
        }
    }
}

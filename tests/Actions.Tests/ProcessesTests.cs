/*
 * Tests for starting and checking processes. They call /bin/sh and /bin/sleep, so they need a
 * POSIX system. They check that captured output is joined with the chosen separator, that a
 * process outliving its 300 ms timeout is reported and killed, that a non-numeric process id gives
 * an error text, and that output redirected to a file is also saved to a variable.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;
using static Enterprise.Tests.ActionsHost;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class ProcessesTests
    {
        private const string StartProcess = "{61E097BC-68D7-4A1B-AF8D-9FB355D38DB6}";
        private const string CheckProcess = "{151C370C-C277-4AB3-A6B7-4849DC05B740}";

        [Fact]
        public void ProcessOutputIsCapturedAndSlowProcessTimesOut()
        {
            // P2 sleeps 30 seconds against a 300 ms timeout, with kill enabled; P3 passes "abc" as
            // the process id.
            var engine = Run(
                Rule("P1", StartProcess, "file_path", "/bin/sh", "working_directory", "", "arguments", "-c \"echo one; echo two\"", "wait_for_completion", "true", "save_output_to_var", "r_output", "save_output_to_var_line_separator", ";") +
                Rule("P2", StartProcess, "file_path", "/bin/sleep", "working_directory", "", "arguments", "30", "wait_for_completion", "true", "wait_for_completion_timeout", "300", "kill_process_after_timeout", "true", "save_error_to", "r_timeout", "save_process_id_to", "r_pid") +
                Rule("P3", CheckProcess, "process_id", "abc", "process_name", "", "save_status_to", "r_status", "process_action", "", "save_error_to", "r_check_error"));

            // the output is read on its own thread, which may still be at work when the wait ends
            for (int i = 0; i < 50 && engine.Var("r_output") != "one;two"; i++)
                Thread.Sleep(100);
            Assert.Equal("one;two", engine.Var("r_output"));
            Assert.Equal("Process did not exit in time. Timeout was 300 ms", engine.Var("r_timeout"));
            // The process id saved by P2 is used to confirm that the timed-out process is gone.
            Assert.True(Killed(int.Parse(engine.Var("r_pid"))));
            Assert.Equal("The process_id must be an integer!", engine.Var("r_check_error"));
        }

        /// <summary>
        /// Waits up to 5000 ms for the process to exit. GetProcessById throws ArgumentException
        /// when no process has that id, which also counts as killed.
        /// </summary>
        private static bool Killed(int pid)
        {
            try
            {
                return Process.GetProcessById(pid).WaitForExit(5000);
            }
            catch (ArgumentException)
            {
                return true; // no longer there
            }
        }

        [Fact]
        public void OutputWrittenToAFileIsAlsoSavedToTheVariable()
        {
            var file = System.IO.Path.Combine(NewTempFolder("process-output"), "out.txt");

            // The sleep between the two echos makes the output arrive as two separate writes.
            var engine = Run(
                Rule("P1", StartProcess, "file_path", "/bin/sh", "working_directory", "", "arguments", "-c \"echo one; sleep 0.5; echo two\"", "wait_for_completion", "true", "save_output_to_var", "r_output", "redirect_output_to_file", file));

            // Without a separator the variable joins the lines directly, while the file keeps each
            // line with Environment.NewLine.
            Assert.Equal("onetwo", engine.Var("r_output"));
            Assert.Equal("one" + Environment.NewLine + "two" + Environment.NewLine, System.IO.File.ReadAllText(file));
        }
    }
}

/*
 * Tests the Log class by waiting for expected text to appear in its files: the header and level
 * prefixes, debug lines only while debug is on, a file per request for sessions, and the errors
 * that the service and command exceptions write when given a log. Files dated 16 days back test
 * the pruning of old logs, and a huge message tests rolling to a new file. An unusable app name
 * shows that a failed write is reported on standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using Integrate.SharedFunctions.Exceptions;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class LogTests
    {
        [Fact]
        public void HeaderAndLinesLandInTheAppsLogAndDebugLinesOnlyWhileDebugIsOn()
        {
            var log = TestLog.New(out var app);

            log.LogMessage("Place", "an info line");
            log.LogError("Place", "req-1", "an error line");
            log.SetDebug(false);
            log.DebugLogMessage("Place", "hidden debug line");
            log.SetDebug(true);
            log.DebugLogMessage("Place", "shown debug line");

            // WaitFor returns the log text once every fragment has appeared. Turning debug off and
            // on also writes notice lines of its own.
            var text = TestLog.WaitFor(app, "**** Mivabex :: " + app + " ****", "**** Version :: 1.2.3 ****",
                "[INFO]  [", ":: Place :: an info line", "[ERROR] [", "Request ID: req-1 :: an error line",
                "DEBUG mode DISABLED!!", "DEBUG mode ENABLED!!", "[DEBUG] [", "shown debug line");
            Assert.DoesNotContain("hidden debug line", text);
            Assert.Matches(@"^" + app + @"-[^.]+\.jxlog$", Path.GetFileName(TestLog.LogFile(app)));
        }

        [Fact]
        public void OldLogsArePrunedAndTheLogRollsPastFiftyMegabytes()
        {
            string Old(string name)
            {
                var path = Path.Combine(TestLog.Folder, "SharedFunctionsTestOld" + Guid.NewGuid().ToString("N") + name);
                File.WriteAllText(path, "old");
                // Dated 16 days back so that the constructor treats the file as old.
                File.SetLastWriteTime(path, DateTime.Now.AddDays(-16));
                return path;
            }
            var old = Old(".jxlog");
            var otherPrograms = Old(".log");
            var undeletable = Old(".jxlog");
            // chattr +i makes the file immutable, so deleting it fails, and the constructor must
            // carry on without throwing.
            Process.Start("chattr", "+i " + undeletable).WaitForExit();
            var app = "SharedFunctionsTest." + Guid.NewGuid().ToString("N");

            try
            {
                var log = new Log(app, "1.2.3");
                // Only .jxlog files are pruned, so the .log file and the immutable file remain.
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(otherPrograms));
                Assert.True(File.Exists(undeletable));
                TestLog.WaitFor(app, "Log starts on");
                var first = TestLog.LogFile(app);

                // 52428800 bytes is 50 × 1024 × 1024. This line fills the first file to the limit,
                // and the next message goes to a .0.jxlog file.
                log.LogMessage(new string('x', 52428800));
                TestLog.WaitFor(() => first, new string('x', 100));
                log.LogMessage("first roll");
                TestLog.WaitFor(() => first.Replace(".jxlog", ".0.jxlog"), "first roll");
            }
            finally
            {
                // The immutable flag has to be cleared before the file can be deleted.
                Process.Start("chattr", "-i " + undeletable).WaitForExit();
                File.Delete(undeletable);
                File.Delete(otherPrograms);
                foreach (var file in Directory.GetFiles(TestLog.Folder, app + "-*"))
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void ALogFileThatCannotBeWrittenIsReportedOnStandardError()
        {
            var error = new StringWriter();
            var standardError = Console.Error;
            Console.SetError(error);
            try
            {
                // A 300-character app name is too long for a file name, so the write fails and is
                // reported on standard error.
                new Log(new string('L', 300));
                // Polls up to 200 × 50 ms, which is ten seconds, because the report arrives
                // asynchronously.
                for (var i = 0; i < 200 && !error.ToString().Contains("Error in LOG logic!"); i++)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
            finally
            {
                Console.SetError(standardError);
            }

            Assert.Contains("Error in LOG logic!", error.ToString());
        }

        [Fact]
        public void EachSessionLandsInItsRequestsOwnFile()
        {
            var log = TestLog.New();
            var first = Guid.NewGuid().ToString("N");
            var second = Guid.NewGuid().ToString("N");

            log.LogSession(first, "message for the first request");
            log.LogSession(second, "message for the second request");

            // Session files are named by request id and kept in a Sessions subfolder of the log
            // folder.
            string Session(string id) => Path.Combine(TestLog.Folder, "Sessions", id + ".jxlog");
            var firstText = TestLog.WaitFor(() => Session(first), "[INFO]  [", "message for the first request");
            var secondText = TestLog.WaitFor(() => Session(second), "message for the second request");
            // Each file holds only its own request's message.
            Assert.DoesNotContain("second", firstText);
            Assert.DoesNotContain("first", secondText);
        }

        [Fact]
        public void ExceptionsMadeWithALogWriteTheirErrorAndMessage()
        {
            var log = TestLog.New(out var app);

            // Constructing the exceptions is enough to write them to the log, and nothing is
            // thrown.
            var service = new MivabexServiceException("service went wrong", log, "ServicePlace");
            var command = new MivabexCommandException("command went wrong", new InvalidOperationException("inner cause"), log, "CommandPlace");

            TestLog.WaitFor(app, "[ERROR] [", "ServicePlace ::", "Exception: Integrate.SharedFunctions.Exceptions.MivabexServiceException",
                "Message: service went wrong", "CommandPlace ::", "Exception: Integrate.SharedFunctions.Exceptions.MivabexCommandException",
                "Message: command went wrong", "Inner Exception: System.InvalidOperationException: inner cause");
            Assert.Equal("service went wrong", service.Message);
            Assert.IsType<InvalidOperationException>(command.InnerException);
        }
    }
}

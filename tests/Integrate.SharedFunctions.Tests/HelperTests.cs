/*
 * Tests the small shared helpers: Unix time conversion, parsing XML into a class, building XML,
 * the hour-based limiters and the lock in SharedRunningChecker, the per-id counters of
 * ResourceController, and the JSON merge in BaseSocketParser. Patient exists only as a target type
 * for the XML parser, with element names that match its property names.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class Patient
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }

    public class HelperTests
    {
        [Fact]
        public void TimeConvertsBothWaysAndXmlIsReadAndWritten()
        {
            var unixTime = new UnixTime();
            var patient = XmlParser<Patient>.ParseFromString("<Patient><Name>Ann</Name><Age>42</Age></Patient>");
            var writer = new CustomXmlWriter();
            var root = writer.CreateAndAppendElement("Root", null, writer.Document);
            writer.AttachAttribute("id", "7", root);
            writer.CreateAndAppendElement("Name", "Ann", root);
            var empty = writer.CreateElement("Empty");
            writer.AppendElement(empty, root);

            Assert.Equal(new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc), unixTime.ConvertSeconds(1609459200));
            // 1609459201000 ms is 1609459200 s plus one second, so the result is one second after
            // the first result.
            Assert.Equal(new DateTime(2021, 1, 1, 0, 0, 1, DateTimeKind.Utc), unixTime.ConvertMilliseconds(1609459201000));
            // The round trip through now must land within the last two seconds of UTC time.
            Assert.InRange(unixTime.ConvertSeconds(unixTime.NowSeconds()), DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow);
            Assert.InRange(unixTime.ConvertMilliseconds(unixTime.NowMilliseconds()), DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow);
            Assert.Equal(("Ann", 42), (patient.Name, patient.Age));
            // An element added with no text, such as Empty, is written self-closed, and the
            // attribute sits on Root.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-16\"?><Root id=\"7\"><Name>Ann</Name><Empty /></Root>", writer.Document.OuterXml);
        }

        [Fact]
        public void LimitersRunForTheirHoursAndReset()
        {
            var checker = new SharedRunningChecker(TestLog.New());
            Assert.False(checker.PatientLimiterChecker());

            checker.PatientLimiterGO();
            checker.CancelledAppointmentsLimiterGO();
            Assert.True(checker.PatientLimiterChecker());
            Assert.True(checker.CancelledAppointmentsLimiterChecker());
            // The patient limiter runs 8 hours by default, so its end falls at most 5 seconds
            // short of now plus 8 hours.
            Assert.InRange(checker.GetPatientLimiterEnd(), DateTime.Now.AddHours(8).AddSeconds(-5), DateTime.Now.AddHours(8));

            checker.ResetPatientLimiter();
            // Setting zero hours also ends the limiter that is already running, once the 20 ms
            // sleep carries now past its end.
            checker.SetCancelledAppointmentsHours(0);
            System.Threading.Thread.Sleep(20);
            Assert.False(checker.PatientLimiterChecker());
            Assert.False(checker.CancelledAppointmentsLimiterChecker());
            checker.ResetCancelledAppointmentsLimiter();
            checker.SetCancelledAppointmentsHours(13);
            checker.CancelledAppointmentsLimiterGO();
            Assert.True(checker.CancelledAppointmentsLimiterChecker());
            // A zero-hour limiter started afresh expires at once, so after the sleep the checker
            // reads false.
            checker.SetPatientHours(0);
            checker.PatientLimiterGO();
            System.Threading.Thread.Sleep(20);
            Assert.False(checker.PatientLimiterChecker());
        }

        [Fact]
        public void LockIsTakenOnceUntilReleased()
        {
            var checker = new SharedRunningChecker(TestLog.New());

            // SetLock returns true only to the call that takes the lock, and ReleaseLock returns
            // true only when the lock was held.
            Assert.True(checker.SetLock());
            Assert.False(checker.SetLock());
            Assert.True(checker.GetLockStatus());
            Assert.True(checker.ReleaseLock());
            Assert.False(checker.ReleaseLock());
            Assert.True(checker.SetLock());
        }

        [Fact]
        public void AnIdIsRefusedPastItsLimitAndLetInAfterARelease()
        {
            var resources = new ResourceController();

            // Attempt counts the uses of each id against the given limit: at limit 2 two uses pass
            // and the third is refused until a Release frees one.
            Assert.True(resources.Attempt("pms", 2));
            Assert.True(resources.Attempt("pms", 2));
            Assert.False(resources.Attempt("pms", 2));
            resources.Release("pms");
            Assert.True(resources.Attempt("pms", 2));
            // ReleaseAll clears the count for the id, so a limit of 1 admits exactly one new use.
            resources.ReleaseAll("pms");
            Assert.True(resources.Attempt("pms", 1));
            Assert.False(resources.Attempt("pms", 1));
            resources.Release("unknown");
            // With no limit given, the default lets three uses in and refuses the fourth.
            Assert.True(resources.Attempt("default"));
            Assert.True(resources.Attempt("default"));
            Assert.True(resources.Attempt("default"));
            Assert.False(resources.Attempt("default"));
        }

        [Fact]
        public void IdleResourcesKeepTheirLimitOnlyWhenRetained()
        {
            var retaining = new ResourceController();
            retaining.SetRetentionPolicy(true);
            var dropping = new ResourceController();

            foreach (var resources in new[] { retaining, dropping })
            {
                Assert.True(resources.Attempt("pms", 1));
                resources.Release("pms");
                Assert.True(resources.Attempt("pms", 5));
                resources.Release("pms", 1);
            }

            // With retention, the idle id keeps the limit of 1 it was first given, so its second
            // attempt at limit 5 is refused. The dropping controller has forgotten the id and
            // applies 5.
            Assert.True(retaining.Attempt("pms", 5));
            Assert.False(retaining.Attempt("pms", 5));
            Assert.True(dropping.Attempt("pms", 5));
            Assert.True(dropping.Attempt("pms", 5));
        }

        [Fact]
        public void ResponsesAreMergedIntoOneArrayUnderTheRequestsName()
        {
            var parser = new BaseSocketParser();

            // Single objects are wrapped in an array under the request's name, and an unknown
            // request name gets the key error.
            Assert.Equal(@"{ ""doctors"":[{""id"":1},{""id"":2}]}", parser.ReponseJsonApis("doctors", new List<string> { @"{""id"":1}", @"{""id"":2}" }));
            // When the only reply is already an array, it is used as it is.
            Assert.Equal(@"{ ""qrisk"":[{""id"":1}]}", parser.ReponseJsonApis("qrisk", new List<string> { @"[{""id"":1}]" }));
            Assert.Equal(@"{ ""error"":[{""id"":1}]}", parser.ReponseJsonApis("unknown", new List<string> { @"{""id"":1}" }));
            // Several array replies are not flattened, and each one stays a nested array.
            Assert.Equal(@"{ ""locations"":[[{""id"":1}],[{""id"":2}]]}", parser.ReponseJsonApis("locations", new List<string> { @"[{""id"":1}]", @"[{""id"":2}]" }));
            // The checkin request maps to the key appointments, and no replies give an empty
            // array.
            Assert.Equal(@"{ ""appointments"":[]}", parser.ReponseJsonApis("checkin", new List<string>()));
        }
    }
}

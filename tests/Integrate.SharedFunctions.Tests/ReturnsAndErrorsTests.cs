/*
 * Tests how error returns are built and stored. BaseWorker writes each kind of failure through an
 * ErrorGenerator into ReturnReturns under its request id. ErrorGenerator takes the type and
 * integration id from the config JSON and the other ids from the request JSON. The request lists
 * two integration ids, and the config's id picks the one that matches.
 */
using Integrate.SharedSchemas.SocketReturns;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class ReturnsAndErrorsTests
    {
        private const string Config = @"{ ""type"": ""PMS"", ""_id"": ""int-2"" }";
        private const string Request = @"{ ""integration_id"": [ ""int-1"", ""int-2"" ], ""corona_id"": ""corona-9"", ""request_id"": ""req-7"", ""type"": ""doctors"" }";

        [Fact]
        public void WorkerReturnsAreStoredUnderTheirRequestIdAsErrorJson()
        {
            var log = TestLog.New();
            var returns = new ReturnReturns();
            // Only req-7 has a stored request, so the generators for the other ids are given "{}".
            returns.AddRequest(new Query { RequestId = "req-7", Request = Request });
            void Run(string requestId, System.Action<BaseWorker> act)
            {
                var worker = new BaseWorker(log, returns, requestId, "int-2", "doctors");
                worker.SetError(new ErrorGenerator(Config, returns.ReadRequest(requestId), log));
                act(worker);
            }

            Run("empty", w => w.EmptyReturn());
            Run("noapi", w => w.NoApiReturn());
            Run("failed", w => w.IntFailedReturn());
            // Passing a reason appends it to the description and gives code 7, where the call
            // without one gives 6.
            Run("req-7", w => w.IntFailedReturn("PMS timed out"));
            Run("deprecated", w => w.DeprecatedApiReturn());

            JObject Read(string requestId)
            {
                returns.ReadReturn(requestId, out var socketReturn);
                return JObject.Parse(socketReturn.ReturnJson);
            }
            Assert.Equal("0", (string)Read("empty")["Code"]);
            Assert.Equal("PMS :: int-2 -- No such API", (string)Read("noapi")["Description"]);
            Assert.Equal("6", (string)Read("failed")["Code"]);
            var failed = Read("req-7");
            Assert.Equal(("7", "PMS :: int-2 -- Integration failed: PMS timed out"), ((string)failed["Code"], (string)failed["Description"]));
            Assert.Equal(("int-2", "corona-9", "req-7"), ((string)failed["IntegrationId"], (string)failed["CoronaId"], (string)failed["RequestId"]));
            Assert.Equal("8", (string)Read("deprecated")["Code"]);
            // An unknown id reads back as an empty JSON object, not null.
            Assert.Equal("{}", returns.ReadRequest("unknown"));
            returns.ReadAllReturns(out var all);
            // Each of the five runs stored a return under its own request id.
            Assert.Equal(5, all.Count);
        }

        [Fact]
        public void ErrorIdsComeFromConfigAndRequest()
        {
            var log = TestLog.New();

            // The config id int-2 is found in the request's list, so that id is chosen.
            var matched = new ErrorGenerator(Config, Request, log).GetError(5);
            var generator = new ErrorGenerator(log);
            generator.AddRequest(Request);
            // Without a config no id matches, so all the listed ids are joined with " :: ". A text
            // message gives code 1, with an empty type and id in the description.
            var unmatched = generator.GetError("custom text");

            Assert.Equal(("5", "int-2", "corona-9", "req-7", "doctors"), (matched.Code, matched.IntegrationId, matched.CoronaId, matched.RequestId, matched.Type));
            Assert.Equal("int-1 :: int-2", unmatched.IntegrationId);
            Assert.Equal(("1", " ::  -- Error: custom text"), (unmatched.Code, unmatched.Description));
        }

        [Fact]
        public void RequestThatIsNotJsonLeavesTheIdsEmpty()
        {
            var log = TestLog.New();

            var error = new ErrorGenerator(Config, "not json", log).GetError(6);
            // An unknown code gives an error with no code and no description set.
            var nothing = new ErrorGenerator(Config, "not json", log).GetError(99);

            Assert.Equal(("6", "PMS :: int-2 -- Integration failed"), (error.Code, error.Description));
            // When the request does not parse, IntegrationId is left empty but RequestId stays
            // null.
            Assert.Equal("", error.IntegrationId);
            Assert.Null(error.RequestId);
            Assert.Null(nothing.Code);
            Assert.Null(nothing.Description);
        }
    }
}

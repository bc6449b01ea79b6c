/*
 * Builds ErrorCode results that combine an error number with identifiers taken from two optional
 * JSON strings: an integration configuration and the request being processed. Both strings come
 * from the full constructor or later from AddIntegrationSet and AddRequest. Each GetError overload
 * stores its code and message in fields that ErrorLogic then reads, so the inputs must be set
 * before GetError is called. ErrorLogic parses both strings, copies the ids onto the result and
 * formats a description from the Errors enum.
 */
using System;
using Integrate.SharedSchemas.Enums;
using Integrate.SharedSchemas.LocalServiceApi.Error;
using Integrate.SharedSchemas.Utils;
using Newtonsoft.Json;

namespace Integrate.SharedFunctions
{
    public class ErrorGenerator
    {
        private readonly Log _runningLog;
        private string _integrationConfigJson;
        private string _requestJson;
        private int _errorCode;
        /// <summary>
        /// Default message text. When the int overloads get no message, codes 1 and 7 append this
        /// text verbatim to the description.
        /// </summary>
        private const string NoErrorMsg = "<THISisBad(TM)>";
        private string _errorMsg = NoErrorMsg;

        public ErrorGenerator(string integrationConfigJson, string requestJson, Log log)
        {
            _integrationConfigJson = integrationConfigJson;
            _requestJson = requestJson;
            _runningLog = log;
        }

        public ErrorGenerator(Log log)
        {
            _runningLog = log;
        }

        public void AddIntegrationSet(string integrationConfigJson)
        {
            _integrationConfigJson = integrationConfigJson;
        }

        public void AddRequest(string requestJson)
        {
            _requestJson = requestJson;
        }

        public ErrorCode GetError(int errorCode) => GetError(errorCode, null);

        public ErrorCode GetError(object errorMsg)
        {
            // A message-only error always uses code 1, one of the two codes whose description
            // includes the message; a null message interpolates to an empty string.
            _errorCode = 1;
            _errorMsg = $"{errorMsg}";
            return ErrorLogic();
        }

        public ErrorCode GetError(int errorCode, object errorMsg = null)
        {
            _errorCode = errorCode;
            _errorMsg = errorMsg?.ToString() ?? NoErrorMsg;
            return ErrorLogic();
        }

        private ErrorCode ErrorLogic()
        {
            var errorExceptionCount = 0;
            var errorCode = new ErrorCode();
            var integrationType = string.Empty;
            var integrationId = string.Empty;

            // Check the Integration Configuration
            if (_integrationConfigJson != null)
            {
                try
                {
                    // Only the configuration's type and _id fields are read. A malformed string is
                    // logged and leaves both as empty strings, and this failure does not count
                    // toward the blank result.
                    dynamic deserializedIntegrationConfig = JsonConvert.DeserializeObject(_integrationConfigJson);
                    integrationType = (string) deserializedIntegrationConfig.type;
                    integrationId = (string) deserializedIntegrationConfig._id;
                }
                catch (JsonException ex)
                {
                    _runningLog.LogError($"ErrorGenerator - ErrorLogic", $"Error occurred during Json deserialization: {ex}");
                }
            }

            // Look up the request to find the integration Id of the offending Integrate
            if (!string.IsNullOrWhiteSpace(_requestJson) && _requestJson != "{}")
            {
                try
                {
                    dynamic deserializedRequest = JsonConvert.DeserializeObject(_requestJson);
                    // integration_id is iterated as a list. When a configuration id is known, only
                    // the matching entry is kept. Without one, every entry is concatenated, and
                    // the check above inserts " :: " before each entry after the first, so when
                    // IntegrationId starts empty ["a","b"] becomes "a :: b".
                    foreach (var item in deserializedRequest.integration_id)
                    {
                        if (!errorCode.IntegrationId.Equals(string.Empty) && integrationId.Equals(string.Empty))
                        {
                            errorCode.IntegrationId += " :: ";
                        }

                        if (!integrationId.Equals(string.Empty))
                        {
                            if (integrationId.Equals((string) item))
                            {
                                errorCode.IntegrationId = (string) item;
                            }
                        }
                        else
                        {
                            errorCode.IntegrationId += (string) item;
                        }
                    }

                    // A missing or non-enumerable integration_id throws before these fields are
                    // set; any failure here only increments the exception counter.
                    errorCode.CoronaId = (string) deserializedRequest.corona_id;
                    errorCode.RequestId = (string) deserializedRequest.request_id;
                    errorCode.Type = (string) deserializedRequest.type;
                }
                catch (Exception)
                {
                    errorExceptionCount++;
                }
            }

            // Rebuild the response error with the new information
            try
            {
                var errDescription = _errorCode.GetEnumDisplayValue<Errors>();
                // Only codes 1 and 7 append the caller's message, directly after the enum
                // description with no separator, e.g. "typeX :: id1 -- <description><message>".
                if (_errorCode == 1 || _errorCode == 7)
                {
                    errorCode.Description = $"{integrationType} :: {integrationId} -- {errDescription}{_errorMsg}";
                } 
                else
                {
                    errorCode.Description = $"{integrationType} :: {integrationId} -- {errDescription}";
                }
                errorCode.Code = _errorCode.ToString() ?? "";
            }
            catch (Exception)
            {
                errorExceptionCount++;
            }

            // A blank ErrorCode is returned only when both the request parsing and the description
            // step failed; with one failure the partly filled result is still returned.
            return errorExceptionCount == 2 ? new ErrorCode() : errorCode;
        }
    }
}

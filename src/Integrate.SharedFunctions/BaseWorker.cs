/*
 * Base for request workers that answer a socket request with a standard error. Each return method
 * adds one SocketReturn, tagged with the worker's request id, to the shared ReturnReturns
 * collection, filled from the ErrorGenerator set through SetError. SetError must be called before
 * any return method, or the null generator throws.
 */
using Integrate.SharedSchemas.SocketReturns;
using Newtonsoft.Json;

namespace Integrate.SharedFunctions
{
    public class BaseWorker
    {
        protected readonly Log _log;
        protected readonly ReturnReturns _returns;
        protected readonly string _requestId;
        protected readonly string _integrationId;
        protected readonly string _queryType;

        private ErrorGenerator _sharedErrorGenny;

        public BaseWorker(Log log, ReturnReturns returns, string requestId, string integrationId, string queryType)
        {
            _log = log;
            _returns = returns;
            _requestId = requestId;
            _integrationId = integrationId;
            _queryType = queryType;
        }

        public void SetError(ErrorGenerator errorGenny)
        {
            _sharedErrorGenny = errorGenny;
        }

        public void EmptyReturn()
        {
            // Unlike the other returns, this one uses the error's ToString rather than JSON
            // serialization, and an empty string when GetError gives null.
            _returns.AddReturn(new SocketReturn
            {
                RequestId = _requestId,
                ReturnJson = _sharedErrorGenny.GetError(0)?.ToString() ?? ""
            });
        }

        public void NoApiReturn()
        {
            _returns.AddReturn(new SocketReturn
            {
                RequestId = _requestId,
                ReturnJson = JsonConvert.SerializeObject(_sharedErrorGenny.GetError(5))
            });
        }

        public void IntFailedReturn()
        {
            _returns.AddReturn(new SocketReturn
            {
                RequestId = _requestId,
                ReturnJson = JsonConvert.SerializeObject(_sharedErrorGenny.GetError(6))
            });
        }

        public void IntFailedReturn(object err_msg)
        {
            // The given message object is passed to GetError alongside the code before the result
            // is serialized.
            _returns.AddReturn(new SocketReturn
            {
                RequestId = _requestId,
                ReturnJson = JsonConvert.SerializeObject(_sharedErrorGenny.GetError(7, err_msg))
            });
        }

        public void DeprecatedApiReturn()
        {
            _returns.AddReturn(new SocketReturn
            {
                RequestId = _requestId,
                ReturnJson = JsonConvert.SerializeObject(_sharedErrorGenny.GetError(8))
            });
        }
    }
}

/*
 * Stores socket requests and their returns in two lists inside one SocketReturns object and looks
 * them up by request id. The lists created in the constructor are the same instances that object
 * holds, so every add through it fills them.
 */
using System.Collections.Generic;
using Integrate.SharedSchemas.SocketReturns;

namespace Integrate.SharedFunctions
{
    public class ReturnReturns
    {
        readonly List<SocketReturn> _socketReturn;
        readonly List<Query> _requests;
        private readonly SocketReturns _settings; 

        public ReturnReturns()
        {
            _socketReturn = new List<SocketReturn>();
            _requests = new List<Query>();
            _settings = new SocketReturns { SocketReturnList = _socketReturn, Requests = _requests };
        }

        /* Add a request to the Return Returns Object */
        public void AddRequest(Query request)
        {
            _settings.Requests.Add(request);
        }

        /* Read a request from the Return Returns object */
        public void ReadRequest(string requestId, out Query queryRequest)
        {
            // Scans the whole list, so the last matching request wins; with no match, the caller
            // gets a newly constructed Query. A stored query with a null RequestId throws
            // NullReferenceException.
            queryRequest = new Query();

            foreach (Query q in _settings.Requests)
            {
                if (q.RequestId.Equals(requestId))
                {
                    queryRequest = q;
                }
            }
        }

        /// <summary>
        /// Unlike the out overload, the first match wins and only its Request text is returned; no
        /// match returns the empty JSON object {}.
        /// </summary>
        public string ReadRequest(string requestId)
        {
            foreach (Query q in _settings.Requests)
            {
                if (q.RequestId.Equals(requestId))
                {
                    return q.Request;
                }
            }

            return "{}";
        }

        /* Add a new return to the Return Returns Object */
        public void AddReturn(SocketReturn socketReturn)
        {
            _settings.SocketReturnList.Add(socketReturn);
        }

        /* Read a SocketReturn object from the Return Returns Object */
        public void ReadReturn(string requestId, out SocketReturn socketReturn)
        {
            // Entries with a null or empty RequestId are skipped. The last match wins, and no
            // match leaves a newly constructed SocketReturn.
            socketReturn = new SocketReturn();
            foreach (SocketReturn ret in _settings.SocketReturnList)
            {
                if (!string.IsNullOrEmpty(ret.RequestId) && ret.RequestId.Equals(requestId))
                {
                    socketReturn = ret;
                }
            }
        }

        /* Return all of the Returns */
        public void ReadAllReturns(out List<SocketReturn> sockrets)
        {
            // Hands out the live list, so changes the caller makes show up in this object.
            sockrets = _settings.SocketReturnList;
        }
    }
}

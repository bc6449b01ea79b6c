/*
 * Pairs requests and returned JSON by a shared RequestId; SocketReturns bundles a list of each
 * without linking them itself.
 */
using System.Collections.Generic;

namespace Integrate.SharedSchemas.SocketReturns
{
    public class SocketReturn
    {
        public string RequestId { get; set; }
        public string ReturnJson { get; set; }
    }

    public class Query
    {
        public string RequestId { get; set; }
        public string Request { get; set; }
    }

    public class SocketReturns
    {
        public List<SocketReturn> SocketReturnList { get; set; }
        public List<Query> Requests { get; set; }
    }
}

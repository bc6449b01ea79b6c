/*
 * Pairs a response string with a success flag in two settable properties; the class is marked
 * Obsolete.
 */
using System;

namespace Integrate.SharedFunctions
{
    [Obsolete]
    public class PostResult
    {
        public PostResult()
        {

        }

        public string responseString { get; set; }
        public bool status { get; set; }

    }
}

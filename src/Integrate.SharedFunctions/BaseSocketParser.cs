/*
 * Builds the JSON reply for a socket request. ReponseJsonApis joins a list of JSON fragments into
 * one array and wraps it in an object whose single key comes from the request name. Recognised
 * names map to a fixed key, and any other name gets the key error. The public properties carry a
 * log, received JSON, a connection socket and an error generator; ReponseJsonApis itself reads
 * none of them.
 */
using System.Linq;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Integrate.SharedFunctions
{
    public class BaseSocketParser
    {
        public Log RunningLog { get; set; } = null;
        public object ReceivedJson { get; set; } = null;
        public Socket ConnSocket { get; set; } = null;
        public ErrorGenerator SharedErrorGenny { get; set; }

        // Called from the parser of a specific response
        public string ReponseJsonApis(string requestName, List<string> responseJsonList)
        {
            // Fragments are joined with commas in list order, e.g. fragments {"a":1} and {"b":2}
            // become {"a":1},{"b":2}.
            string bigResponseString = "";
            // Merge
            foreach (string resp in responseJsonList)
            {
                // The comma is added only once the string is non-empty, so a leading empty
                // fragment adds nothing, while an empty fragment after a non-empty one still adds
                // a comma.
                if (!bigResponseString.Equals(""))
                {
                    bigResponseString += ",";
                }

                bigResponseString += resp;
            }

            if (bigResponseString == null) bigResponseString = "";

            if (bigResponseString.Count() > 0)
            {
                // Several fragments are always bracketed; a single fragment is bracketed only if
                // it does not already start with [. So [1,2] alone stays [1,2], while {"a":1}
                // alone becomes [{"a":1}].
                if (responseJsonList.Count > 1 || !bigResponseString.ElementAt(0).Equals('['))
                {
                    bigResponseString = "[" + bigResponseString + "]";
                }
            }
            else
            {
                // No fragments, or only empty ones, yield an empty JSON array rather than an empty
                // string.
                bigResponseString = "[]";
            }

            // Names are compared with case-sensitive ordinal Equals, so Doctors does not match
            // doctors; a null requestName throws NullReferenceException here.
            if (requestName.Equals("doctors"))
            {
                // Example: request doctors with the single fragment {"id":1} returns {
                // "doctors":[{"id":1}]}.
                bigResponseString = @"{ ""doctors"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("checkin"))
            {
                // checkin is the only recognised name whose key differs from the request name: its
                // results go under appointments.
                bigResponseString = @"{ ""appointments"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("arrival"))
            {
                bigResponseString = @"{ ""arrival"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("locations"))
            {
                bigResponseString = @"{ ""locations"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("addappointment"))
            {
                bigResponseString = @"{ ""addappointment"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("appointmenttypes"))
            {
                bigResponseString = @"{ ""appointmenttypes"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("updatepatient"))
            {
                bigResponseString = @"{ ""updatepatient"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("addpatient"))
            {
                bigResponseString = @"{ ""addpatient"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("getonepatient"))
            {
                bigResponseString = @"{ ""getonepatient"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("getpatients"))
            {
                bigResponseString = @"{ ""getpatients"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("cancelappointment"))
            {
                bigResponseString = @"{ ""cancelappointment"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("confirmappoiment"))
            {
                bigResponseString = @"{ ""confirmappoiment"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("appointmentsessions"))
            {
                bigResponseString = @"{ ""appointmentsessions"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("ctquestions"))
            {
                bigResponseString = @"{ ""ctquestions"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("demographics"))
            {
                bigResponseString = @"{ ""demographics"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("appointmentsfreeslots"))
            {
                bigResponseString = @"{ ""appointmentsfreeslots"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("getpatientsupdate"))
            {
                bigResponseString = @"{ ""getpatientsupdate"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("appointmentsforpatient"))
            {
                bigResponseString = @"{ ""appointmentsforpatient"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("appointmentsfreeslotsbydoctor"))
            {
                bigResponseString = @"{ ""appointmentsfreeslotsbydoctor"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("addmessagetorecord"))
            {
                bigResponseString = @"{ ""addmessagetorecord"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("appointmentsfreeslotsforbranch"))
            {
                bigResponseString = @"{ ""appointmentsfreeslotsforbranch"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("bookedappointments"))
            {
                bigResponseString = @"{ ""bookedappointments"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("arrivedappointments"))
            {
                bigResponseString = @"{ ""arrivedappointments"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("cancelledappointments"))
            {
                bigResponseString = @"{ ""cancelledappointments"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("allappointments"))
            {
                bigResponseString = @"{ ""allappointments"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("professions"))
            {
                bigResponseString = @"{ ""professions"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("remindertypes"))
            {
                bigResponseString = @"{ ""remindertypes"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("reminders"))
            {
                bigResponseString = @"{ ""reminders"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("arrive_sms_consent"))
            {
                bigResponseString = @"{ ""arrive_sms_consent"":" + bigResponseString + "}";
            }
            else if (requestName.Equals("qrisk"))
            {
                bigResponseString = @"{ ""qrisk"":" + bigResponseString + "}";
            }
            else // Something has gone a bit wrong here
            {
                // An unrecognised request name still returns the merged array, but under the key
                // error instead of a request-specific key.
                bigResponseString = @"{ ""error"":" + bigResponseString + "}";
            }

            return bigResponseString;
        }


    }
}

/*
 * Builds the XML text of a call-forwarding packet from a few caller values. Geany copies its
 * arguments into an EnlightenCallContainer, sets the alias flag off and the all-targets flag on,
 * and passes the container to GhostGeany. GhostGeany turns each null string field into an empty
 * string and lays every value out under a CallForwardingPacket root element. The result is
 * returned as formatted XML text. Any failure is logged and rethrown as a bare Exception.
 */
using Integrate.SharedSchemas.EnlightenCall;
using System;
using System.Xml.Linq;

namespace Integrate.SharedFunctions
{
    public class EnlightenXmlGeany
    {
    
        /// <summary>
        /// A public, writable array of call pattern strings. Entry 0 is empty, the first three
        /// entries list their field tokens run together, and the remaining entries separate the
        /// tokens with spaces.
        /// </summary>
        public string[] EnlightenCallPattern = new string[]{
            "",
            "ClientTitleClientFirstNameClientLastNameConsultorNameLocation",
            "ClientTitleClientFirstNameClientLastNameConsultorName",
            "ClientTitleClientFirstNameClientLastNameLocation",
            "ClientTitle ClientFirstNameInitial ClientLastName ConsultorName Location",
            "ClientTitle ClientLastName ConsultorName Location",
            "ClientId ClientLastName ConsultorName Location",
            "ClientId ClientFirstName ConsultorName Location",
            "ClientTitle ClientPreferredName ConsultorName Location",
            "ClientPreferredName ConsultorName Location",
            "ClientFirstName TicketNo ConsultorName Location",
            "ClientFirstName TicketNo Location",
            "TicketNo ConsultorName Location",
            "TicketNo ConsultorName",
            "TicketNo Location"
        };
        private readonly Log _runningLog;
        public EnlightenXmlGeany(Log log)
        {
            _runningLog = log;
        }
        
        /// <summary>
        /// Maps the five arguments onto the container: who becomes ClientFirstName and whoFor
        /// becomes ConsultorFullName. Every other container field stays null and comes out as an
        /// empty element. For example, Geany("Desk1", "X", "Y", "Room 2", "TicketNo Location")
        /// yields TargetName Desk1, ClientFirstName X, ConsultorFullName Y, Location Room 2 and
        /// CallPattern TicketNo Location. Ticket, ClientId, ClientTitle and the other fields are
        /// empty.
        /// </summary>
        public string Geany(string target, string who, string whoFor, string location, string pattern)
        {
            try
            {
                EnlightenCallContainer call = new EnlightenCallContainer();
                call.TargetName = target;
                call.ClientFirstName = who;
                call.ConsultorFullName = whoFor;
                call.Location = location;
                call.CallPattern = pattern;
                // These two flags are fixed for every call built through Geany: the alias flag is
                // always false and AllTargets is always true.
                call.IsConsultorCallAliasEnabled = false;
                call.AllTargets = true;
                return this.GhostGeany(call);
            }
            catch (Exception e)
            {
                _runningLog.LogError("EnlightenXmlGeany - geany",
                    "Generation of Enlighten call failed for 2 lines call: " + e);
                // The original exception is recorded only in the log above. The new Exception has
                // no message and no inner exception, so callers must read the log to find the
                // cause.
                throw new Exception();
            }
        }

        /// <summary>
        /// Each string field is defaulted from null to "" so that every element is given text
        /// content. With "" XElement writes an open and close pair, such as
        /// &lt;Ticket&gt;&lt;/Ticket&gt;, whereas null content would give a self-closed &lt;Ticket
        /// /&gt;.
        /// </summary>
        private string GhostGeany(EnlightenCallContainer call)
        {
           
            string targetName = "";
            if (call.TargetName != null)
            {
                targetName = call.TargetName;
            }

            string Ticket = "";
            if (call.Ticket != null)
            {
                Ticket = call.Ticket;
            }

            string ClientId = "";
            if (call.ClientId != null)
            {
                ClientId = call.ClientId;
            }

            string ClientCallAlias = "";

            if (call.ClientCallAlias != null)
            {
                ClientCallAlias = call.ClientCallAlias;
            }

            string ClientTitle = "";
            if (call.ClientTitle != null)
            {
                ClientTitle = call.ClientTitle;
            }

            string ClientFirstName = "";
            if (call.ClientFirstName != null)
            {
                ClientFirstName = call.ClientFirstName;
            }

            string ClientLastName = "";
            if (call.ClientLastName != null)
            {
                ClientLastName = call.ClientLastName;
            }

            string Location = "";
            if (call.Location != null)
            {
                Location = call.Location;
            }

            string ServiceId = "";
            if (call.ServiceId != null)
            {
                ServiceId = call.ServiceId;
            }

            string ConsultorId = "";
            if (call.ConsultorId != null)
            {
                ConsultorId = call.ConsultorId;
            }

            string ConsultorFullName = "";
            if (call.ConsultorFullName != null)
            {
                ConsultorFullName = call.ConsultorFullName;
            }

            string CallPattern = "";
            if (call.CallPattern != null)
            {
                CallPattern = call.CallPattern;
            }

            // Element order and names define the packet layout: a CallForwardingInfo message type,
            // one TargetInfo holding the target name and an empty ComPort, a Data block of twelve
            // fields, and the AllTargets flag. XElement writes the two boolean values as lowercase
            // true or false.
            XElement Message = new XElement("CallForwardingPacket",
                new XElement("CallForwardingMessageType", "CallForwardingInfo"),
                new XElement("Targets", 
                    new  XElement("TargetInfo",
                     new XElement("TargetName", targetName),
                     new XElement("ComPort", "") 
                    )
                    ), 
                new XElement("Data",
                    new XElement("Ticket", Ticket),
                    new XElement("ClientId", ClientId),
                    new XElement("IsConsultorCallAliasEnabled", call.IsConsultorCallAliasEnabled),
                    new XElement("ClientCallAlias", ClientCallAlias),
                    new XElement("ClientTitle", ClientTitle),
                    new XElement("ClientFirstName", ClientFirstName), 
                    new XElement("ClientLastName", ClientLastName),
                    new XElement("Location", Location), 
                    new XElement("ServiceId", ServiceId), 
                    new XElement("ConsultorId", ConsultorId),
                    new XElement("ConsultorFullName", ConsultorFullName),
                    new XElement("CallPattern", CallPattern)
                    ),
                new XElement("AllTargets", call.AllTargets)
                );
           
            // XElement.ToString indents the child elements and leaves out any XML declaration.
            return Message.ToString();
        }
    }
}

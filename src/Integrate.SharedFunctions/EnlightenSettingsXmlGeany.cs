/*
 * Produces the XML settings packet for call-forwarding displays. Geany copies a call life and a
 * speech flag into an EnlightenCallSettingsContainer, and GhostGeany renders a
 * CallForwardingPacket of type LedSettings around them. Colours, alert, LCD type, display count
 * and call pattern are fixed in the code, and the packet targets all displays.
 */
using System;
using System.Xml.Linq;
using Integrate.SharedSchemas.EnlightenCall;

namespace Integrate.SharedFunctions
{
    public class EnlightenSettingsXmlGeany
    {
        private readonly Log _runningLog = null;
        /// <summary>
        /// Indexed by pattern number, with index 0 as a placeholder, and GhostGeany always sends
        /// entry 2. Entries 1 to 3 run field names together, while later entries separate them with
        /// spaces.
        /// </summary>
        public string[] enlightenCallPattern =
        {
            "", // 0 index is always empty!
            "ClientTitleClientFirstNameClientLastNameConsultorNameLocation", // 1 NOT USED!
            "ClientTitleClientFirstNameClientLastNameConsultorName", // 2
            "ClientTitleClientFirstNameClientLastNameLocation", // 3
            "ClientTitle ClientFirstNameInitial ClientLastName ConsultorName Location", //4
            "ClientTitle ClientLastName ConsultorName Location", // 5
            "ClientId ClientLastName ConsultorName Location", // 6
            "ClientId ClientFirstName ConsultorName Location", // 7
            "ClientTitle ClientPreferredName ConsultorName Location", // 8
            "ClientPreferredName ConsultorName Location", // 9
            "ClientFirstName TicketNo ConsultorName Location", //10
            "ClientFirstName TicketNo Location", //11
            "TicketNo ConsultorName Location", //12
            "TicketNo ConsultorName", //13
            "TicketNo Location"}; //14

        public EnlightenSettingsXmlGeany(Log log)
        {
            _runningLog = log;
        }

        // This is called once to generate the XML that will be sent to multiple address:port pairs
        public string Geany(int callLife, bool speech)
        {
            // Any failure is logged with its detail and replaced by a new Exception with no
            // message or inner exception, so the cause is only in the log.
            try
            {
                EnlightenCallSettingsContainer settings = new EnlightenCallSettingsContainer();
                settings.CallLife = callLife;
                settings.Speech = speech;

                return GhostGeany(settings);
            }
            catch (Exception e)
            {
                _runningLog.LogError("EnlightenSettingsXmlGeany - geany", "Generation of Enlighten Settings call failed for 2 lines call: " + e);
                throw new Exception();
            }
        }

        private string GhostGeany(EnlightenCallSettingsContainer settings)
        {
            string timeInQueueMinutes = "";
            // A call life of 0 leaves CallLife with empty text; 30 writes 30.
            if (settings.CallLife != 0)
            {
                timeInQueueMinutes = settings.CallLife.ToString() ?? "";
            }

            // bool.ToString yields True or False, which becomes the SpeechEnabled text.
            string speech = settings.Speech.ToString() ?? "";

            // XElement.ToString returns the packet indented and without an XML declaration.
            return new XElement("CallForwardingPacket",
                new XElement("CallForwardingMessageType", "LedSettings"),
                new XElement("Targets"),
                new XElement("Data",
                    new XElement("SpeechEnabled", speech),
                    new XElement("CallLife", timeInQueueMinutes),
                    new XElement("CallPattern", enlightenCallPattern[2]),
                    new XElement("WaitingAreaStatisticsURL"),
                    new XElement("BackColor", "#0a0af5"),
                    new XElement("ForeColor", "#fafafa"),
                    new XElement("BlinkColor", "#eeff00"),
                    new XElement("CallAlert", "Buzzer"),
                    new XElement("LcdType", "XMedia"),
                    new XElement("NumberofCallsToBeDisplayed", "1")
                ),
                new XElement("AllTargets", "true")
            ).ToString();
        }
    }
}

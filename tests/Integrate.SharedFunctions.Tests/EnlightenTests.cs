/*
 * Parses the call XML and the settings XML made by the two generators and checks that each given
 * value lands in its own element. The call uses entry 13 of the generator's call patterns, whose
 * text must read "TicketNo ConsultorName". The settings XML is made twice to cover both values of
 * each argument.
 */
using System.Xml.Linq;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class EnlightenTests
    {
        [Fact]
        public void CallAndSettingsXmlCarryTheValuesGiven()
        {
            var log = TestLog.New();
            var geany = new EnlightenXmlGeany(log);

            var call = XElement.Parse(geany.Geany("Screen 1", "Ann", "Dr Who", "Room 4", geany.EnlightenCallPattern[13]));
            var settings = XElement.Parse(new EnlightenSettingsXmlGeany(log).Geany(5, true));
            // With zero call life and speech off, CallLife is written empty rather than as "0",
            // and the flag prints as False.
            var noLife = XElement.Parse(new EnlightenSettingsXmlGeany(log).Geany(0, false));

            Assert.Equal("CallForwardingInfo", call.Element("CallForwardingMessageType").Value);
            Assert.Equal("Screen 1", call.Element("Targets").Element("TargetInfo").Element("TargetName").Value);
            var data = call.Element("Data");
            Assert.Equal(("Ann", "Dr Who", "Room 4", "TicketNo ConsultorName"),
                (data.Element("ClientFirstName").Value, data.Element("ConsultorFullName").Value, data.Element("Location").Value, data.Element("CallPattern").Value));
            Assert.Equal(("false", "", "true"), (data.Element("IsConsultorCallAliasEnabled").Value, data.Element("Ticket").Value, call.Element("AllTargets").Value));
            Assert.Equal("LedSettings", settings.Element("CallForwardingMessageType").Value);
            Assert.Equal(("5", "True"), (settings.Element("Data").Element("CallLife").Value, settings.Element("Data").Element("SpeechEnabled").Value));
            Assert.Equal(("", "False"), (noLife.Element("Data").Element("CallLife").Value, noLife.Element("Data").Element("SpeechEnabled").Value));
        }
    }
}

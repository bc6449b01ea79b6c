/*
 * Plain property bags with no behaviour. One holds the data of a single call to a target: client
 * names and alias, location, service, consultor and call pattern. The other holds call settings, a
 * call life value and a speech flag.
 */
namespace Integrate.SharedSchemas.EnlightenCall
{
    public class EnlightenCallContainer
    {
        public string TargetName { get; set; }
        public string Ticket { get; set; }
        public string ClientId { get; set; }
        public bool IsConsultorCallAliasEnabled { get; set; }
        public string ClientCallAlias { get; set; }
        public string ClientTitle { get; set; }
        public string ClientFirstName { get; set; }
        public string ClientLastName { get; set; }
        public string Location { get; set; }
        public string ServiceId { get; set; }
        public string ConsultorId { get; set; }
        public string ConsultorFullName { get; set; }
        public string CallPattern { get; set; }
        public bool AllTargets { get; set; }
    }

    public class EnlightenCallSettingsContainer
    {
        public int CallLife { get; set; }
        public bool Speech { get; set; }
    }
}

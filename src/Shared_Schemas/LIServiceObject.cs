/*
 * Carries one managed service's name, on/off state, port, version, problem and action flags, and
 * status text.
 */
namespace Integrate.SharedSchemas.ServiceManagement
{
    public class LIServiceObject
    {
        public string Name { get; set; }
        public bool State { get; set; }
        public int Port { get; set; }
        public string Version { get; set; }
        public bool Problem { get; set; }
        public bool Action { get; set; }
        public string Status { get; set; }
    }
}

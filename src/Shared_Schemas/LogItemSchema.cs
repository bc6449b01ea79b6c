/*
 * Defines log item severity levels, numbered from undefined at 0 up to critical at 4.
 */
using Integrate.SharedFunctions;

namespace Integrate.SharedFunctions
{
    public enum LogItemSeverity
    {
        Undefined = 0,
        LowSeverity = 1,
        MediumSeverity = 2,
        HighSeverity = 3,
        CriticalSeverity = 4
    }
}

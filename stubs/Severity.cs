// Stand-in for the console platform's PRIRORA.Severity: its trace source, a plain
// System.Diagnostics.TraceSource with the overload that passes no event id.
using System.Diagnostics;

namespace PRIRORA.Severity
{
    public class SeverityTraceSource : TraceSource
    {
        public SeverityTraceSource(string name, SourceLevels defaultLevel) : base(name, defaultLevel)
        {
        }

        public void TraceEvent(TraceEventType eventType, string format, params object[] args)
        {
            TraceEvent(eventType, 0, format, args);
        }
    }
}

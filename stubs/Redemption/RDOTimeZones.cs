// Stand-in for Redemption's time zones: the system's zones, 1-based, in TimeZoneInfo's order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Redemption
{
    public class RDOTimeZones
    {
        readonly List<RDOTimeZone> zones = TimeZoneInfo.GetSystemTimeZones().Select(x => new RDOTimeZone(x)).ToList();

        public RDOTimeZone CurrentTimeZone { get; } = new RDOTimeZone(TimeZoneInfo.Local);

        public RDOTimeZone this[int index] { get { return zones[index - 1]; } }
    }

    public class RDOTimeZone
    {
        internal readonly TimeZoneInfo info;

        internal RDOTimeZone(TimeZoneInfo info)
        {
            this.info = info;
        }
    }
}

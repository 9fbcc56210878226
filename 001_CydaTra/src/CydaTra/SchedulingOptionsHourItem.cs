using System;
using System.Collections.Generic;
using System.Linq;

namespace CydaTra
{
    /// <summary>
    /// An hour of the day offered for the automatic backup time window.
    /// </summary>
    public class SchedulingOptionsHourItem
    {
        public ushort Hour { get; }
        public string Title { get; }

        public SchedulingOptionsHourItem(ushort hour)
        {
            Hour = hour;
            Title = new DateTime(2000, 1, 1, hour, 0, 0).ToString("t");
        }

        public static IEnumerable<SchedulingOptionsHourItem> ItemsFor24Hours() => Enumerable.Range(0, 24).Select(o => new SchedulingOptionsHourItem((ushort)o));
    }
}

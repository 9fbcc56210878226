using System.Collections.Generic;

namespace CydaTra
{
    /// <summary>
    /// A unit of the automatic backup frequency: a day, a week or a month of 30 days, as the
    /// page's segments count them.
    /// </summary>
    public class SchedulingOptionsFrequencyItem
    {
        public int Days { get; }

        public SchedulingOptionsFrequencyItem(int days)
        {
            Days = days;
        }

        public static IEnumerable<SchedulingOptionsFrequencyItem> AvailableItems() => new[]
        {
            new SchedulingOptionsFrequencyItem(1),
            new SchedulingOptionsFrequencyItem(7),
            new SchedulingOptionsFrequencyItem(30)
        };
    }
}

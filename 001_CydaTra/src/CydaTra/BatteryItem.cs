/*
 * Builds the choice lists for battery-level pickers. Each item pairs a display title with a ushort
 * value, and each factory call returns a new list of new instances. Percent entries carry the same
 * number in their text and their value. The first list starts with a localized 0 entry. The other
 * two lists end with a localized entry whose value is 101, above every percent entry.
 */
using BetterDP;
using System;
using System.Collections.Generic;

namespace CydaTra
{
    public class BatteryItem : System.Windows.DependencyObject
    {
        [DP] public string Title { get => this.Get<string>(); set => this.Set(value); }
        [DP] public ushort Value { get => this.Get<ushort>(); set => this.Set(value); }

        public static List<BatteryItem> StandardItems() => new List<BatteryItem>
            {
                new BatteryItem(NORSANEX.L10N.Localize("Never_Label"), 0),
                new BatteryItem("10%", 10),
                new BatteryItem("20%", 20),
                new BatteryItem("30%", 30),
                new BatteryItem("50%", 50)
            };

        public static List<BatteryItem> BackupOnlyIfBatteryIs() => new List<BatteryItem>
            {
                new BatteryItem("10%", 10),
                new BatteryItem("20%", 20),
                new BatteryItem("30%", 30),
                new BatteryItem("50%", 50),
                new BatteryItem(NORSANEX.L10N.Localize("BatteryStateCharging"), 101)
            };

        public static List<BatteryItem> BackupAutomaticallyIfBatteryIs() => new List<BatteryItem>
            {
                new BatteryItem("10%", 10),
                new BatteryItem("20%", 20),
                new BatteryItem("30%", 30),
                new BatteryItem("50%", 50),
                new BatteryItem(NORSANEX.L10N.Localize("Never_Label"), 101)
            };

        public BatteryItem(string title, UInt16 value)
            : base()
        {
            // Properties are initialized on this instance before Title and Value are assigned
            // through Set.
            this.InitializeProperties();
            Title = title;
            Value = value;
        }
    }
}

using System;
using System.Collections.Generic;

namespace ViewKit
{
    /// <summary>
    /// Texts of the kit come from the Provider the application sets: (key, variables) => text.
    /// Without a provider the key itself is shown.
    /// </summary>
    public class LocalizationManager
    {
        public static LocalizationManager Shared { get; } = new LocalizationManager();

        public Func<string, Dictionary<string, string>, string> Provider { get; set; }

        public string Localize(string key, Dictionary<string, string> variables = null)
        {
            return Provider?.Invoke(key, variables) ?? key;
        }
    }

    /// <summary>
    /// Set-up of the kit, made once on the UI thread at start: the system appearance is observed
    /// from then on, so its change notices arrive on that thread.
    /// </summary>
    public sealed class FrameworkSettings
    {
        private static FrameworkSettings Instance;

        private FrameworkSettings()
        {
            _ = Appearance.Shared;
        }

        public static FrameworkSettings GetInstance()
        {
            return Instance ??= new FrameworkSettings();
        }
    }
}

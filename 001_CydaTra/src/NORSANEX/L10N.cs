using System.Collections.Generic;

namespace NORSANEX
{
    /// <summary>
    /// Localized texts: the toolkit's string for the key, with its variables filled in.
    /// "key".Localize() is the same method.
    /// </summary>
    public static class L10N
    {
        public static string Localize(this string key)
        {
            return Localize(key, null);
        }

        public static string Localize(this string key, string variableName, string value)
        {
            return Localize(key, new Dictionary<string, string> { { variableName, value } });
        }

        public static string Localize(this string key, Dictionary<string, string> variables)
        {
            var value = LocalizationManager.defaultManager().valueForKey(key);
            return variables == null ? value : StringTemplate.Replace(value, variables);
        }
    }
}

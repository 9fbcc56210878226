using System.Collections.Generic;

namespace NORSANEX
{
    /// <summary>
    /// Fills the variables of a localized text, written {name} in the text (as the toolkit writes them).
    /// </summary>
    public static class StringTemplate
    {
        public static string Replace(string template, Dictionary<string, string> variables)
        {
            var text = template;
            foreach (var variable in variables)
            {
                text = text.Replace("{" + variable.Key + "}", variable.Value);
            }
            return text;
        }

        public static string replace(string template, string variableName, string value)
        {
            return Replace(template, new Dictionary<string, string> { { variableName, value } });
        }
    }
}

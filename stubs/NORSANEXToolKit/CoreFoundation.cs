// Stand-in for the NORSANEX device toolkit: its CoreFoundation value wrappers.
using System.Collections.Generic;

namespace NORSANEX
{
    public class CFString : CoreObject
    {
        readonly string Value;

        public CFString(string value) { Value = value; }

        public string GetValue() => Value;
    }

    public class CFNumber : CoreObject
    {
        readonly long Value;

        public CFNumber(long value) { Value = value; }

        public long GetSignedLongLongValue() => Value;
    }

    public class CFDictionary : CoreObject
    {
        readonly Dictionary<string, CoreObject> Values;

        public CFDictionary(Dictionary<string, CoreObject> values) { Values = values; }

        public T ValueOrNULL<T>(string key) where T : CoreObject => Values.TryGetValue(key, out var value) ? value as T : null;
    }
}

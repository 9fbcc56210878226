using System;
using System.Collections.Generic;
using System.Linq;
using Claunia.PropertyList;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// Helpers on the plist types. ToDictionary gives plain values (Dictionary&lt;string, object&gt;,
    /// List&lt;object&gt;, string, bool, long, double, DateTime, byte[]) that NSObject.Wrap turns back
    /// into the same plist.
    /// </summary>
    public static class PlistExtensions
    {
        public static Dictionary<string, object> ToDictionary(this NSDictionary dictionary)
        {
            return dictionary.ToDictionary(entry => entry.Key, entry => ToPlainObject(entry.Value));
        }

        /// <summary>
        /// Adds every entry of other, replacing values under keys already present.
        /// </summary>
        public static void AddEntriesFromDictionary(this NSDictionary dictionary, NSDictionary other)
        {
            foreach (var entry in other)
            {
                dictionary[entry.Key] = entry.Value;
            }
        }

        public static void AddObjects(this NSArray array, NSArray objects)
        {
            foreach (var item in objects)
            {
                array.Add(item);
            }
        }

        private static object ToPlainObject(NSObject value)
        {
            switch (value)
            {
                case NSDictionary dictionary:
                    return dictionary.ToDictionary();
                case NSArray array:
                    return array.Select(ToPlainObject).ToList();
                case NSSet set:
                    return set.AllObjects().Select(ToPlainObject).ToList();
                case NSNumber number:
                    if (number.isBoolean())
                        return number.ToBool();
                    if (number.isReal())
                        return number.ToDouble();
                    return number.ToLong();
                default:
                    // Strings, dates and data map to string, DateTime and byte[].
                    return value.ToObject();
            }
        }
    }
}

/*
 * Flattens a plist dictionary tree into plain .NET values for JSON output. Dictionaries and arrays
 * are walked recursively and strings stay strings. Numbers become long, double or bool by their
 * stored type, dates become UTC text and data becomes Base64 text. An item that maps to null is
 * dropped from its parent dictionary or array rather than kept as null.
 */
using System;
using System.Collections.Generic;
using Claunia.PropertyList;

namespace NORSANEX.Manifests
{
    public class cydaTraPlistToCydaTraJSONConverter
    {
        public static Dictionary<string, object> Convert(NSDictionary manifest)
        {
            return JSONCompatibleDictionary(manifest);
        }

        private static object JSONCompatibleObject(NSObject plistItem)
        {
            switch (plistItem)
            {
                case NSArray nsarray:
                    var newArray = new List<object>();
                    foreach (var item in nsarray)
                    {
                        var newItem = JSONCompatibleObject(item);
                        if (newItem != null)
                        {
                            newArray.Add(newItem);
                        }
                    }
                    return newArray;

                case NSDate nsdate:
                    var date = nsdate.Date;
                    date = date.ToUniversalTime();
                    // After conversion to UTC the K specifier writes Z, so the text has the form
                    // yyyy-MM-ddTHH:mm:ssZ with fractional seconds discarded.
                    return date.ToString("yyyy-MM-dd'T'HH:mm:ssK");

                case NSData nsdata:
                    return nsdata.GetBase64EncodedData();

                case NSDictionary nsdictionary:
                    return JSONCompatibleDictionary(nsdictionary);

                // An NSNumber of any other type falls through to null and is omitted by the
                // caller.
                case NSNumber nsnumber:
                    switch (nsnumber.GetNSNumberType())
                    {
                        case NSNumber.INTEGER:
                            return nsnumber.ToLong();
                        case NSNumber.REAL:
                            return nsnumber.ToDouble();
                        case NSNumber.BOOLEAN:
                            return nsnumber.ToBool();
                        default:
                            break;
                    }

                    break;

                case NSString nsstring:
                    return nsstring.ToString();

                default:
                    break;
            }

            return null;
        }

        private static Dictionary<string, object> JSONCompatibleDictionary(NSDictionary plistDictionary)
        {
            var dictionary = new Dictionary<string, object>();
            foreach (var entry in plistDictionary)
            {
                if (entry.Key is string keyString)
                {
                    var value = JSONCompatibleObject(entry.Value);
                    if (value != null)
                    {
                        dictionary[keyString] = value;
                    }
                }
            }
            return dictionary;
        }

    }
}

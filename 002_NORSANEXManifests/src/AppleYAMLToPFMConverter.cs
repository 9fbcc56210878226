/*
 * Turns a parsed Apple YAML payload manifest into a property-list dictionary of pfm_ keys. It
 * starts from a shared template and fills in the title, description, domain and supported OSes,
 * plus one subkey dictionary per YAML payload key. Convert does the core work.
 * ConvertToProfileCreatorPFM then strips the pfmx_supported_oses entries, while
 * ConvertToCydaTraPFM passes the result through ThirdPartyManifest and wraps it back into an
 * NSDictionary. Payload keys are converted recursively by AddPayloadKeyElements, which maps YAML
 * type names to plist types and uses GetNSObjectFromDotNETObject to turn defaults, range lists and
 * bounds into typed plist values, dropping any that do not convert. The title, description and
 * payload type are also written as pfm_default into the template's matching top-level subkeys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Claunia.PropertyList;
using NORSANEX.Manifests.AppleYAML;
using NORSANEX.Manifests.cydaTraPFM;

namespace NORSANEX.Manifests
{
    public class AppleYAMLToPFMConverter
    {
        /// <summary>
        /// Maps the angle-bracketed YAML type names to plist types. Any other text, including an
        /// unbracketed name, yields null, and callers then skip the type-dependent fields of that
        /// key.
        /// </summary>
        private static PFMGenerator.PlistType? MapYAMLTypeToPlist(string yamlType)
        {
            switch (yamlType)
            {
                case "<array>":
                    return PFMGenerator.PlistType.Array;
                
                case "<boolean>":
                    return PFMGenerator.PlistType.Boolean;
                
                case "<date>":
                    return PFMGenerator.PlistType.Date;

                case "<data>":
                    return PFMGenerator.PlistType.Data;

                case "<dictionary>":
                    return PFMGenerator.PlistType.Dictionary;

                case "<integer>":
                    return PFMGenerator.PlistType.Integer;

                case "<real>":
                    return PFMGenerator.PlistType.Real;

                case "<string>":
                    return PFMGenerator.PlistType.String;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Produces the Convert result with pfmx_supported_oses removed at the root and in every
        /// subkey dictionary reachable through pfm_subkeys arrays.
        /// </summary>
        public static NSDictionary ConvertToProfileCreatorPFM(Manifest yamlRoot)
        {
            var pfmDictionary = Convert(yamlRoot);
            RemoveSupportedOSes(pfmDictionary);
            return pfmDictionary;
        }

        /// <summary>
        /// Round-trips through a plain dictionary so ThirdPartyManifest can rework it, then wraps
        /// the returned dictionary as plist objects again.
        /// </summary>
        public static NSDictionary ConvertToCydaTraPFM(Manifest yamlRoot)
        {
            var genericDictionary = Convert(yamlRoot);
            var dictionary = ThirdPartyManifest.ConvertToCydaTra(genericDictionary.ToDictionary());
            return NSObject.Wrap(dictionary);
        }

        /// <summary>
        /// Recurses only through dictionaries found in pfm_subkeys arrays; entries of other types
        /// in those arrays are left untouched.
        /// </summary>
        private static void RemoveSupportedOSes(NSDictionary dictionary)
        {
            dictionary.Remove("pfmx_supported_oses");

            if (dictionary.Get("pfm_subkeys") is NSArray subkeys)
            {
                foreach (var subkey in subkeys.OfType<NSDictionary>())
                {
                    RemoveSupportedOSes(subkey);
                }
            }
        }

        /// <summary>
        /// The dictionary obtained from GetPFMTemplate is filled in and returned itself, so the
        /// payload keys end up merged into the template's own pfm_subkeys array.
        /// </summary>
        public static NSDictionary Convert(Manifest yamlRoot)
        {
            // Grab the shared template for PFM dictionary elements.
            var pfmDictionary = ManifestBuilder.GetPFMTemplate();

            // Grab the subkeys, if they exist.
            NSArray topLevelSubkeys = null;
            // If the template has no pfm_subkeys array, topLevelSubkeys stays null and every
            // AddDefaultValueToSubkey call below does nothing.
            if (pfmDictionary.TryGetValue("pfm_subkeys", out NSObject subkeysObject))
            {
                if (subkeysObject is NSArray subkeysArray)
                {
                    topLevelSubkeys = subkeysArray;
                }
            }

            // Set name, description from the title, description of the YAML.
            if (yamlRoot.Title is string title)
            {
                pfmDictionary.Add("pfm_title", title);
                // The title also becomes the default of the template subkey whose pfm_name is
                // PayloadDisplayName, if such a subkey exists.
                AddDefaultValueToSubkey(topLevelSubkeys, title, "PayloadDisplayName");

            }

            if (yamlRoot.Description is string description)
            {
                pfmDictionary.Add("pfm_description", description);
                AddDefaultValueToSubkey(topLevelSubkeys, description, "PayloadDescription");
            }

            CascadingManifestSettings? cascadingSettings = null;

            var payload = yamlRoot.Payload;
            if (payload != null)
            {
                // Set the domain.
                if (payload.PayloadType is string payloadType)
                {
                    pfmDictionary.Add("pfm_domain", payloadType);
                    // The payload type serves as the default for both the PayloadIdentifier and
                    // PayloadType subkeys of the template.
                    AddDefaultValueToSubkey(topLevelSubkeys, payloadType, "PayloadIdentifier");
                    AddDefaultValueToSubkey(topLevelSubkeys, payloadType, "PayloadType");
                }

                if (payload.SupportedOSes is NORSANEX.Manifests.AppleYAML.SupportedOSes yamlSupportedOSes)
                {
                    // Set the supported OSes.
                    var pfmOSes = new NORSANEX.Manifests.cydaTraPFM.SupportedOSes(yamlSupportedOSes);
                    // The flags here are true for AsProfileCreatorDictionary and false for
                    // AsDictionary, the reverse of the per-key conversion in
                    // AddPayloadKeyElements. Each result is added only when non-empty, so OS data
                    // that yields nothing leaves the dictionary unchanged.
                    var supportedOSDictionary = pfmOSes.AsProfileCreatorDictionary(true);
                    if (supportedOSDictionary.Keys.Count > 0)
                    {
                        pfmDictionary.AddEntriesFromDictionary(NSObject.Wrap(supportedOSDictionary));
                    }
                    var cydaTraSupportedOSDictionary = NSObject.Wrap(pfmOSes.AsDictionary(false));
                    if (cydaTraSupportedOSDictionary.Count > 0)
                    {
                        // Indexer assignment replaces any pfmx_supported_oses the template may
                        // already hold instead of throwing on a duplicate key as Add would.
                        pfmDictionary["pfmx_supported_oses"] = cydaTraSupportedOSDictionary;
                    }
                }
            }

            // Add last_modified element.
            pfmDictionary.Add("pfm_last_modified", DateTime.Now);

            // Add "pfm_unique".
            if (!pfmDictionary.ContainsKey("pfm_unique"))
            {
                // Set only when the template lacks pfm_unique, so a template value wins over this
                // false default.
                pfmDictionary["pfm_unique"] = new NSNumber(false);
            }

            // Add payload key elements.
            var payloadKeys = yamlRoot.PayloadKeys;
            if (payloadKeys != null)
            {
                AddPayloadKeyElements(pfmDictionary, payloadKeys, cascadingSettings);
            }

            return pfmDictionary;
        }

        /// <summary>
        /// Returns the first dictionary whose pfm_name string equals lookupName exactly
        /// (case-sensitive), or null when none matches; non-dictionary entries in the array are
        /// ignored.
        /// </summary>
        private static NSDictionary GetSubkey(NSArray subkeys, string lookupName)
        {
            return new List<NSObject>(subkeys)
                .OfType<NSDictionary>()
                .ToList()
                .FirstOrDefault(subkey =>
                    subkey.TryGetValue("pfm_name", out NSObject value) &&
                    value is NSString nsstring &&
                    nsstring.ToString() == lookupName
                );
        }

        /// <summary>
        /// Does nothing when the subkeys array is null or when no subkey has the given pfm_name.
        /// </summary>
        internal static void AddDefaultValueToSubkey(
            NSArray subkeys,
            string yamlValue,
            string subkeyName
        )
        {
            if (subkeys is NSArray subkeysArray)
            {
                var subkey = GetSubkey(subkeysArray, subkeyName);
                if (subkey != null)
                {
                    subkey.Add("pfm_default", yamlValue);
                }
            }
        }


        /// <summary>
        /// Builds one subkey dictionary per YAML key in input order, recursing into nested keys.
        /// The whole batch is then appended to pfmElement's pfm_subkeys: merged after any existing
        /// entries, such as the template's, or stored as a new array. Fields whose YAML value is
        /// missing or does not convert are simply omitted.
        /// </summary>
        private static void AddPayloadKeyElements(NSDictionary pfmElement, PayloadKey[] yamlPayloadKeys, CascadingManifestSettings? parentSettings = null)
        {
            var arrayOfSubkeys = new NSArray();
            foreach (var yamlKey in yamlPayloadKeys)
            {
                var pfmSubkey = new NSDictionary();
                if (yamlKey.Key is string key)
                {
                    pfmSubkey.Add("pfm_name", key);
                }

                if (yamlKey.Title is string title)
                {
                    pfmSubkey.Add("pfm_title", title);
                }

                if (yamlKey.Content is string description)
                {
                    pfmSubkey.Add("pfm_description", description);
                }

                // Default, range list, format and range bounds all depend on a recognized type. A
                // key with an unknown or missing type keeps only its name, title, description,
                // requirement, subkeys and OS info.
                if (yamlKey.Type is string yamlType)
                {
                    var plistType = MapYAMLTypeToPlist(yamlType);
                    if (plistType != null)
                    {
                        var type = plistType.Value;
                        pfmSubkey.Add("pfm_type", PFMGenerator.PlistTypeString(type));

                        var yamlDefault = yamlKey.Default;
                        if (yamlDefault != null)
                        {
                            // Example: a default of "5" on an <integer> key becomes an integer
                            // NSNumber 5, while "five" fails to parse, yields null, and no
                            // pfm_default is written.
                            var pfmDefault = GetNSObjectFromDotNETObject(yamlDefault, type);
                            if (pfmDefault != null)
                            {
                                pfmSubkey.Add("pfm_default", pfmDefault);
                            }
                        }

                        // Items that fail to convert are dropped individually, and pfm_range_list
                        // is written only if at least one item survives.
                        var pfmRangeList = new NSArray();
                        var yamlRangeList = yamlKey.Rangelist;
                        if (yamlRangeList != null)
                        {
                            foreach (var yamlRangeItem in yamlRangeList)
                            {
                                var nsObjectItem = GetNSObjectFromDotNETObject(yamlRangeItem, type);
                                if (nsObjectItem != null)
                                {
                                    pfmRangeList.Add(nsObjectItem);
                                }
                            }
                            if (pfmRangeList.Count() > 0)
                            {
                                pfmSubkey.Add("pfm_range_list", pfmRangeList);
                            }
                        }

                        // If the subkey type is "String", need to check for formatting info.
                        if (type == PFMGenerator.PlistType.String)
                        {
                            // An explicit Format takes precedence; otherwise ValueType supplies a
                            // pattern, and Subtype is consulted only when ValueType is absent.
                            if (yamlKey.Format is string format)
                            {
                                pfmSubkey.Add("pfm_format", new NSString(format));
                            }
                            else
                            {
                                if (yamlKey.ValueType is NORSANEX.Manifests.AppleYAML.ValueType valueType)
                                {
                                    switch (valueType)
                                    {
                                        case NORSANEX.Manifests.AppleYAML.ValueType.Domain:
                                        case NORSANEX.Manifests.AppleYAML.ValueType.DomainPrefix:
                                            break;

                                        case NORSANEX.Manifests.AppleYAML.ValueType.Email:
                                            pfmSubkey.Add("pfm_format", new NSString(@"^[^@]+@[^@]+$"));
                                            break;

                                        case NORSANEX.Manifests.AppleYAML.ValueType.Localtime:
                                            // Localtime accepts yyyy-mm-ddThh:mm:ss with no zone;
                                            // the Timestamp pattern below additionally requires a
                                            // trailing Z or a signed four-digit offset.
                                            pfmSubkey.Add("pfm_format", new NSString(@"^\d\d\d\d-[01]\d-[0-3]\dT[0-2]\d:[0-5]\d:[0-5]\d$"));
                                            break;

                                        case NORSANEX.Manifests.AppleYAML.ValueType.Timestamp:
                                            pfmSubkey.Add("pfm_format", new NSString(@"^\d\d\d\d-[01]\d-[0-3]\dT[0-2]\d:[0-5]\d:[0-5]\d(Z|[\+\-]\d{4})$"));
                                            break;

                                        case NORSANEX.Manifests.AppleYAML.ValueType.URL:
                                            pfmSubkey.Add("pfm_format", new NSString(@"^https?://.+$"));
                                            break;

                                        case NORSANEX.Manifests.AppleYAML.ValueType.UUID:
                                            // Accepts ASCII letters or digits in hyphen-separated
                                            // groups of 8, 4, 4, 4 and 12 characters.
                                            pfmSubkey.Add("pfm_format", new NSString(@"^[0-9A-Za-z]{8}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{12}$"));
                                            break;

                                        default:
                                            break;
                                    }
                                }
                                else if (yamlKey.Subtype is string subtype)
                                {
                                    switch (subtype)
                                    {
                                        case "url":
                                            pfmSubkey.Add("pfm_format", new NSString(@"^https?://.+$"));
                                            break;

                                        case "hostname":
                                            break;

                                        case "email":
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }
                        }

                        // Bounds are converted with the key's plist type, so for an <integer> key
                        // a Min of "0" becomes pfm_range_min 0. A bound that fails to parse is
                        // left out independently of the other bound.
                        if (yamlKey.Range is NORSANEX.Manifests.AppleYAML.Range yamlRange)
                        {
                            var yamlMin = yamlRange.Min;
                            if (yamlMin != null)
                            {
                                var pfmMin = GetNSObjectFromDotNETObject(yamlMin, type);
                                if (pfmMin != null)
                                {
                                    pfmSubkey.Add("pfm_range_min", pfmMin);
                                }
                            }

                            var yamlMax = yamlRange.Max;
                            if (yamlMax != null)
                            {
                                var pfmMax = GetNSObjectFromDotNETObject(yamlMax, type);
                                if (pfmMax != null)
                                {
                                    pfmSubkey.Add("pfm_range_max", pfmMax);
                                }
                            }
                        }
                    }
                }

                // Only the exact value "required" produces pfm_require "always"; any other
                // presence value leaves the key without a requirement entry.
                if (yamlKey.Presence is string presence)
                {
                    if (presence == "required")
                    {
                        pfmSubkey.Add("pfm_require", "always");
                    }
                }

                if (yamlKey.Subkeys is PayloadKey[] subkeys)
                {
                    // The type is mapped again here because this block runs whether or not the
                    // type was recognized. A missing type gives null, which fails the Dictionary
                    // test and falls through to plain recursion.
                    var plistType = yamlKey.Type is string subkeyType ? MapYAMLTypeToPlist(subkeyType) : null;
                    // A dictionary whose only child is keyed ANY is rewritten as a {{key}} string
                    // entry plus a {{value}} entry taken from the ANY key.
                    if (plistType == PFMGenerator.PlistType.Dictionary && AreSubkeysCustomDictionary(subkeys))
                    {
                        var convertedSubkeys = SubkeysForCustomDictionary(pfmSubkey, subkeys);
                        AddPayloadKeyElements(pfmSubkey, convertedSubkeys);
                    }
                    else
                    {
                        AddPayloadKeyElements(pfmSubkey, subkeys);
                    }
                }

                if (yamlKey.SupportedOSes is NORSANEX.Manifests.AppleYAML.SupportedOSes yamlSupportedOSes)
                {
                    // Set the supported OSes.
                    var pfmOSes = new NORSANEX.Manifests.cydaTraPFM.SupportedOSes(yamlSupportedOSes);
                    // Per-key OS data uses the opposite flags from the manifest root in Convert.
                    var supportedOSDictionary = pfmOSes.AsProfileCreatorDictionary(false);
                    if (supportedOSDictionary.Keys.Count > 0)
                    {
                        pfmSubkey.AddEntriesFromDictionary(NSObject.Wrap(supportedOSDictionary));
                    }
                    var cydaTraSupportedOSDictionary = NSObject.Wrap(pfmOSes.AsDictionary(true));
                    if (cydaTraSupportedOSDictionary.Count > 0)
                    {
                        pfmSubkey["pfmx_supported_oses"] = cydaTraSupportedOSDictionary;
                    }
                }

                // Every YAML key yields an entry, even one with no recognized fields, so the
                // number of entries matches the input array.
                arrayOfSubkeys.Add(pfmSubkey);
            }


            // pfmElement is the template root on the first call and a fresh subkey dictionary on
            // recursive calls. A fresh subkey has no array yet, so a new one is added.
            if (pfmElement.TryGetValue("pfm_subkeys", out NSObject subkeysObject) && subkeysObject is NSArray subkeysArray)
            {
                // Just merge with the existing.
                subkeysArray.AddObjects(arrayOfSubkeys);
            }
            else
            {
                // Otherwise add to the pfmElement.
                pfmElement.Add("pfm_subkeys", arrayOfSubkeys);
            }
        }

        /// <summary>
        /// Expects a non-empty array, since First throws otherwise; it is reached only after
        /// AreSubkeysCustomDictionary confirms exactly one element. The generated key entry
        /// inherits Presence and Repetition from that element, and the value entry is its
        /// ShallowCopy renamed {{value}}.
        /// </summary>
        private static PayloadKey[] SubkeysForCustomDictionary(NSDictionary subkey, PayloadKey[] yamlPayloadKeys)
        {
            var first = yamlPayloadKeys.First();
            var key = new PayloadKey
            {
                Content = "",
                Key = "{{key}}",
                Type = "<string>",
                Presence = first.Presence,
                Repetition = first.Repetition
            };
            var value = first.ShallowCopy();
            value.Key = "{{value}}";

            return new PayloadKey[] { key, value };
        }

        /// <summary>
        /// Converts a deserialized YAML value to a plist object of the expected type. It returns
        /// null whenever the value's .NET shape does not fit the type or parsing throws. Strings
        /// are parsed per type, and any .NET type other than string, List&lt;object&gt; or
        /// Dictionary&lt;object, object&gt;, such as a boxed number, returns null.
        /// </summary>
        internal static NSObject GetNSObjectFromDotNETObject(object dotnetObject, PFMGenerator.PlistType supposedType)
        {
            switch (dotnetObject)
            {
                case string s:
                    switch (supposedType)
                    {
                        // Example: "true" for a Boolean key yields a boolean NSNumber; text that
                        // NSNumber cannot parse throws, is caught, and ends in null.
                        case PFMGenerator.PlistType.Boolean:
                            try
                            {
                                return new NSNumber(s);
                            }
                            catch { }
                            break;

                        case PFMGenerator.PlistType.Date:
                            try
                            {
                                return new NSDate(s);
                            }
                            catch { }
                            break;

                        case PFMGenerator.PlistType.Data:
                            try
                            {
                                return new NSData(s);
                            }
                            catch { }
                            break;

                        case PFMGenerator.PlistType.Integer:
                            try
                            {
                                return new NSNumber(s, NSNumber.INTEGER);
                            }
                            catch { }
                            break;

                        case PFMGenerator.PlistType.Real:
                            try
                            {
                                return new NSNumber(s, NSNumber.REAL);
                            }
                            catch { }
                            break;

                        case PFMGenerator.PlistType.String:
                            try
                            {
                                return new NSString(s);
                            }
                            catch { }
                            break;

                        default:
                            break;
                    }
                    break;

                // Lists are wrapped whole; for any type other than Array, or if wrapping throws,
                // null is returned.
                case List<object> l:
                    switch (supposedType)
                    {
                        case PFMGenerator.PlistType.Array:
                            try
                            {
                                return NSObject.Wrap(l);
                            }
                            catch { }
                            break;

                        default:
                            break;
                    }
                    break;

                // Dictionaries are accepted whatever supposedType is. Entries with non-string keys
                // are dropped, and if none remain the result is null rather than an empty
                // dictionary.
                case Dictionary<object, object> d:
                    var dictionary = new Dictionary<string, object>();
                    foreach (var kvp in d)
                    {
                        if (kvp.Key is string key)
                        {
                            dictionary.Add(key, kvp.Value);
                        }
                    }
                    if (dictionary.Count > 0)
                    {
                        try
                        {
                            return NSObject.Wrap(dictionary);
                        }
                        catch { }
                    }
                    break;

                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// True only for exactly one subkey whose Key is the literal, case-sensitive ANY.
        /// </summary>
        private static bool AreSubkeysCustomDictionary(PayloadKey[] subkeys)
        {
            return subkeys.Length == 1 && subkeys.First().Key == "ANY";
        }
    }
}

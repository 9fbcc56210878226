/*
 * Builds a PFM manifest dictionary from a parsed Jamf JSON schema manifest. Convert starts from
 * the PFM template, fills in the top-level title, description and domain, and also passes each of
 * them to AddDefaultValueToSubkey for the matching payload key. It then walks the schema
 * properties. Each property goes through AddPropertyAsSubkey, which picks a plist type, copies
 * metadata and constraints, and recurses through AddItemsAsSubkey for arrays and
 * AddPropertiesAsSubkeys for objects, so the subkeys follow the schema's nesting. Defaults, enum
 * entries and bounds become plist objects through GetNSObjectFromJsonElement only when their JSON
 * kind fits the chosen type.
 */
using System;
using System.Linq;
using System.Text.Json;
using Claunia.PropertyList;
using NORSANEX.Manifests.JamfJSON;

namespace NORSANEX.Manifests
{
    public class JamfJSONToProfileCreatorPFMConverter
    {
        /// <summary>
        /// Translates a JSON Schema type name into a plist type: "object" becomes Dictionary and
        /// "number" becomes Real. "null", unknown names or other casing give null, which sends
        /// AddPropertyAsSubkey to its anyOf and properties fallbacks.
        /// </summary>
        private static PFMGenerator.PlistType? MapJamfTypeToPlist(string jamfType)
        {
            switch (jamfType)
            {
                case "array":
                    return PFMGenerator.PlistType.Array;
                case "boolean":
                    return PFMGenerator.PlistType.Boolean;
                case "object":
                    return PFMGenerator.PlistType.Dictionary;
                case "integer":
                    return PFMGenerator.PlistType.Integer;
                case "number":
                    return PFMGenerator.PlistType.Real;
                case "string":
                    return PFMGenerator.PlistType.String;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Keys are added in a fixed order: the template, then title, description and domain, then
        /// the schema subkeys appended after any subkeys the template already holds, and last
        /// pfm_last_modified with the local current time. A missing Title or Description leaves
        /// that key out, but pfm_domain is always written.
        /// </summary>
        public static NSDictionary Convert(Manifest jamfManifest, string domain)
        {
            NSDictionary manifestDict = ManifestBuilder.GetPFMTemplate();

            // Stays null when the template has no pfm_subkeys entry or that entry is not an array;
            // it is still passed to the default-value calls below.
            NSArray topLevelManifestSubkeyArray = null;
            if (manifestDict.TryGetValue("pfm_subkeys", out NSObject topLevelManifestSubkeys) && topLevelManifestSubkeys is NSArray templateSubkeyArray)
                topLevelManifestSubkeyArray = templateSubkeyArray;

            if (jamfManifest.Title is string title)
            {
                manifestDict.Add("pfm_title", title);
                // Add as default value for PayloadDisplayName key
                AppleYAMLToPFMConverter.AddDefaultValueToSubkey(topLevelManifestSubkeyArray, title, "PayloadDisplayName");
            }

            if (jamfManifest.Description is string description)
            {
                manifestDict.Add("pfm_description", description);
                // Add as default value for PayloadDescription key
                AppleYAMLToPFMConverter.AddDefaultValueToSubkey(topLevelManifestSubkeyArray, description, "PayloadDescription");
            }

            manifestDict.Add("pfm_domain", domain);
            // Add as default value for PayloadIdentifier key
            AppleYAMLToPFMConverter.AddDefaultValueToSubkey(topLevelManifestSubkeyArray, domain, "PayloadIdentifier");


            // A manifest without Properties keeps only the template's subkeys.
            if (jamfManifest.Properties is var properties && properties != null)
                AddPropertiesAsSubkeys(manifestDict, properties);

            manifestDict.Add("pfm_last_modified", DateTime.Now);

            return manifestDict;
        }

        /// <summary>
        /// Converts each schema property into a named subkey, in dictionary enumeration order, and
        /// skips those AddPropertyAsSubkey cannot type. New subkeys are appended to an existing
        /// pfm_subkeys array so template keys stay first. If there is none, or the existing value
        /// is not an array, a fresh array is stored. When nothing converts, pfmElement is left
        /// untouched.
        /// </summary>
        private static void AddPropertiesAsSubkeys(NSDictionary pfmElement, System.Collections.Generic.Dictionary<string, Property> properties)
        {
            NSArray subkeys = new NSArray();
            foreach (var prop in properties)
            {
                AddPropertyAsSubkey(prop.Value, prop.Key, subkeys);
            }

            if (subkeys.Count > 0)
            {
                if (pfmElement.TryGetValue("pfm_subkeys", out NSObject existingSubkeys))
                {
                    if (existingSubkeys is NSArray subkeyArray)
                    {
                        subkeyArray.AddObjects(subkeys);
                        return;
                    }
                }

                pfmElement["pfm_subkeys"] = subkeys;
            }
        }

        /// <summary>
        /// Uses the same merge rules as AddPropertiesAsSubkeys, but for an array's single item
        /// schema. That schema becomes one unnamed subkey, because propertyName is null and
        /// pfm_name is omitted.
        /// </summary>
        private static void AddItemsAsSubkey(NSDictionary pfmElement, Property items)
        {
            NSArray subkeys = new NSArray();
            AddPropertyAsSubkey(items, null, subkeys);

            if (subkeys.Count > 0)
            {
                if (pfmElement.TryGetValue("pfm_subkeys", out NSObject existingSubkeys))
                {
                    if (existingSubkeys is NSArray subkeyArray)
                    {
                        subkeyArray.AddObjects(subkeys);
                        return;
                    }
                }

                pfmElement["pfm_subkeys"] = subkeys;
            }
        }

        /// <summary>
        /// Builds one subkey dictionary and appends it to subkeys, or returns without adding
        /// anything when no plist type can be found.
        /// </summary>
        private static void AddPropertyAsSubkey(Property property, string propertyName, NSArray subkeys)
        {
            Property prop = property;
            PFMGenerator.PlistType plistType;

            if (property.Type is string unwrappedPropertyType && MapJamfTypeToPlist(unwrappedPropertyType) is PFMGenerator.PlistType typeFromMapping)
            {
                plistType = typeFromMapping;
            }
            else
            {
                // Try to find a non-null child property in anyOf
                Property anyOfProperty = null;
                // When Type is missing or unmapped, the first anyOf entry whose type is set and
                // not "null" is used. For example, anyOf [{type: null}, {type: string, maxLength:
                // 5}] gives String. prop then switches to that entry, so its default, enum, bounds
                // and items feed the subkey, while title, description and links still come from
                // the outer property.
                if (property.AnyOf is var anyOfCollection && anyOfCollection != null)
                    anyOfProperty = anyOfCollection.FirstOrDefault(testedProperty => testedProperty.Type != "null" && testedProperty.Type != null);

                // If that first entry's type is itself unmapped, later anyOf entries are not
                // tried.
                if (anyOfProperty != null && anyOfProperty.Type is string unwrappedType && MapJamfTypeToPlist(unwrappedType) is PFMGenerator.PlistType anyOfTypeFromMapping)
                {
                    plistType = anyOfTypeFromMapping;
                    prop = anyOfProperty;
                }
                else if (property.Properties != null)
                {
                    // A schema without a usable type that still lists properties is treated as an
                    // object.
                    plistType = PFMGenerator.PlistType.Dictionary;
                }
                else
                {
                    // With no usable type, the property is left out of the output.
                    return;
                }
            }

            NSDictionary pfmSubkey = new NSDictionary();
            pfmSubkey.Add("pfm_type", PFMGenerator.PlistTypeString(plistType));

            if (propertyName is string unwrappedPropertyName)
                pfmSubkey.Add("pfm_name", unwrappedPropertyName);

            if (property.Title is string title)
                pfmSubkey.Add("pfm_title", title);

            if (property.Description is string description)
                pfmSubkey.Add("pfm_description", description);

            // A default that does not fit the chosen type, such as a string default on an integer
            // key, converts to null and is left out. Array and object defaults are never carried,
            // because GetNSObjectFromJsonElement returns null for those types.
            if (prop.Default is JsonElement jsonElementDefault)
            {
                if (GetNSObjectFromJsonElement(jsonElementDefault, plistType) is NSObject plistDefault)
                    pfmSubkey.Add("pfm_default", plistDefault);
            }

            // Declared outside the enum block so the titles check further down can compare against
            // its count even when there is no enum.
            NSArray pfmRangeList = new NSArray();
            if (prop.Enum is var rangeListCollection && rangeListCollection != null)
            {
                foreach (var rangeListItem in rangeListCollection)
                {
                    if (rangeListItem is JsonElement rangeListItemJsonElement)
                    {
                        if (GetNSObjectFromJsonElement(rangeListItemJsonElement, plistType) is NSObject rangeListPlistObject)
                            pfmRangeList.Add(rangeListPlistObject);
                    }
                }

                // Enum values that fail conversion are skipped, so this list can be shorter than
                // the schema's enum.
                if (pfmRangeList.Count() > 0)
                    pfmSubkey.Add("pfm_range_list", pfmRangeList);
            }

            // Each min/max source is limited to a distinct plist type (numbers, strings, arrays),
            // so a subkey gets at most one pfm_range_min and one pfm_range_max.
            if (prop.Minimum is JsonElement minimumJsonElement)
            {
                if (GetNSObjectFromJsonElement(minimumJsonElement, plistType) is NSObject minimumPlistObject)
                {
                    if (plistType == PFMGenerator.PlistType.Integer || plistType == PFMGenerator.PlistType.Real)
                        pfmSubkey.Add("pfm_range_min", minimumPlistObject);
                }
            }

            if (prop.Maximum is JsonElement maximumJsonElement)
            {
                if (GetNSObjectFromJsonElement(maximumJsonElement, plistType) is NSObject maximumPlistObject)
                {
                    if (plistType == PFMGenerator.PlistType.Integer || plistType == PFMGenerator.PlistType.Real)
                        pfmSubkey.Add("pfm_range_max", maximumPlistObject);
                }
            }

            // For strings the range keys carry the length limits; for example, maxLength 64 gives
            // pfm_range_max 64.
            if (prop.MinLength is int minLength)
                if (plistType == PFMGenerator.PlistType.String)
                    pfmSubkey.Add("pfm_range_min", new NSNumber(minLength));

            if (prop.MaxLength is int maxLength)
                if (plistType == PFMGenerator.PlistType.String)
                    pfmSubkey.Add("pfm_range_max", new NSNumber(maxLength));

            // For arrays the range keys carry item counts instead.
            if (prop.MinItems is int minItems)
                if (plistType == PFMGenerator.PlistType.Array)
                    pfmSubkey.Add("pfm_range_min", new NSNumber(minItems));

            if (prop.MaxItems is int maxItems)
                if (plistType == PFMGenerator.PlistType.Array)
                    pfmSubkey.Add("pfm_range_max", new NSNumber(maxItems));

            // The schema pattern is copied unchanged into pfm_format, only for strings.
            if (prop.Pattern is string pattern)
                if (plistType == PFMGenerator.PlistType.String)
                    pfmSubkey.Add("pfm_format", new NSString(pattern));


            if (prop.Options is PropertyOptions options)
            {
                if (options.EnumTitles is var titlesCollection && titlesCollection != null)
                {
                    var pfmRangeTitlesList = new NSArray();
                    foreach(var item in titlesCollection)
                    {
                        if (item is JsonElement titleJsonElement)
                        {
                            if (GetNSObjectFromJsonElement(titleJsonElement, PFMGenerator.PlistType.String) is NSObject pfmTitle)
                                pfmRangeTitlesList.Add(pfmTitle);
                        }
                    }

                    // Titles are kept only when their count equals the number of converted enum
                    // values. Three enum values with three titles are kept. If one enum value
                    // failed conversion (2 against 3), all titles are dropped, so no title pairs
                    // with the wrong value by position.
                    if (pfmRangeTitlesList.Count == pfmRangeList.Count && pfmRangeTitlesList.Count > 0)
                        pfmSubkey.Add("pfm_range_list_titles", pfmRangeTitlesList);
                }

                if (options.InputAttributes?.Placeholder is string valuePlaceholder)
                    pfmSubkey.Add("pfm_value_placeholder", valuePlaceholder);
            }
            
            // Only the first link whose Rel is exactly "Documentation" is used; its Href becomes
            // pfm_documentation_url.
            if (property.Links is var links && links != null)
            {
                var documentationLink = links.FirstOrDefault(link => link.Rel == "Documentation");
                if (documentationLink.Rel != null)
                    pfmSubkey.Add("pfm_documentation_url", documentationLink.Href);
            }

            // Recursion follows the chosen type: array items become one nested unnamed subkey, and
            // object properties become named nested subkeys. Properties on an array-typed schema,
            // or items on an object-typed one, are ignored.
            if (plistType == PFMGenerator.PlistType.Array)
            {
                if (prop.Items is Property itemsProperty)
                    AddItemsAsSubkey(pfmSubkey, itemsProperty);
            }
            else if (plistType == PFMGenerator.PlistType.Dictionary)
            {
                if (prop.Properties is var properties && properties != null)
                    AddPropertiesAsSubkeys(pfmSubkey, properties);
            }

            // Appended only after its children are attached, so the parent list receives the
            // finished subkey.
            subkeys.Add(pfmSubkey);
        }

        /// <summary>
        /// Returns a plist value only when the JSON kind matches supposedType. A mismatch, or any
        /// type other than Boolean, Integer, Real and String, gives null, which callers treat as
        /// "skip this value".
        /// </summary>
        internal static NSObject GetNSObjectFromJsonElement(JsonElement jsonElement, PFMGenerator.PlistType supposedType)
        {
            switch (supposedType)
            {
                case PFMGenerator.PlistType.Boolean:
                    if (jsonElement.ValueKind == JsonValueKind.False)
                    {
                        return NSObject.Wrap(false);
                    }
                    else if (jsonElement.ValueKind == JsonValueKind.True)
                    {
                        if (jsonElement.GetBoolean() == true)
                        {
                            return NSObject.Wrap(true);
                        }
                    }
                    return null;
                case PFMGenerator.PlistType.Integer:
                    // The NSNumber would default to a 64 bit integer
                    if (jsonElement.ValueKind == JsonValueKind.Number)
                    {
                        // Values in the signed 64-bit range stay integers; for example, 42 is
                        // wrapped as a long.
                        if (jsonElement.TryGetInt64(out var signedIntValue))
                        {
                            // Values above long.MaxValue but within ulong, for example
                            // 18446744073709551615, fall through to the unsigned branch below.
                            return NSObject.Wrap(signedIntValue);
                        }
                        else if (jsonElement.TryGetUInt64(out var unsignedIntValue))
                        {
                            // If the value is large enough, NSNumber.GetInt64() will fail and by default, the builder will export as a _real_
                            return NSObject.Wrap((double)unsignedIntValue);
                        }
                    }
                    // Reached for fractional numbers such as 1.5, for integers outside both 64-bit
                    // ranges, and for non-number kinds.
                    return null;
                case PFMGenerator.PlistType.Real:
                    if (jsonElement.ValueKind == JsonValueKind.Number)
                    {
                        // TryGetDouble also accepts integer-looking JSON, so a real key with
                        // default 3 gets 3.0.
                        if (jsonElement.TryGetDouble(out var value))
                        {
                            return NSObject.Wrap(value);
                        }
                    }
                    return null;
                case PFMGenerator.PlistType.String:
                    if (jsonElement.ValueKind == JsonValueKind.String)
                    {
                        // Any exception while reading the string gives null, the same as a type
                        // mismatch.
                        try
                        {
                            return NSObject.Wrap(jsonElement.GetString());
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    return null;
                default:
                    return null;
            }
        }
    }
}

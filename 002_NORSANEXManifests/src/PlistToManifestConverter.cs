/*
 * Infers a PFM manifest from a sample plist, such as a configuration profile payload, by turning
 * each value into a key prototype builder of the matching type. Convert reads the domain, title
 * and description from the Payload keys and hands every other key to
 * GetKeyPrototypeBuilderForNameAndValue, which recurses into arrays and dictionaries. Array
 * elements are folded by AddBuildersToArray, which calls MergeDictionaryBuilders, so repeated
 * element shapes collapse into fewer prototypes. The filled ManifestBuilder is then built in the
 * requested OutputFormat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Claunia.PropertyList;
using NORSANEX.Manifests.Models.PFM.Builders;
using PFMBuilders = NORSANEX.Manifests.Models.PFM.Builders;

namespace NORSANEX.Manifests
{
    public class PlistToManifestConverter
    {
        #region Version 4 - PFM
        /// <summary>
        /// For example, a root of {PayloadType: "a.b", Enabled: true, Count: 3} gives domain "a.b",
        /// title "a.b", the generated description, and two key prototypes: Boolean "Enabled" and
        /// Integer "Count".
        /// </summary>
        public static NSDictionary Convert(string domain, NSObject plist, OutputFormat outputFormat)
        {
            if (!(plist is NSDictionary plistDictionary))
            {
                throw new PlistRootIsNotDictionaryException();
            }

            string manifestDomain;
            // A string PayloadType overrides the domain argument; a missing or non-string one
            // falls back to the argument.
            if (plistDictionary.TryGetValue("PayloadType", out NSObject manifestBaseDomain))
            {
                if (manifestBaseDomain is NSString manifestPayloadType)
                {
                    manifestDomain = manifestPayloadType.ToString();
                }
                else { manifestDomain = domain; }
            }
            else 
            {
                manifestDomain = domain;
            }

            bool hasManifestTitle = false;
            bool hasManifestDescription = false;

            ManifestBuilder manifestBuilder = new ManifestBuilder(manifestDomain);
            foreach (var keyObjectPair in plistDictionary)
            {
                switch(keyObjectPair.Key)
                {
                    case "PayloadDescription":
                        // A non-string PayloadDescription or PayloadDisplayName is skipped
                        // entirely instead of becoming a key prototype, and the fallback text
                        // below still applies.
                        if (!(keyObjectPair.Value is NSString payloadDescriptionString)) { continue; }
                        manifestBuilder.Description = payloadDescriptionString.ToString();
                        hasManifestDescription = true;
                        break;
                    case "PayloadDisplayName":
                        if (!(keyObjectPair.Value is NSString payloadDisplayNameString)) { continue; }
                        manifestBuilder.Title = payloadDisplayNameString.ToString();
                        hasManifestTitle = true;
                        break;
                    case "PayloadType":
                        // PayloadType has already been used as the domain, so it gets no key
                        // prototype.
                        continue;
                    default:
                        // Any other key becomes a key prototype, including other Payload keys. An
                        // unsupported value type throws UnexpectedTypeException out of Convert.
                        KeyPrototypeBuilder keyPrototypeBuilder = GetKeyPrototypeBuilderForNameAndValue(keyObjectPair.Key, keyObjectPair.Value);
                        manifestBuilder.AddKeyPrototype(keyPrototypeBuilder);
                        break;
                }
            }

            // The fallbacks run after the loop, so a real title or description found anywhere in
            // the dictionary wins.
            if (!hasManifestTitle)
                manifestBuilder.Title = manifestDomain;
            if (!hasManifestDescription)
                manifestBuilder.Description = $"Preferences for bundle ID {manifestDomain} were automatically generated from a sampled configuration profile.";
            
            return manifestBuilder.Build(outputFormat);
        }

        /// <summary>
        /// Picks a builder class from the runtime plist class and recurses for containers. The name
        /// is set last, so it is null for array elements and the dictionary key otherwise.
        /// </summary>
        public static KeyPrototypeBuilder GetKeyPrototypeBuilderForNameAndValue(string name, NSObject value)
        {
            KeyPrototypeBuilder builder;
            // Only filled and used in the dictionary case.
            List<KeyPrototypeBuilder> subkeyPrototypeArray = new List<KeyPrototypeBuilder>();

            // One of the most important parts of the expected output is the intended plist type
            switch (value)
            {
                case NSNumber number:
                    // NSNumber covers booleans, reals and integers; a number that is neither
                    // boolean nor real gets an integer prototype.
                    if (number.isBoolean())
                    {
                        builder = new BooleanKeyPrototypeBuilder();
                    }
                    else if (number.isReal())
                    {
                        builder = new RealKeyPrototypeBuilder();
                    }
                    else
                    {
                        builder = new IntegerKeyPrototypeBuilder();
                    }
                    break;
                case NSString stringObject:
                    builder = new StringKeyPrototypeBuilder();
                    break;
                case NSData dataObject:
                    builder = new DataKeyPrototypeBuilder();
                    break;
                case NSDate dateObject:
                    builder = new DateKeyPrototypeBuilder();
                    break;
                case NSArray arrayObject:
                    PFMBuilders.ArrayKeyPrototypeBuilder arrayBuilder = new PFMBuilders.ArrayKeyPrototypeBuilder();
                    // Each element is built without a name and then folded, so [1, 2, 3] gives a
                    // single Integer prototype and ["a", 1] gives a String and an Integer.
                    var subkeyBuilders = arrayObject.Select(subkeyValue => GetKeyPrototypeBuilderForNameAndValue(null, subkeyValue)).ToList();
                    AddBuildersToArray(arrayBuilder, subkeyBuilders);
                    builder = arrayBuilder;
                    break;
                case NSDictionary dictionaryObject:
                    DictionaryKeyPrototypeBuilder dictionaryBuilder = new DictionaryKeyPrototypeBuilder();
                    // Dictionary entries keep their keys as names, recursing to any depth.
                    foreach (var keyObjectPair in dictionaryObject)
                    {
                        subkeyPrototypeArray.Add(GetKeyPrototypeBuilderForNameAndValue(keyObjectPair.Key, keyObjectPair.Value));
                    }
                    dictionaryBuilder.AddKeyPrototypes(subkeyPrototypeArray);
                    builder = dictionaryBuilder;
                    break;
                default:
                    // A value of any other plist class has no builder and stops the conversion.
                    throw new UnexpectedTypeException();
            }

            builder.Name = name;
            return builder;
        }

        /// <summary>
        /// Given two dictionary builders, will attempt to merge the subkeys of the second into the first. Matching based on key names. Conflicts will be resolved in favor of the first.
        /// </summary>
        /// <param name="targetBuilder"></param>
        /// <param name="sourceBuilder"></param>
        public static void MergeDictionaryBuilders(PFMBuilders.DictionaryKeyPrototypeBuilder targetBuilder, PFMBuilders.DictionaryKeyPrototypeBuilder sourceBuilder)
        {
            // The name mapping is read once from the target, before any source builders are
            // appended.
            var namedBuilderMapping = targetBuilder.GetBuilderNameMapping();

            // Attempt to match buiders in B with builders in A
            // If match, merge builders, nesting as deep as necessary; matching determined by name
            // If no match, append the builder to the first
            foreach (var builder in sourceBuilder.SubkeyPrototypeBuilders)
            {
                string key = builder.Name;
                // On a name match, two dictionaries merge recursively and two arrays fold through
                // AddBuildersToArray. Any other pairing, including different types under the same
                // name, leaves the target's builder unchanged.
                if (key != null && namedBuilderMapping.TryGetValue(key, out KeyPrototypeBuilder existingSubkeyBuilder))
                {
                    if (existingSubkeyBuilder is PFMBuilders.DictionaryKeyPrototypeBuilder dictionarySubkeyBuilder && builder is PFMBuilders.DictionaryKeyPrototypeBuilder sourceDictionaryBuilder)
                    {
                        MergeDictionaryBuilders(dictionarySubkeyBuilder, sourceDictionaryBuilder);
                    }
                    else if (existingSubkeyBuilder is PFMBuilders.ArrayKeyPrototypeBuilder arraySubkeyBuilder && builder is PFMBuilders.ArrayKeyPrototypeBuilder sourceArrayBuilder)
                    {
                        AddBuildersToArray(arraySubkeyBuilder, sourceArrayBuilder.SubkeyPrototypeBuilders);
                    }
                }
                else
                {
                    // Unnamed source builders and names not in the target are appended as they
                    // are.
                    targetBuilder.AddKeyPrototype(builder);
                }
            }
        }

        /// <summary>
        /// Folds source element builders into the target array builder. Dictionaries merge into the
        /// first target dictionary that IsCompatibleWith accepts, nested arrays merge into the
        /// first existing nested array, and other builders are added only when no builder of the
        /// same runtime type is present.
        /// </summary>
        public static void AddBuildersToArray(PFMBuilders.ArrayKeyPrototypeBuilder targetArrayBuilder, List<KeyPrototypeBuilder> sourceSubkeyBuilders)
        {
            foreach (var sourceSubkeyBuilder in sourceSubkeyBuilders)
            {
                if (sourceSubkeyBuilder is PFMBuilders.DictionaryKeyPrototypeBuilder sourceDictionaryBuilder)
                {
                    // The as cast followed by OfType keeps only the dictionary builders among the
                    // target's subkeys.
                    var targetDictionaryBuilders = targetArrayBuilder.SubkeyPrototypeBuilders.Select(builder => builder as PFMBuilders.DictionaryKeyPrototypeBuilder).OfType<PFMBuilders.DictionaryKeyPrototypeBuilder>();

                    PFMBuilders.DictionaryKeyPrototypeBuilder compatibleDictionaryBuilder = null;
                    foreach (var tempTargetDictionaryBuilder in targetDictionaryBuilders)
                    {
                        if (tempTargetDictionaryBuilder.IsCompatibleWith(sourceDictionaryBuilder))
                        {
                            compatibleDictionaryBuilder = tempTargetDictionaryBuilder;
                            break;
                        }
                    }

                    if (compatibleDictionaryBuilder != null)
                    {
                        MergeDictionaryBuilders(compatibleDictionaryBuilder, sourceDictionaryBuilder);
                    }
                    else
                    {
                        // No compatible dictionary exists, so the source builder becomes a new
                        // element prototype.
                        targetArrayBuilder.AddKeyPrototype(sourceDictionaryBuilder);
                    }
                }
                else if (sourceSubkeyBuilder is PFMBuilders.ArrayKeyPrototypeBuilder sourceArrayBuilder)
                {
                    var targetArrayBuilders = targetArrayBuilder.SubkeyPrototypeBuilders.Select(builder => builder as PFMBuilders.ArrayKeyPrototypeBuilder).OfType<PFMBuilders.ArrayKeyPrototypeBuilder>();

                    // Any existing nested array counts as compatible, so all nested arrays fold
                    // into the first one.
                    var compatibleArrayBuilder = targetArrayBuilders.FirstOrDefault();
                    if (compatibleArrayBuilder != null)
                    {
                        AddBuildersToArray(compatibleArrayBuilder, sourceArrayBuilder.SubkeyPrototypeBuilders);
                    }
                    else
                    {
                        PFMBuilders.ArrayKeyPrototypeBuilder newArrayBuilder = new PFMBuilders.ArrayKeyPrototypeBuilder();
                        // For the first nested array, the source elements go straight to
                        // AddKeyPrototypes instead of through AddBuildersToArray.
                        newArrayBuilder.AddKeyPrototypes(sourceArrayBuilder.SubkeyPrototypeBuilders);
                        targetArrayBuilder.AddKeyPrototype(newArrayBuilder);
                    }
                }
                else
                {
                    // Other builders are matched by exact runtime type: a second String builder is
                    // discarded and only the first is kept.
                    var existingSubkeyBuilder = targetArrayBuilder.SubkeyPrototypeBuilders.FirstOrDefault(builder => builder.GetType() == sourceSubkeyBuilder.GetType());

                    if (existingSubkeyBuilder == null)
                    {
                        targetArrayBuilder.AddKeyPrototype(sourceSubkeyBuilder);
                    }
                }
            }
        }
        #endregion
    }
}

/*
 * Parses .strings data into a flat key-to-string map, trying the binary property-list format first
 * and the text form second, and drops any value that is not a string. Keys of the form name.pfm_x
 * are grouped lazily into one dictionary of pfm attributes per name. PFMValuesForKeyName reads one
 * group, and GetPFMSupport turns all groups into a pfm_subkeys array. If neither format parses,
 * StringsFileParsingFailed is thrown.
 */
using Claunia.PropertyList;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NORSANEX.Manifests.ManifestBundle
{
    public class StringsFileParsingFailed : Exception
    {
        public StringsFileParsingFailed() : base() { }
    }

    internal class StringsFile
    {
        private Dictionary<string, string> stringsDictionary;
        private Lazy<Dictionary<string, Dictionary<string, string>>> intermediaryDictionary;

        internal StringsFile(string path) : this(File.ReadAllBytes(path))
        {
        }

        internal StringsFile(byte[] data)
        {
            NSDictionary? dictionary = null;
            
            // Exceptions from the binary parser are swallowed, so text data falls through to the
            // parse below.
            try
            {
                if (BinaryPropertyListParser.Parse(data) is NSDictionary dict)
                {
                    dictionary = dict;
                }
            }
            catch { }

            if (dictionary == null)
            {
                // Text .strings content is a sequence of "key" = "value"; pairs with no braces, so
                // it is read as text (UTF-8, or the encoding its byte-order mark names) and wrapped
                // in { } to parse as an ASCII property-list dictionary.
                List<byte> fixedData = Encoding.UTF8.GetBytes(new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd()).ToList();
                // The UTF-8 form of "{" and of "}" is a single byte, so taking [0] is enough; for
                // example, "A" = "B"; becomes {"A" = "B";}.
                fixedData.Insert(0, Encoding.UTF8.GetBytes("{")[0]);
                fixedData.Add(Encoding.UTF8.GetBytes("}")[0]);

                try
                {
                    if (ASCIIPropertyListParser.Parse(fixedData.ToArray()) is NSDictionary dict)
                    {
                        dictionary = dict;
                    }
                }
                catch { }
            }

            // Reached when both parses threw, or when neither produced a dictionary at the root.
            if (dictionary == null)
            {
                throw new StringsFileParsingFailed();
            }

            Dictionary<string, string> stringsDictionary = new Dictionary<string, string>();
            foreach (KeyValuePair<string, NSObject> pair in dictionary)
            {
                string key = pair.Key;

                // Entries whose value is not a string, such as arrays or nested dictionaries, are
                // left out without any error.
                if (pair.Value is NSString valueString)
                {
                    stringsDictionary[key] = valueString.ToString();
                }
            }

            this.stringsDictionary = stringsDictionary;
            this.intermediaryDictionary = new Lazy<Dictionary<string, Dictionary<string, string>>>(() => GetIntermediaryDictionary());
        }

        private Dictionary<string, Dictionary<string, string>> GetIntermediaryDictionary()
        {
            Dictionary<string, Dictionary<string, string>> returnValue = new Dictionary<string, Dictionary<string, string>>();

            // The greedy first group takes everything up to the final dot, and the second group
            // cannot contain a dot. So "Foo.Bar.pfm_title" gives the name "Foo.Bar" and the
            // specifier "pfm_title", while "Foo.pfm_title.x" does not match and is ignored.
            Regex pfmMatcher = new Regex("^(.+)\\.(pfm_[^\\.]+)$", RegexOptions.Multiline | RegexOptions.Compiled);
            foreach (KeyValuePair<string, string> entry in stringsDictionary)
            {
                string key = entry.Key;
                string value = entry.Value;

                Match? match = pfmMatcher.Matches(key).OfType<Match>().FirstOrDefault();
                
                if (match != null && match.Groups.Count == 3)
                {
                    string keyName = match.Groups[1].Value;
                    string pfmSpecifier = match.Groups[2].Value;

                    Dictionary<string, string> existingDictionary;
                    // Entries that share a name are collected into one inner dictionary, created
                    // the first time that name is seen.
                    if (returnValue.TryGetValue(keyName, out Dictionary<string, string>? dict))
                    {
                        existingDictionary = dict;
                    }
                    else
                    {
                        existingDictionary = new Dictionary<string, string>();
                        returnValue[keyName] = existingDictionary;
                    }

                    existingDictionary[pfmSpecifier] = value;
                }
            }

            return returnValue;
        }

        internal string? ValueForKey(string key)
        {
            if (stringsDictionary.TryGetValue(key, out string? value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Returns the cached inner dictionary itself, so a caller that changes it also changes
        /// what later calls and GetPFMSupport see. Returns null for an unknown name.
        /// </summary>
        internal Dictionary<string, string>? PFMValuesForKeyName(string keyName)
        {
            if (intermediaryDictionary.Value?.TryGetValue(keyName, out Dictionary<string, string> values) == true)
            {
                return values;
            }

            return null;
        }

        /// <summary>
        /// Builds a new structure on each call. For example, the entry "Foo.pfm_title" = "T"
        /// becomes {pfm_subkeys: [{pfm_name: "Foo", pfm_title: "T"}]}. Because the specifiers are
        /// written after pfm_name, a "Foo.pfm_name" entry would replace the name set here.
        /// </summary>
        internal NSDictionary GetPFMSupport()
        {
            NSDictionary returnValue = new NSDictionary();

            NSArray subkeysArray = new NSArray();

            returnValue["pfm_subkeys"] = subkeysArray;

            foreach (KeyValuePair<string, Dictionary<string, string>> keyNameEntry in intermediaryDictionary.Value)
            {
                string key = keyNameEntry.Key;
                NSDictionary subkeyDictionary = new NSDictionary();
                subkeyDictionary["pfm_name"] = new NSString(key);
                foreach (KeyValuePair<string, string> keyPFMItem in keyNameEntry.Value)
                {
                    subkeyDictionary[keyPFMItem.Key] = new NSString(keyPFMItem.Value);
                }

                subkeysArray.Add(subkeyDictionary);
            }

            return returnValue;
        }
	}
}

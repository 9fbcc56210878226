using System.Collections.Generic;
using System.Linq;
using NORSANEX.Manifests.Extensions;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// Merges manifest dictionaries. The inputs are not changed; the result holds copies.
    /// </summary>
    public class ManifestMerger
    {
        public enum MergeOptions
        {
            None,
            /// <summary>
            /// Subkeys that the first manifest lacks are not added, only merged into existing ones.
            /// </summary>
            SkipNewSubkeys
        }

        /// <summary>
        /// Merges in list order, so later values win. Subkeys in pfm_subkeys are matched by
        /// pfm_name at each level and merged the same way; unmatched ones are appended unless
        /// SkipNewSubkeys is given.
        /// </summary>
        public static Dictionary<string, object> MergeManifests(List<Dictionary<string, object>> manifests, MergeOptions options)
        {
            var result = new Dictionary<string, object>();
            for (int index = 0; index < manifests.Count; index++)
            {
                MergeElement(result, manifests[index], options, index == 0);
            }
            return result;
        }

        private static void MergeElement(Dictionary<string, object> target, Dictionary<string, object> source, MergeOptions options, bool isFirst)
        {
            foreach (var entry in source)
            {
                if (entry.Key != "pfm_subkeys" || isFirst)
                {
                    target[entry.Key] = Copy(entry.Value);
                }
                else if (entry.Value is List<object> sourceSubkeys)
                {
                    if (target.Get("pfm_subkeys") is List<object> targetSubkeys)
                    {
                        MergeSubkeys(targetSubkeys, sourceSubkeys, options);
                    }
                    else if (options != MergeOptions.SkipNewSubkeys)
                    {
                        target["pfm_subkeys"] = Copy(sourceSubkeys);
                    }
                }
            }
        }

        private static void MergeSubkeys(List<object> targetSubkeys, List<object> sourceSubkeys, MergeOptions options)
        {
            foreach (var sourceSubkey in sourceSubkeys)
            {
                var name = (sourceSubkey as Dictionary<string, object>)?.Get("pfm_name") as string;
                var match = name == null ? null : targetSubkeys.OfType<Dictionary<string, object>>().FirstOrDefault(subkey => subkey.Get("pfm_name") as string == name);
                if (match != null)
                {
                    MergeElement(match, (Dictionary<string, object>)sourceSubkey, options, false);
                }
                else if (options != MergeOptions.SkipNewSubkeys)
                {
                    targetSubkeys.Add(Copy(sourceSubkey));
                }
            }
        }

        private static object Copy(object value)
        {
            switch (value)
            {
                case Dictionary<string, object> dictionary:
                    return dictionary.ToDictionary(entry => entry.Key, entry => Copy(entry.Value));
                case List<object> list:
                    return list.Select(Copy).ToList();
                default:
                    return value;
            }
        }
    }
}

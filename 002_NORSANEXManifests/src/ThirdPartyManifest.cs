using System;
using System.Collections.Generic;
using System.Linq;
using NORSANEX.Manifests.cydaTraPFM;
using NORSANEX.Manifests.Extensions;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// Turns a generic manifest (older per-platform version keys) into this program's form, where
    /// each element carries pfmx_supported_oses.
    /// </summary>
    public class ThirdPartyManifest
    {
        /// <summary>
        /// Walks the manifest and its pfm_subkeys. The root gets its full levels; a subkey gets
        /// only what differs from the levels resolved above it. An element that already has
        /// pfmx_supported_oses keeps it. The dictionary is changed in place and returned.
        /// </summary>
        public static Dictionary<string, object> ConvertToCydaTra(Dictionary<string, object> manifest)
        {
            AddSupportedOSes(manifest, new Dictionary<BackEnd.SupportedOSes.Models, SupportedOS>(), true);
            return manifest;
        }

        private static void AddSupportedOSes(Dictionary<string, object> element, Dictionary<BackEnd.SupportedOSes.Models, SupportedOS> parentLevels, bool isManifestRoot)
        {
            var existing = element.Get("pfmx_supported_oses") as Dictionary<string, object>;
            var written = new Dictionary<string, object>();
            var levels = new Dictionary<BackEnd.SupportedOSes.Models, SupportedOS>();

            foreach (var model in Enum.GetValues<BackEnd.SupportedOSes.Models>())
            {
                bool hasParent = parentLevels.TryGetValue(model, out var parent);
                // A platform that is not supported above stays unsupported below.
                if (!isManifestRoot && !hasParent)
                    continue;

                SupportedOS? own;
                if (existing != null)
                {
                    own = existing.Get(model.RawValue()) is Dictionary<string, object> levelDictionary ? new SupportedOS(levelDictionary) : null;
                }
                else
                {
                    own = SupportedOS.NewFromProfileCreator(element, model, isManifestRoot);
                    if (own != null && hasParent)
                        own = own.Value.Trimming(parent);
                    if (own != null)
                        written[model.RawValue()] = own.Value.AsDictionary();
                }

                var hierarchy = new List<SupportedOS>();
                if (hasParent)
                    hierarchy.Add(parent);
                if (own != null)
                    hierarchy.Add(own.Value);
                if (hierarchy.Count > 0 && SupportedOS.ResolvedSupportedOS(hierarchy) is SupportedOS resolved)
                    levels[model] = resolved;
            }

            if (existing == null && written.Count > 0)
                element["pfmx_supported_oses"] = written;

            if (element.Get("pfm_subkeys") is List<object> subkeys)
            {
                foreach (var subkey in subkeys.OfType<Dictionary<string, object>>())
                {
                    AddSupportedOSes(subkey, levels, false);
                }
            }
        }
    }
}

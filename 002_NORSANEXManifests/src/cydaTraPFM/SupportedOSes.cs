using System.Collections.Generic;
using NORSANEX.Manifests.Extensions;

namespace NORSANEX.Manifests.cydaTraPFM
{
    /// <summary>
    /// The supported-OS levels of one manifest element, one per platform the YAML lists.
    /// </summary>
    public class SupportedOSes {
        private readonly Dictionary<BackEnd.SupportedOSes.Models, SupportedOS> platforms = new Dictionary<BackEnd.SupportedOSes.Models, SupportedOS>();

        public SupportedOSes(AppleYAML.SupportedOSes yamlSupportedOSes) {
            Add(BackEnd.SupportedOSes.Models.Device, yamlSupportedOSes.iOS);
            Add(BackEnd.SupportedOSes.Models.Mac, yamlSupportedOSes.macOS);
            Add(BackEnd.SupportedOSes.Models.TV, yamlSupportedOSes.tvOS);
            Add(BackEnd.SupportedOSes.Models.Vision, yamlSupportedOSes.visionOS);
            Add(BackEnd.SupportedOSes.Models.Watch, yamlSupportedOSes.watchOS);
        }

        private void Add(BackEnd.SupportedOSes.Models model, AppleYAML.SupportedOS yamlSupportedOS) {
            if (yamlSupportedOS != null) {
                platforms[model] = new SupportedOS(yamlSupportedOS);
            }
        }

        /// <summary>
        /// Writes the older keys that SupportedOS.NewFromProfileCreator reads: pfm_&lt;os&gt;_min,
        /// pfm_&lt;os&gt;_deprecated, pfm_supervised and pfm_user_approved (Device only) and
        /// pfm_unique (the opposite of Multiple). At the manifest root an introduced "all" is left
        /// out, since the reader takes a missing minimum there as "all".
        /// </summary>
        public Dictionary<string, object> AsProfileCreatorDictionary(bool isManifestRoot) {
            var result = new Dictionary<string, object>();
            foreach (var platform in platforms) {
                var prefix = platform.Key.RawValue().ToLower();
                var supportedOS = platform.Value;
                if (!(isManifestRoot && supportedOS.Introduced == "all")) {
                    result.Set($"pfm_{prefix}_min", supportedOS.Introduced);
                }
                result.Set($"pfm_{prefix}_deprecated", supportedOS.Deprecated);
                if (platform.Key == BackEnd.SupportedOSes.Models.Device) {
                    result.Set("pfm_supervised", supportedOS.Supervised);
                    result.Set("pfm_user_approved", supportedOS.UserApprovedMDM);
                }
                if (supportedOS.Multiple is bool multiple && !result.ContainsKey("pfm_unique")) {
                    result["pfm_unique"] = !multiple;
                }
            }
            return result;
        }

        /// <summary>
        /// The pfmx_ form keyed by platform. A removal ("n/a") only means something below the
        /// root, where it takes away a platform the parent has; without keepRemovals such
        /// platforms are left out, which at the root says the same.
        /// </summary>
        public Dictionary<string, object> AsDictionary(bool keepRemovals) {
            var result = new Dictionary<string, object>();
            foreach (var platform in platforms) {
                if (keepRemovals || !platform.Value.IsRemoval) {
                    result[platform.Key.RawValue()] = platform.Value.AsDictionary();
                }
            }
            return result;
        }
    }
}

using NORSANEX.Manifests.ManifestBundle;
using Claunia.PropertyList;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// Thin wrapper that loads a manifest bundle from disk and returns its manifest dictionary.
    /// </summary>
    public class ManifestBundleToProfileCreatorConverter
    {
        /// <summary>
        /// Converts the manifest bundle at the given path into a manifest dictionary.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static NSDictionary Convert(string path)
        {
            NORSANEX.Manifests.ManifestBundle.Bundle bundle = new NORSANEX.Manifests.ManifestBundle.Bundle(path);
            
            return bundle.GetManifest();
        }
    }
}

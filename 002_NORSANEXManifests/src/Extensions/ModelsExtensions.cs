
namespace NORSANEX.Manifests.Extensions
{
    public static class ModelsExtensions
    {
        /// <summary>
        /// The platform name used as the key in pfmx_supported_oses and, lowercased, in the older
        /// pfm_&lt;platform&gt;_min keys.
        /// </summary>
        public static string RawValue(this BackEnd.SupportedOSes.Models model)
        {
            switch (model)
            {
                case BackEnd.SupportedOSes.Models.Device:
                    return "iOS";
                case BackEnd.SupportedOSes.Models.Mac:
                    return "macOS";
                case BackEnd.SupportedOSes.Models.TV:
                    return "tvOS";
                case BackEnd.SupportedOSes.Models.Vision:
                    return "visionOS";
                default:
                    return "watchOS";
            }
        }
    }
}

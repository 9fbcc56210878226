using System.Collections.Generic;

namespace NORSANEX.Manifests.AppleYAML
{
    /// <summary>
    /// Model of a YAML payload description. The members are read through StaticTypeInspector,
    /// which lists them by hand together with their YAML aliases.
    /// </summary>
    public class Manifest
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public Payload Payload { get; set; }
        public PayloadKey[] PayloadKeys { get; set; }
        public List<Dictionary<string, object>> Notes { get; set; }
    }

    public class Payload
    {
        public string PayloadType { get; set; }
        public string RequestType { get; set; }
        public string DeclarationType { get; set; }
        public string StatusItemType { get; set; }
        public string CredentialType { get; set; }
        public SupportedOSes SupportedOSes { get; set; }
        public string Content { get; set; }
    }

    public class PayloadKey
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public SupportedOSes SupportedOSes { get; set; }
        public string Type { get; set; }
        public string Subtype { get; set; }
        public ValueType? ValueType { get; set; }
        public string Presence { get; set; }
        public object[] Rangelist { get; set; }
        public Range Range { get; set; }
        public object Default { get; set; }
        public string Format { get; set; }
        public Repetition Repetition { get; set; }
        public string CombineType { get; set; }
        public string Content { get; set; }
        public string Subkeytype { get; set; }
        public PayloadKey[] Subkeys { get; set; }

        /// <summary>
        /// Copies the member values only; arrays and nested objects stay shared with this key.
        /// </summary>
        public PayloadKey ShallowCopy()
        {
            return (PayloadKey)MemberwiseClone();
        }
    }

    public class Range
    {
        public object Min { get; set; }
        public object Max { get; set; }
    }

    public class Repetition
    {
        public int? Min { get; set; }
        public int? Max { get; set; }
    }

    public class SharedIPad
    {
        public string Mode { get; set; }
        public bool? DeviceChannel { get; set; }
        public bool? UserChannel { get; set; }
        public string[] AllowedScopes { get; set; }
    }

    public class UserEnrollment
    {
        public string Mode { get; set; }
        public string Behavior { get; set; }
    }

    public class SupportedOS
    {
        public string Introduced { get; set; }
        public string Deprecated { get; set; }
        public string Removed { get; set; }
        public bool? DeviceChannel { get; set; }
        public bool? UserChannel { get; set; }
        public bool? Supervised { get; set; }
        public bool? RequiresDEP { get; set; }
        public bool? UserApprovedMDM { get; set; }
        public bool? AllowManualInstall { get; set; }
        public SharedIPad SharedIPad { get; set; }
        public UserEnrollment UserEnrollment { get; set; }
        public bool? AlwaysSkippable { get; set; }
        public bool? Multiple { get; set; }
    }

    /// <summary>
    /// One optional entry per platform; a platform left out is not described by the file.
    /// </summary>
    public class SupportedOSes
    {
        public SupportedOS iOS { get; set; }
        public SupportedOS macOS { get; set; }
        public SupportedOS tvOS { get; set; }
        public SupportedOS visionOS { get; set; }
        public SupportedOS watchOS { get; set; }
    }

    /// <summary>
    /// Kinds of string value; the YAML converter turns most of them into a pfm_format pattern.
    /// </summary>
    public enum ValueType
    {
        Domain,
        DomainPrefix,
        Email,
        Localtime,
        Timestamp,
        URL,
        UUID
    }
}

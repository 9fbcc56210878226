/*
 * Reads and writes the YAML model's members by name, so the deserializer never reflects over the
 * model. A StaticPropertyDescriptor holds one of these accessors and passes its member name to Set
 * while a document is read, and to Read when the member's value is asked for. Each accessor casts
 * the target to its model type and chooses the member with a switch over nameof constants.
 * Collection types get accessors with no members, because their contents are added by the
 * collection deserializers. The Set and Read switches of one accessor must list the same names: a
 * model member without a case in both cannot be written or read this way.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace NORSANEX.Manifests.AppleYAML
{
    /// <summary>
    /// Accessors for the types StaticTypeInspector lists. Each reads and writes its type's members
    /// by CLR member name; a name the type does not have is refused.
    /// </summary>
    public abstract class StaticObjectAccessor : IObjectAccessor
    {
        /// <summary>
        /// Implementations cast value to the member's declared type, so a value of another runtime
        /// type throws InvalidCastException. Every member is a reference type or a nullable type,
        /// so a null value always leaves the member null.
        /// </summary>
        public abstract void Set(string propertyName, object target, object value);

        /// <summary>
        /// Returns the member's current value boxed as object. A member that was never set comes
        /// back as null.
        /// </summary>
        public abstract object Read(string propertyName, object target);

        /// <summary>
        /// Returns the exception instead of throwing it. Callers can then write throw Unknown(...)
        /// in switch defaults and in expression-bodied members, where a throw expression needs an
        /// exception value.
        /// </summary>
        protected static ArgumentOutOfRangeException Unknown(string propertyName)
        {
            return new ArgumentOutOfRangeException(nameof(propertyName), $"{propertyName} is not a member of this type");
        }
    }

    /// <summary>
    /// Collection types (arrays, lists, dictionaries) are filled by the collection deserializers
    /// and have no named members.
    /// </summary>
    public abstract class MemberlessObjectAccessor : StaticObjectAccessor
    {
        /// <summary>
        /// Both members throw for every name. Any attempt to treat a sequence or mapping as an
        /// object with named members therefore fails at once, instead of being ignored.
        /// </summary>
        public override void Set(string propertyName, object target, object value) => throw Unknown(propertyName);

        public override object Read(string propertyName, object target) => throw Unknown(propertyName);
    }

    /// <summary>
    /// This empty subclass and the four after it inherit the throwing Set and Read unchanged and
    /// add nothing.
    /// </summary>
    public class NORSANEX_Manifests_AppleYAML_PayloadKey___26df8f3fad0148fb9235363300e7de46 : MemberlessObjectAccessor { }

    public class System_Collections_Generic_List_System_Collections_Generic_Dictionary_string__object____0a288340a3674a74b7932efa48c5bf25 : MemberlessObjectAccessor { }

    public class System_Collections_Generic_Dictionary_string__object__1ec1a53347c940d7bae771d72e30f8df : MemberlessObjectAccessor { }

    public class System_Object___2196bf64b4d94c37a8d5c325a3a4d09c : MemberlessObjectAccessor { }

    public class System_String___108e758c36064c168c491fadd1edbee0 : MemberlessObjectAccessor { }

    public class NORSANEX_Manifests_AppleYAML_Manifest_cfe06ebf145146d2818cecd48adbd608 : StaticObjectAccessor
    {
        /// <summary>
        /// The cast throws InvalidCastException when the target is not a Manifest. The same holds
        /// for the first line of every Set and Read below.
        /// </summary>
        public override void Set(string propertyName, object target, object value)
        {
            var v = (Manifest)target;
            // nameof keeps each case label equal to the member's CLR name, so renaming a member
            // renames its case with it.
            switch (propertyName)
            {
                case nameof(Manifest.Title): v.Title = (string)value; return;
                case nameof(Manifest.Description): v.Description = (string)value; return;
                case nameof(Manifest.Payload): v.Payload = (Payload)value; return;
                // PayloadKeys must arrive as a PayloadKey[] built by CreateArray. A list of
                // payload keys would fail this cast.
                case nameof(Manifest.PayloadKeys): v.PayloadKeys = (PayloadKey[])value; return;
                // Only the exact type List<Dictionary<string, object>> passes this cast; a
                // List<object> would throw. That is why this list shape has its own entries in
                // KnownTypes and in Create.
                case nameof(Manifest.Notes): v.Notes = (List<Dictionary<string, object>>)value; return;
                default: throw Unknown(propertyName);
            }
        }

        /// <summary>
        /// Mirrors Set case for case. The reference is returned, not a copy, so a caller that
        /// changes the returned array or list changes the Manifest.
        /// </summary>
        public override object Read(string propertyName, object target)
        {
            var v = (Manifest)target;
            switch (propertyName)
            {
                case nameof(Manifest.Title): return v.Title;
                case nameof(Manifest.Description): return v.Description;
                case nameof(Manifest.Payload): return v.Payload;
                case nameof(Manifest.PayloadKeys): return v.PayloadKeys;
                case nameof(Manifest.Notes): return v.Notes;
                default: throw Unknown(propertyName);
            }
        }
    }

    public class NORSANEX_Manifests_AppleYAML_Payload_67a1056f9f194e0b8f29d2841e3afe6b : StaticObjectAccessor
    {
        /// <summary>
        /// All members except SupportedOSes are strings. The five type members are independent of
        /// one another, and nothing here checks which of them a payload sets.
        /// </summary>
        public override void Set(string propertyName, object target, object value)
        {
            var v = (Payload)target;
            switch (propertyName)
            {
                case nameof(Payload.PayloadType): v.PayloadType = (string)value; return;
                case nameof(Payload.RequestType): v.RequestType = (string)value; return;
                case nameof(Payload.DeclarationType): v.DeclarationType = (string)value; return;
                case nameof(Payload.StatusItemType): v.StatusItemType = (string)value; return;
                case nameof(Payload.CredentialType): v.CredentialType = (string)value; return;
                // This is the same per-platform object type that PayloadKey carries for each key.
                case nameof(Payload.SupportedOSes): v.SupportedOSes = (SupportedOSes)value; return;
                case nameof(Payload.Content): v.Content = (string)value; return;
                default: throw Unknown(propertyName);
            }
        }

        public override object Read(string propertyName, object target)
        {
            var v = (Payload)target;
            switch (propertyName)
            {
                case nameof(Payload.PayloadType): return v.PayloadType;
                case nameof(Payload.RequestType): return v.RequestType;
                case nameof(Payload.DeclarationType): return v.DeclarationType;
                case nameof(Payload.StatusItemType): return v.StatusItemType;
                case nameof(Payload.CredentialType): return v.CredentialType;
                case nameof(Payload.SupportedOSes): return v.SupportedOSes;
                case nameof(Payload.Content): return v.Content;
                default: throw Unknown(propertyName);
            }
        }
    }

    public class NORSANEX_Manifests_AppleYAML_PayloadKey_cc44e1123cea48cd8f8ae324b091f508 : StaticObjectAccessor
    {
        /// <summary>
        /// Sixteen members. Most are strings; the rest are nested objects, arrays or untyped
        /// values, and each keeps the type named in its cast.
        /// </summary>
        public override void Set(string propertyName, object target, object value)
        {
            var v = (PayloadKey)target;
            switch (propertyName)
            {
                case nameof(PayloadKey.Key): v.Key = (string)value; return;
                case nameof(PayloadKey.Title): v.Title = (string)value; return;
                case nameof(PayloadKey.SupportedOSes): v.SupportedOSes = (SupportedOSes)value; return;
                case nameof(PayloadKey.Type): v.Type = (string)value; return;
                case nameof(PayloadKey.Subtype): v.Subtype = (string)value; return;
                // ValueType is a nullable enum. Only a boxed value of that enum, or null, passes
                // the cast. Its name as text, or a boxed integer, throws InvalidCastException.
                case nameof(PayloadKey.ValueType): v.ValueType = (ValueType?)value; return;
                case nameof(PayloadKey.Presence): v.Presence = (string)value; return;
                // Rangelist is object[], so its items keep whatever scalar types the deserializer
                // produced, and one list may mix types.
                case nameof(PayloadKey.Rangelist): v.Rangelist = (object[])value; return;
                case nameof(PayloadKey.Range): v.Range = (Range)value; return;
                // Default is stored with no cast, so any scalar, sequence or mapping is kept as
                // read. In the passcode test, default: 4 later shows up as pfm_default 4.
                case nameof(PayloadKey.Default): v.Default = value; return;
                case nameof(PayloadKey.Format): v.Format = (string)value; return;
                case nameof(PayloadKey.Repetition): v.Repetition = (Repetition)value; return;
                case nameof(PayloadKey.CombineType): v.CombineType = (string)value; return;
                case nameof(PayloadKey.Content): v.Content = (string)value; return;
                case nameof(PayloadKey.Subkeytype): v.Subkeytype = (string)value; return;
                // Subkeys is again PayloadKey[], so keys nest to any depth and every level is
                // handled by this same accessor.
                case nameof(PayloadKey.Subkeys): v.Subkeys = (PayloadKey[])value; return;
                default: throw Unknown(propertyName);
            }
        }

        /// <summary>
        /// Nullable members come back boxed or as null. An unset ValueType reads as null, not as
        /// the enum's default value.
        /// </summary>
        public override object Read(string propertyName, object target)
        {
            var v = (PayloadKey)target;
            switch (propertyName)
            {
                case nameof(PayloadKey.Key): return v.Key;
                case nameof(PayloadKey.Title): return v.Title;
                case nameof(PayloadKey.SupportedOSes): return v.SupportedOSes;
                case nameof(PayloadKey.Type): return v.Type;
                case nameof(PayloadKey.Subtype): return v.Subtype;
                case nameof(PayloadKey.ValueType): return v.ValueType;
                case nameof(PayloadKey.Presence): return v.Presence;
                case nameof(PayloadKey.Rangelist): return v.Rangelist;
                case nameof(PayloadKey.Range): return v.Range;
                case nameof(PayloadKey.Default): return v.Default;
                case nameof(PayloadKey.Format): return v.Format;
                case nameof(PayloadKey.Repetition): return v.Repetition;
                case nameof(PayloadKey.CombineType): return v.CombineType;
                case nameof(PayloadKey.Content): return v.Content;
                case nameof(PayloadKey.Subkeytype): return v.Subkeytype;
                case nameof(PayloadKey.Subkeys): return v.Subkeys;
                default: throw Unknown(propertyName);
            }
        }
    }

    public class NORSANEX_Manifests_AppleYAML_Range_03b1c21c7eea4f5684ca3e3602dfae4a : StaticObjectAccessor
    {
        public override void Set(string propertyName, object target, object value)
        {
            var v = (Range)target;
            switch (propertyName)
            {
                // Min and Max are untyped, so range bounds keep their scalar type as read. In the
                // passcode test, min: 0 and max: 16 are stored this way, and max later shows up as
                // pfm_range_max 16.
                case nameof(Range.Min): v.Min = value; return;
                case nameof(Range.Max): v.Max = value; return;
                default: throw Unknown(propertyName);
            }
        }

        public override object Read(string propertyName, object target)
        {
            var v = (Range)target;
            switch (propertyName)
            {
                case nameof(Range.Min): return v.Min;
                case nameof(Range.Max): return v.Max;
                default: throw Unknown(propertyName);
            }
        }
    }

    public class NORSANEX_Manifests_AppleYAML_Repetition_c0a59345c29a4645983c1460b3a451b1 : StaticObjectAccessor
    {
        public override void Set(string propertyName, object target, object value)
        {
            var v = (Repetition)target;
            switch (propertyName)
            {
                // Unboxing to int? accepts only a boxed int or null. A boxed long, or text, throws
                // InvalidCastException, whereas Range accepts bounds of any type.
                case nameof(Repetition.Min): v.Min = (int?)value; return;
                case nameof(Repetition.Max): v.Max = (int?)value; return;
                default: throw Unknown(propertyName);
            }
        }

        public override object Read(string propertyName, object target)
        {
            var v = (Repetition)target;
            switch (propertyName)
            {
                case nameof(Repetition.Min): return v.Min;
                case nameof(Repetition.Max): return v.Max;
                default: throw Unknown(propertyName);
            }
        }
    }

    public class NORSANEX_Manifests_AppleYAML_SharedIPad_929560eb47f4462bbb0996d2decadcae : StaticObjectAccessor
    {
        public override void Set(string propertyName, object target, object value)
        {
            var v = (SharedIPad)target;
            switch (propertyName)
            {
                case nameof(SharedIPad.Mode): v.Mode = (string)value; return;
                // The bool? casts accept only a boxed bool or null, so a channel flag given as
                // text fails here.
                case nameof(SharedIPad.DeviceChannel): v.DeviceChannel = (bool?)value; return;
                case nameof(SharedIPad.UserChannel): v.UserChannel = (bool?)value; return;
                // AllowedScopes is a string[] that CreateArray builds at its final length.
                case nameof(SharedIPad.AllowedScopes): v.AllowedScopes = (string[])value; return;
                default: throw Unknown(propertyName);
            }
        }

        public override object Read(string propertyName, object target)
        {
            var v = (SharedIPad)target;
            switch (propertyName)
            {
                case nameof(SharedIPad.Mode): return v.Mode;
                case nameof(SharedIPad.DeviceChannel): return v.DeviceChannel;
                case nameof(SharedIPad.UserChannel): return v.UserChannel;
                case nameof(SharedIPad.AllowedScopes): return v.AllowedScopes;
                default: throw Unknown(propertyName);
            }
        }
    }

    public class NORSANEX_Manifests_AppleYAML_SupportedOS_35f56b9923ea4e85a5deb185df9d966e : StaticObjectAccessor
    {
        /// <summary>
        /// Versions are strings, so text such as '4.0' or n/a from the passcode test is kept
        /// exactly as written rather than parsed as a number.
        /// </summary>
        public override void Set(string propertyName, object target, object value)
        {
            var v = (SupportedOS)target;
            switch (propertyName)
            {
                case nameof(SupportedOS.Introduced): v.Introduced = (string)value; return;
                case nameof(SupportedOS.Deprecated): v.Deprecated = (string)value; return;
                case nameof(SupportedOS.Removed): v.Removed = (string)value; return;
                case nameof(SupportedOS.DeviceChannel): v.DeviceChannel = (bool?)value; return;
                case nameof(SupportedOS.UserChannel): v.UserChannel = (bool?)value; return;
                case nameof(SupportedOS.Supervised): v.Supervised = (bool?)value; return;
                case nameof(SupportedOS.RequiresDEP): v.RequiresDEP = (bool?)value; return;
                case nameof(SupportedOS.UserApprovedMDM): v.UserApprovedMDM = (bool?)value; return;
                case nameof(SupportedOS.AllowManualInstall): v.AllowManualInstall = (bool?)value; return;
                // SharedIPad and UserEnrollment nest one level further down. Every other member of
                // SupportedOS is either a version string or a nullable flag.
                case nameof(SupportedOS.SharedIPad): v.SharedIPad = (SharedIPad)value; return;
                case nameof(SupportedOS.UserEnrollment): v.UserEnrollment = (UserEnrollment)value; return;
                case nameof(SupportedOS.AlwaysSkippable): v.AlwaysSkippable = (bool?)value; return;
                case nameof(SupportedOS.Multiple): v.Multiple = (bool?)value; return;
                default: throw Unknown(propertyName);
            }
        }

        public override object Read(string propertyName, object target)
        {
            var v = (SupportedOS)target;
            switch (propertyName)
            {
                case nameof(SupportedOS.Introduced): return v.Introduced;
                case nameof(SupportedOS.Deprecated): return v.Deprecated;
                case nameof(SupportedOS.Removed): return v.Removed;
                case nameof(SupportedOS.DeviceChannel): return v.DeviceChannel;
                case nameof(SupportedOS.UserChannel): return v.UserChannel;
                case nameof(SupportedOS.Supervised): return v.Supervised;
                case nameof(SupportedOS.RequiresDEP): return v.RequiresDEP;
                case nameof(SupportedOS.UserApprovedMDM): return v.UserApprovedMDM;
                case nameof(SupportedOS.AllowManualInstall): return v.AllowManualInstall;
                case nameof(SupportedOS.SharedIPad): return v.SharedIPad;
                case nameof(SupportedOS.UserEnrollment): return v.UserEnrollment;
                case nameof(SupportedOS.AlwaysSkippable): return v.AlwaysSkippable;
                case nameof(SupportedOS.Multiple): return v.Multiple;
                default: throw Unknown(propertyName);
            }
        }
    }

    public class NORSANEX_Manifests_AppleYAML_SupportedOSes_f0ea566e9f8c47b09ea4989c0b0acffd : StaticObjectAccessor
    {
        /// <summary>
        /// There is one slot per platform. A platform missing from the YAML leaves its slot null,
        /// and Read returns that null.
        /// </summary>
        public override void Set(string propertyName, object target, object value)
        {
            var v = (SupportedOSes)target;
            switch (propertyName)
            {
                case nameof(SupportedOSes.iOS): v.iOS = (SupportedOS)value; return;
                case nameof(SupportedOSes.macOS): v.macOS = (SupportedOS)value; return;
                case nameof(SupportedOSes.tvOS): v.tvOS = (SupportedOS)value; return;
                case nameof(SupportedOSes.visionOS): v.visionOS = (SupportedOS)value; return;
                case nameof(SupportedOSes.watchOS): v.watchOS = (SupportedOS)value; return;
                default: throw Unknown(propertyName);
            }
        }

        public override object Read(string propertyName, object target)
        {
            var v = (SupportedOSes)target;
            switch (propertyName)
            {
                case nameof(SupportedOSes.iOS): return v.iOS;
                case nameof(SupportedOSes.macOS): return v.macOS;
                case nameof(SupportedOSes.tvOS): return v.tvOS;
                case nameof(SupportedOSes.visionOS): return v.visionOS;
                case nameof(SupportedOSes.watchOS): return v.watchOS;
                default: throw Unknown(propertyName);
            }
        }
    }

    public class NORSANEX_Manifests_AppleYAML_UserEnrollment_f435b5494f154922a5914f1e4a27f4b0 : StaticObjectAccessor
    {
        public override void Set(string propertyName, object target, object value)
        {
            var v = (UserEnrollment)target;
            switch (propertyName)
            {
                // Mode is kept here as raw text. cydaTraPFM.UserEnrollment maps it to an enum
                // later, and turns spellings it does not know into null.
                case nameof(UserEnrollment.Mode): v.Mode = (string)value; return;
                case nameof(UserEnrollment.Behavior): v.Behavior = (string)value; return;
                default: throw Unknown(propertyName);
            }
        }

        public override object Read(string propertyName, object target)
        {
            var v = (UserEnrollment)target;
            switch (propertyName)
            {
                case nameof(UserEnrollment.Mode): return v.Mode;
                case nameof(UserEnrollment.Behavior): return v.Behavior;
                default: throw Unknown(propertyName);
            }
        }
    }
}

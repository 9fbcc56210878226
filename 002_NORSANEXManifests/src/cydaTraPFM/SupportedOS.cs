/*
 * Holds per-platform support metadata for a manifest key as an immutable value: version strings,
 * optional flags, and nested SharedIPad and UserEnrollment records. Instances come from a
 * pfmx-keyed dictionary, from an AppleYAML record, or from older pfm_ keys through
 * NewFromProfileCreator, and AsDictionary writes them back under the same pfmx keys.
 * ResolvedSupportedOS and Merging layer instances so that a later non-null field overrides an
 * earlier one. Trimming goes the other way and drops fields that equal a resolved parent. An
 * Introduced value of "n/a" marks a removal, and resolving a hierarchy that contains one gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORSANEX.Manifests.Extensions;

namespace NORSANEX.Manifests.cydaTraPFM
{
    /// <summary>
    /// Value type whose equality, hashing and layering all work over the same thirteen fields. A
    /// new field must be added to every one of those methods to keep them consistent.
    /// </summary>
    public struct SupportedOS : IEquatable<SupportedOS> {
        /// <summary>
        /// A null field means "not set at this level", so layering keeps the earlier entry's value
        /// for it.
        /// </summary>
        public string? Introduced { get; }
        public string? Deprecated { get; }
        public string? Removed { get; }
        public bool? DeviceChannel { get; }
        public bool? UserChannel { get; }
        public bool? Supervised { get; }
        public bool? RequiresDEP { get; }
        public bool? UserApprovedMDM { get; }
        public bool? AllowManualInstall { get; }
        public SharedIPad? SharedIPad { get; }
        public UserEnrollment? UserEnrollment { get; }
        public bool? AlwaysSkippable { get; }
        public bool? Multiple { get; }

        public SupportedOS(string? introduced, string? deprecated, string? removed, bool? deviceChannel, bool? userChannel, bool? supervised, bool? requiresDEP, bool? userApprovedMDM, bool? allowManualInstall, SharedIPad? sharedIPad, UserEnrollment? userEnrollment, bool? alwaysSkippable, bool? multiple) {
            Introduced = introduced;
            Deprecated = deprecated;
            Removed = removed;
            DeviceChannel = deviceChannel;
            UserChannel = userChannel;
            Supervised = supervised;
            RequiresDEP = requiresDEP;
            UserApprovedMDM = userApprovedMDM;
            AllowManualInstall = allowManualInstall;
            SharedIPad = sharedIPad;
            UserEnrollment = userEnrollment;
            AlwaysSkippable = alwaysSkippable;
            Multiple = multiple;
        }

        /// <summary>
        /// Each `as` cast turns a value of the wrong type into null instead of throwing. For
        /// example, the string "yes" under pfmx_supervised leaves Supervised null.
        /// </summary>
        public SupportedOS(Dictionary<string, object?> pfmFragment) {
            Introduced = pfmFragment.Get("pfmx_introduced") as string;
            Deprecated = pfmFragment.Get("pfmx_deprecated") as string;
            Removed = pfmFragment.Get("pfmx_removed") as string;
            DeviceChannel = pfmFragment.Get("pfmx_device_channel") as bool?;
            UserChannel = pfmFragment.Get("pfmx_user_channel") as bool?;
            Supervised = pfmFragment.Get("pfmx_supervised") as bool?;
            RequiresDEP = pfmFragment.Get("pfmx_requires_dep") as bool?;
            UserApprovedMDM = pfmFragment.Get("pfmx_user_approved_mdm") as bool?;
            AllowManualInstall = pfmFragment.Get("pfmx_allow_manual_install") as bool?;
            AlwaysSkippable =  pfmFragment.Get("pfmx_always_skippable") as bool?;
            Multiple = pfmFragment.Get("pfmx_multiple") as bool?;
            // A nested record is built only when the value is a Dictionary<string, object?>; any
            // other shape leaves the property null.
            if (pfmFragment.Get("pfmx_shared_ipad") is Dictionary<string, object?> sharedIPad) {
                SharedIPad = new SharedIPad(sharedIPad);
            } else {
                SharedIPad = null;
            }
            if (pfmFragment.Get("pfmx_user_enrollment") is Dictionary<string, object?> userEnrollment) {
                UserEnrollment = new UserEnrollment(userEnrollment);
            } else {
                UserEnrollment = null;
            }
        }
        /// <summary>
        /// Overload for a nullable argument: null is never equal, otherwise the value is unwrapped
        /// and compared field by field.
        /// </summary>
        public bool Equals(SupportedOS? other) => other != null && Equals((SupportedOS)other);

        public bool Equals(SupportedOS other) {
            // All thirteen fields must match. Two unset fields count as equal, but an unset bool?
            // (null) against false does not, so a flag set explicitly to false differs from one
            // left unset.
            return Introduced == other.Introduced && Deprecated == other.Deprecated && Removed == other.Removed && DeviceChannel == other.DeviceChannel && UserChannel == other.UserChannel && Supervised == other.Supervised && RequiresDEP == other.RequiresDEP && UserApprovedMDM == other.UserApprovedMDM && AllowManualInstall == other.AllowManualInstall && SharedIPad == other.SharedIPad && UserEnrollment == other.UserEnrollment && AlwaysSkippable == other.AlwaysSkippable && Multiple == other.Multiple;
        }

        public override bool Equals(object? obj) {
            if (obj is SupportedOS other) {
                return Equals(other);
            }
            return false;
        }

        public override int GetHashCode() {
            // Hashes a tuple of the same fields Equals compares, so values that compare equal also
            // hash equal.
            return (Introduced, Deprecated, Removed, DeviceChannel, UserChannel, Supervised, RequiresDEP, UserApprovedMDM, AllowManualInstall, SharedIPad, UserEnrollment, AlwaysSkippable, Multiple).GetHashCode();
        }

        public static bool operator == (SupportedOS lhs, SupportedOS rhs) => lhs.Equals(rhs);
        public static bool operator != (SupportedOS lhs, SupportedOS rhs) => !(lhs.Equals(rhs));

        /// <summary>
        /// Merging writes this sentinel when the added layer is itself a removal.
        /// </summary>
        internal bool IsRemoval => Introduced == "n/a";

        /// <summary>
        /// Folds the list in order, so later entries win field by field. For example, [{Introduced
        /// "10.0", Supervised true}, {Supervised false}] resolves to Introduced "10.0", Supervised
        /// false. A one-element list is returned as it is, without the removal check. An empty list
        /// skips the loop and gives an instance with every field null.
        /// </summary>
        public static SupportedOS? ResolvedSupportedOS(List<SupportedOS> hierarchy) {
            if (hierarchy.Count == 1) {
                return hierarchy.First();
            }
            string? introduced = null;
            string? deprecated = null;
            string? removed = null;
            bool? deviceChannel = null;
            bool? userChannel = null;
            bool? supervised = null;
            bool? requiresDEP = null;
            bool? userApprovedMDM = null;
            bool? allowManualInstall = null;
            SharedIPad? sharedIPad = null;
            UserEnrollment? userEnrollment = null;
            bool? alwaysSkippable = null;
            bool? multiple = null;
            foreach (var supportedOS in hierarchy) {
                // With two or more entries, a removal at any position makes the whole result null,
                // whatever comes before or after it.
                if (supportedOS.IsRemoval) {
                    return null;
                }
                // `??` keeps the value collected so far when this entry leaves the field unset.
                introduced = supportedOS.Introduced ?? introduced;
                deprecated = supportedOS.Deprecated ?? deprecated;
                removed = supportedOS.Removed ?? removed;
                deviceChannel = supportedOS.DeviceChannel ?? deviceChannel;
                userChannel = supportedOS.UserChannel ?? userChannel;
                supervised = supportedOS.Supervised ?? supervised;
                requiresDEP = supportedOS.RequiresDEP ?? requiresDEP;
                userApprovedMDM = supportedOS.UserApprovedMDM ?? userApprovedMDM;
                allowManualInstall = supportedOS.AllowManualInstall ?? allowManualInstall;
                sharedIPad = supportedOS.SharedIPad ?? sharedIPad;
                userEnrollment = supportedOS.UserEnrollment ?? userEnrollment;
                alwaysSkippable = supportedOS.AlwaysSkippable ?? alwaysSkippable;
                multiple = supportedOS.Multiple ?? multiple;
            }
            return new SupportedOS(introduced, deprecated, removed, deviceChannel, userChannel, supervised, requiresDEP, userApprovedMDM, allowManualInstall, sharedIPad, userEnrollment, alwaysSkippable, multiple);
        }

        /// <summary>
        /// Takes the fully resolved parent and keeps only the fields that differ from it, giving
        /// the smallest layer that re-resolves to this value. For example, parent {Introduced
        /// "10.0"} with this {Introduced "10.0", Supervised true} gives {Supervised true}. A field
        /// that is null here but set on the parent stays null, because the two differ.
        /// </summary>
        public SupportedOS? Trimming(SupportedOS fullParent) {
            string? introduced = fullParent.Introduced == this.Introduced ? null : this.Introduced;
            string? deprecated = fullParent.Deprecated == this.Deprecated ? null : this.Deprecated;
            string? removed = fullParent.Removed == this.Removed ? null : this.Removed;
            bool? deviceChannel = fullParent.DeviceChannel == this.DeviceChannel ? null : this.DeviceChannel;
            bool? userChannel = fullParent.UserChannel == this.UserChannel ? null : this.UserChannel;
            bool? supervised = fullParent.Supervised == this.Supervised ? null : this.Supervised;
            bool? requiresDEP = fullParent.RequiresDEP == this.RequiresDEP ? null : this.RequiresDEP;
            bool? userApprovedMDM = fullParent.UserApprovedMDM == this.UserApprovedMDM ? null : this.UserApprovedMDM;
            bool? allowManualInstall = fullParent.AllowManualInstall == this.AllowManualInstall ? null : this.AllowManualInstall;
            SharedIPad? sharedIPad = fullParent.SharedIPad == this.SharedIPad ? null : this.SharedIPad;
            UserEnrollment? userEnrollment = fullParent.UserEnrollment == this.UserEnrollment ? null : this.UserEnrollment;
            bool? alwaysSkippable = fullParent.AlwaysSkippable == this.AlwaysSkippable ? null : this.AlwaysSkippable;
            bool? multiple = fullParent.Multiple == this.Multiple ? null : this.Multiple;

            // When every field matches the parent there is nothing to store, and null is returned
            // instead of an empty instance.
            if (introduced == null && deprecated == null && removed == null && deviceChannel == null && userChannel == null && supervised == null && requiresDEP == null && userApprovedMDM == null && allowManualInstall == null && sharedIPad == null && userEnrollment == null && alwaysSkippable == null && multiple == null) {
                return null;
            } else {
                return new SupportedOS(introduced, deprecated, removed, deviceChannel, userChannel, supervised, requiresDEP, userApprovedMDM, allowManualInstall, sharedIPad, userEnrollment, alwaysSkippable, multiple);
            }
        }

        /// <summary>
        /// Layers addedSupportedOS on top of this instance, with the added value winning wherever
        /// it is non-null. If the added layer is a removal, the result drops every inherited field
        /// and carries only the removal sentinel.
        /// </summary>
        public SupportedOS Merging(SupportedOS addedSupportedOS) {
            string? introduced = null;
            string? deprecated = null;
            string? removed = null;
            bool? deviceChannel = null;
            bool? userChannel = null;
            bool? supervised = null;
            bool? requiresDEP = null;
            bool? userApprovedMDM = null;
            bool? allowManualInstall = null;
            SharedIPad? sharedIPad = null;
            UserEnrollment? userEnrollment = null;
            bool? alwaysSkippable = null;
            bool? multiple = null;
            // The removal check comes first, so nothing from either side is copied into a removal
            // result.
            if (!addedSupportedOS.IsRemoval) {
                introduced = addedSupportedOS.Introduced ?? this.Introduced;
                deprecated = addedSupportedOS.Deprecated ?? this.Deprecated;
                removed = addedSupportedOS.Removed ?? this.Removed;
                deviceChannel = addedSupportedOS.DeviceChannel ?? this.DeviceChannel;
                userChannel = addedSupportedOS.UserChannel ?? this.UserChannel;
                supervised = addedSupportedOS.Supervised ?? this.Supervised;
                requiresDEP = addedSupportedOS.RequiresDEP ?? this.RequiresDEP;
                userApprovedMDM = addedSupportedOS.UserApprovedMDM ?? this.UserApprovedMDM;
                allowManualInstall = addedSupportedOS.AllowManualInstall ?? this.AllowManualInstall;
                sharedIPad = addedSupportedOS.SharedIPad ?? this.SharedIPad;
                userEnrollment = addedSupportedOS.UserEnrollment ?? this.UserEnrollment;
                alwaysSkippable = addedSupportedOS.AlwaysSkippable ?? this.AlwaysSkippable;
                multiple = addedSupportedOS.Multiple ?? this.Multiple;
            } else {
                introduced = "n/a"; // this should never be saved to a final document
            }
            return new SupportedOS(introduced, deprecated, removed, deviceChannel, userChannel, supervised, requiresDEP, userApprovedMDM, allowManualInstall, sharedIPad, userEnrollment, alwaysSkippable, multiple);
        }

        /// <summary>
        /// Writes every field under its pfmx key, null values included, using the keys the
        /// dictionary constructor reads. A round trip through both therefore restores the same
        /// fields. Nested records are converted through their own AsDictionary, and an absent
        /// record passes null.
        /// </summary>
        public Dictionary<string, object?> AsDictionary() {
            var result = new Dictionary<string, object?>();
            result.Set("pfmx_introduced", this.Introduced);
            result.Set("pfmx_deprecated", this.Deprecated);
            result.Set("pfmx_removed", this.Removed);
            result.Set("pfmx_device_channel", this.DeviceChannel);
            result.Set("pfmx_user_channel", this.UserChannel);
            result.Set("pfmx_supervised", this.Supervised);
            result.Set("pfmx_requires_dep", this.RequiresDEP);
            result.Set("pfmx_user_approved_mdm", this.UserApprovedMDM);
            result.Set("pfmx_allow_manual_install", this.AllowManualInstall);
            result.Set("pfmx_shared_ipad", this.SharedIPad?.AsDictionary());
            result.Set("pfmx_user_enrollment", this.UserEnrollment?.AsDictionary());
            result.Set("pfmx_always_skippable", this.AlwaysSkippable);
            result.Set("pfmx_multiple", this.Multiple);
            
            return result;
        }
        
        /// <summary>
        /// Copies the AppleYAML record field by field. The nested records are wrapped only when the
        /// type pattern matches a non-null value.
        /// </summary>
        public SupportedOS(AppleYAML.SupportedOS yamlSupportedOS) {
            Introduced = yamlSupportedOS.Introduced;
            Deprecated = yamlSupportedOS.Deprecated;
            Removed = yamlSupportedOS.Removed;
            DeviceChannel = yamlSupportedOS.DeviceChannel;
            UserChannel = yamlSupportedOS.UserChannel;
            Supervised = yamlSupportedOS.Supervised;
            RequiresDEP = yamlSupportedOS.RequiresDEP;
            UserApprovedMDM = yamlSupportedOS.UserApprovedMDM;
            AllowManualInstall = yamlSupportedOS.AllowManualInstall;
            AlwaysSkippable = yamlSupportedOS.AlwaysSkippable;
            Multiple = yamlSupportedOS.Multiple;
            if (yamlSupportedOS.SharedIPad is AppleYAML.SharedIPad sharedIPad) {
                SharedIPad = new SharedIPad(sharedIPad);
            } else {
                SharedIPad = null;
            }
            if (yamlSupportedOS.UserEnrollment is AppleYAML.UserEnrollment userEnrollment) {
                UserEnrollment = new UserEnrollment(userEnrollment);
            } else {
                UserEnrollment = null;
            }
        }

        /// <summary>
        /// Builds an instance from older pfm_ keys for one platform model. The key names come from
        /// the model's raw value in lower case: a raw value of "macOS" would give "pfm_macos_min"
        /// and "pfm_macos_deprecated".
        /// </summary>
        internal static SupportedOS? NewFromProfileCreator(System.Collections.Generic.Dictionary<string, object?> subkey, BackEnd.SupportedOSes.Models model, bool isManifestRoot) {
            var prefix = model.RawValue();
            var oldMinKey = $"pfm_{prefix.ToLower()}_min";
            var oldDeprecatedKey = $"pfm_{prefix.ToLower()}_deprecated";
            // At the manifest root a missing minimum defaults to "all". Because introduced is then
            // never null, the root never takes the null return below.
            var defaultValue = isManifestRoot ? "all" : null;
            var introduced = subkey.Get(oldMinKey) as string ?? defaultValue;
            var deprecated = subkey.Get(oldDeprecatedKey) as string;
            // Supervised and user-approved flags are read only for the Device model; for any other
            // model they stay null.
            bool? supervised = model == BackEnd.SupportedOSes.Models.Device ? subkey.Get("pfm_supervised") as bool? : null;
            bool? userApproved = model == BackEnd.SupportedOSes.Models.Device ? subkey.Get("pfm_user_approved") as bool? : null;
            // pfm_unique has the opposite sense of Multiple: unique true gives Multiple false. A
            // missing or non-bool value leaves Multiple null.
            bool? multiple = subkey.Get("pfm_unique") is bool unique ? !unique : null;
            
            // If none of the older keys are present, there is no layer to add and null is
            // returned.
            if (introduced == null && deprecated == null && supervised == null && userApproved == null && multiple == null) {
                return null;
            }
            // This source carries no data for removed, the channel flags, requiresDEP, manual
            // install, the nested records or skippability, so all of them stay null.
            return new SupportedOS(
                introduced: introduced,
                deprecated: deprecated,
                removed: null,
                deviceChannel: null,
                userChannel: null,
                supervised: supervised,
                requiresDEP: null,
                userApprovedMDM: userApproved,
                allowManualInstall: null,
                sharedIPad: null,
                userEnrollment: null,
                alwaysSkippable: null,
                multiple: multiple
            );
        }
    }
}

/*
 * Describes the YAML manifest model to YamlDotNet from member lists written out in the code. For
 * each model type it knows, GetProperties returns one StaticPropertyDescriptor per member. Each
 * descriptor pairs the C# member name with its declared type and a YamlMemberAttribute whose Alias
 * is the key spelled in YAML. GetProperty answers the same question for one member looked up by
 * its C# name, and returns null or throws when nothing matches, depending on the caller's flag.
 * Both methods repeat the same members, types and aliases, so an edit to one must be copied to the
 * other. Every descriptor gets the resolver given to the constructor, and each call builds a fresh
 * target object for the type it describes.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace NORSANEX.Manifests.AppleYAML
{
    /// <summary>
    /// Types are matched with == on System.Type, so only the exact listed types get members. A
    /// subclass of Manifest, or any other unlisted type, falls through to the empty or unmatched
    /// result at the end of each method.
    /// </summary>
    public class StaticTypeInspector : ITypeInspector
    {
        /// <summary>
        /// Set once in the constructor and passed unchanged to every descriptor this class creates.
        /// The class itself never calls it.
        /// </summary>
        readonly ITypeResolver _typeResolver;

        /// <summary>
        /// No null check is made, so a null resolver is stored as is and then handed to every
        /// descriptor.
        /// </summary>
        public StaticTypeInspector(ITypeResolver typeResolver)
        {
            _typeResolver = typeResolver;
        }

        /// <summary>
        /// Runs a chain of type checks in which the first match returns. Within each returned
        /// array, the descriptors follow the order in which the members are written here.
        /// Collection types get an empty array, and any other type gets an empty list, so an
        /// unknown type looks memberless instead of causing an error.
        /// </summary>
        public IEnumerable<IPropertyDescriptor> GetProperties(Type type, object? container)
        {
            // Root type with five members. Worked case: the YAML key payloadkeys is matched to the
            // descriptor aliased "payloadkeys", which names Manifest.PayloadKeys with the declared
            // type PayloadKey[]. The library is then pointed at the PayloadKey[] and PayloadKey
            // branches below.
            if (type == typeof(Manifest))
            {
                // One target object is created per call and shared by all five descriptors in this
                // array. A second call to GetProperties builds another one, so descriptors from
                // separate calls never share a target.
                var target = new NORSANEX_Manifests_AppleYAML_Manifest_cfe06ebf145146d2818cecd48adbd608();
                // The true argument and the single-attribute array follow the same pattern in
                // every descriptor in this class. Only the member name, declared type and Alias
                // differ from entry to entry.
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.Title), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"title"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.Description), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"description"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.Payload), true, typeof(Payload), new []
                    {
                        new YamlMemberAttribute {Alias = @"payload"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.PayloadKeys), true, typeof(PayloadKey[]), new []
                    {
                        new YamlMemberAttribute {Alias = @"payloadkeys"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.Notes), true, typeof(global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>>), new []
                    {
                        new YamlMemberAttribute {Alias = @"notes"},
                    }),
                };
            }

            // Array of manifest keys, the declared type of Manifest.PayloadKeys and
            // PayloadKey.Subkeys. It lists no named members; its elements are described by the
            // PayloadKey branch.
            if (type == typeof(PayloadKey[]))
            {
                // Built in the same way as the other branches, but no descriptor receives it
                // because the array below is empty.
                var target = new NORSANEX_Manifests_AppleYAML_PayloadKey___26df8f3fad0148fb9235363300e7de46();
                return new IPropertyDescriptor[]
                {
                };
            }

            // Declared type of Manifest.Notes: a list of free-form string-keyed maps. No fixed
            // members are listed, so each note's keys are not restricted by this class.
            if (type == typeof(global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>>))
            {
                var target = new System_Collections_Generic_List_System_Collections_Generic_Dictionary_string__object____0a288340a3674a74b7932efa48c5bf25();
                return new IPropertyDescriptor[]
                {
                };
            }

            // Element type of the Notes list. An empty descriptor set here means its entries are
            // not given aliases or declared types by this inspector.
            if (type == typeof(global::System.Collections.Generic.Dictionary<string, object>))
            {
                var target = new System_Collections_Generic_Dictionary_string__object__1ec1a53347c940d7bae771d72e30f8df();
                return new IPropertyDescriptor[]
                {
                };
            }

            // Seven members. Five are strings, Content is a string, and SupportedOSes is nested.
            // Note that the alias "supportedOS" is singular while the member is SupportedOSes, so
            // a YAML document must use the singular key to reach it.
            if (type == typeof(Payload))
            {
                // Shared by the seven Payload descriptors created in this call only.
                var target = new NORSANEX_Manifests_AppleYAML_Payload_67a1056f9f194e0b8f29d2841e3afe6b();
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.PayloadType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"payloadtype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.RequestType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"requesttype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.DeclarationType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"declarationtype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.StatusItemType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"statusitemtype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.CredentialType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"credentialtype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.SupportedOSes), true, typeof(SupportedOSes), new []
                    {
                        new YamlMemberAttribute {Alias = @"supportedOS"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.Content), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"content"},
                    }),
                };
            }

            // Sixteen members. Subkeys is declared as PayloadKey[], so nested keys lead back
            // through the PayloadKey[] branch into this same branch at every depth. Default is
            // declared as object and Rangelist as object[], so those two members carry values of
            // any type. Range and Repetition point to their own branches below.
            if (type == typeof(PayloadKey))
            {
                // Shared by all sixteen PayloadKey descriptors from this call.
                var target = new NORSANEX_Manifests_AppleYAML_PayloadKey_cc44e1123cea48cd8f8ae324b091f508();
                // Key, Title and Content reuse names that also appear on other types. The
                // enclosing type check, not the name, decides which descriptor set applies.
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Key), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"key"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Title), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"title"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.SupportedOSes), true, typeof(SupportedOSes), new []
                    {
                        new YamlMemberAttribute {Alias = @"supportedOS"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Type), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"type"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Subtype), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"subtype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.ValueType), true, typeof(ValueType?), new []
                    {
                        new YamlMemberAttribute {Alias = @"valuetype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Presence), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"presence"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Rangelist), true, typeof(object[]), new []
                    {
                        new YamlMemberAttribute {Alias = @"rangelist"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Range), true, typeof(Range), new []
                    {
                        new YamlMemberAttribute {Alias = @"range"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Default), true, typeof(object), new []
                    {
                        new YamlMemberAttribute {Alias = @"default"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Format), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"format"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Repetition), true, typeof(Repetition), new []
                    {
                        new YamlMemberAttribute {Alias = @"repetition"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.CombineType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"combinetype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Content), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"content"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Subkeytype), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"subkeytype"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Subkeys), true, typeof(PayloadKey[]), new []
                    {
                        new YamlMemberAttribute {Alias = @"subkeys"},
                    }),
                };
            }

            // Declared type of PayloadKey.Rangelist. Like the other collection branches, it yields
            // no named members.
            if (type == typeof(global::System.Object[]))
            {
                var target = new System_Object___2196bf64b4d94c37a8d5c325a3a4d09c();
                return new IPropertyDescriptor[]
                {
                };
            }

            // Min and Max are declared as object, so the bounds are not tied to one numeric type.
            // This differs from Repetition, whose bounds are declared as int?.
            if (type == typeof(Range))
            {
                var target = new NORSANEX_Manifests_AppleYAML_Range_03b1c21c7eea4f5684ca3e3602dfae4a();
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Range.Min), true, typeof(object), new []
                    {
                        new YamlMemberAttribute {Alias = @"min"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Range.Max), true, typeof(object), new []
                    {
                        new YamlMemberAttribute {Alias = @"max"},
                    }),
                };
            }

            // Both bounds are declared as int?, so this descriptor set advertises optional whole
            // numbers, unlike Range's untyped object bounds.
            if (type == typeof(Repetition))
            {
                var target = new NORSANEX_Manifests_AppleYAML_Repetition_c0a59345c29a4645983c1460b3a451b1();
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Repetition.Min), true, typeof(int?), new []
                    {
                        new YamlMemberAttribute {Alias = @"min"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(Repetition.Max), true, typeof(int?), new []
                    {
                        new YamlMemberAttribute {Alias = @"max"},
                    }),
                };
            }

            // Four members. Three aliases are lowercase single words, while AllowedScopes uses the
            // hyphenated key "allowed-scopes" and is declared as string[]. DeviceChannel and
            // UserChannel are nullable flags.
            if (type == typeof(SharedIPad))
            {
                var target = new NORSANEX_Manifests_AppleYAML_SharedIPad_929560eb47f4462bbb0996d2decadcae();
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SharedIPad.Mode), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"mode"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SharedIPad.DeviceChannel), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"devicechannel"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SharedIPad.UserChannel), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"userchannel"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SharedIPad.AllowedScopes), true, typeof(string[]), new []
                    {
                        new YamlMemberAttribute {Alias = @"allowed-scopes"},
                    }),
                };
            }

            // Declared type of SharedIPad.AllowedScopes. It has no named members, so only its
            // elements carry data.
            if (type == typeof(global::System.String[]))
            {
                var target = new System_String___108e758c36064c168c491fadd1edbee0();
                return new IPropertyDescriptor[]
                {
                };
            }

            // Thirteen members. Introduced, Deprecated and Removed are strings. SharedIPad and
            // UserEnrollment lead to their own branches. The other eight members are bool? flags.
            // Two aliases carry hyphens or differ from a plain lowercasing of the name:
            // always-skippable for AlwaysSkippable, and requiresdep and userapprovedmdm keep no
            // capitals.
            if (type == typeof(SupportedOS))
            {
                // Shared by the thirteen SupportedOS descriptors from this call.
                var target = new NORSANEX_Manifests_AppleYAML_SupportedOS_35f56b9923ea4e85a5deb185df9d966e();
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Introduced), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"introduced"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Deprecated), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"deprecated"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Removed), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"removed"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.DeviceChannel), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"devicechannel"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.UserChannel), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"userchannel"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Supervised), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"supervised"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.RequiresDEP), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"requiresdep"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.UserApprovedMDM), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"userapprovedmdm"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.AllowManualInstall), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"allowmanualinstall"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.SharedIPad), true, typeof(SharedIPad), new []
                    {
                        new YamlMemberAttribute {Alias = @"sharedipad"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.UserEnrollment), true, typeof(UserEnrollment), new []
                    {
                        new YamlMemberAttribute {Alias = @"userenrollment"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.AlwaysSkippable), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"always-skippable"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Multiple), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"multiple"},
                    }),
                };
            }

            // Five members, each declared as SupportedOS. The aliases keep their mixed case, such
            // as "iOS" and "macOS". Worked path: payload → supportedOS → iOS → sharedipad →
            // allowed-scopes. This path resolves as Manifest.Payload (Payload), then
            // Payload.SupportedOSes (SupportedOSes), then SupportedOSes.iOS (SupportedOS), then
            // SupportedOS.SharedIPad (SharedIPad), and finally SharedIPad.AllowedScopes
            // (string[]).
            if (type == typeof(SupportedOSes))
            {
                var target = new NORSANEX_Manifests_AppleYAML_SupportedOSes_f0ea566e9f8c47b09ea4989c0b0acffd();
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.iOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"iOS"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.macOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"macOS"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.tvOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"tvOS"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.visionOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"visionOS"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.watchOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"watchOS"},
                    }),
                };
            }

            // Two string members, Mode and Behavior. Mode shares its name with SharedIPad.Mode,
            // but each is reached only through its own type check.
            if (type == typeof(UserEnrollment))
            {
                var target = new NORSANEX_Manifests_AppleYAML_UserEnrollment_f435b5494f154922a5914f1e4a27f4b0();
                return new IPropertyDescriptor[]
                {
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(UserEnrollment.Mode), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"mode"},
                    }),
                    new StaticPropertyDescriptor(_typeResolver, target, nameof(UserEnrollment.Behavior), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"behavior"},
                    }),
                };
            }

            // Reached for every type not listed above. It returns an empty list rather than null,
            // so callers can enumerate the result without a null check.
            return new List<IPropertyDescriptor>();
        }

        /// <summary>
        /// Finds one descriptor by exact type and then by C# member name. The name is compared with
        /// == on string, which is ordinal and case-sensitive. It is matched against nameof values,
        /// not against YAML aliases. Worked case: (typeof(Manifest), "Title") returns the
        /// descriptor aliased "title". By contrast, (typeof(Manifest), "title") matches no branch
        /// and ends at the ignoreUnmatched decision.
        /// </summary>
        public IPropertyDescriptor GetProperty(Type type, object? container, string name, bool ignoreUnmatched)
        {
            // Five names are checked, the same set as in GetProperties. An unlisted name leaves
            // this block and passes the remaining type checks, none of which can match Manifest,
            // so it ends at the ignoreUnmatched decision.
            if (type == typeof(Manifest))
            {
                // Created before any name is tested, so a lookup whose name then fails to match
                // still builds a target.
                var target = new NORSANEX_Manifests_AppleYAML_Manifest_cfe06ebf145146d2818cecd48adbd608();
                // Every descriptor returned below repeats, argument for argument, its counterpart
                // in GetProperties. Changing a type or alias in only one method would make the two
                // lookups disagree.
                if (name == nameof(Manifest.Title))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.Title), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"title"},
                    });
                }

                if (name == nameof(Manifest.Description))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.Description), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"description"},
                    });
                }

                // Returns a descriptor declared as Payload. The members of Payload come from the
                // Payload branches of both methods.
                if (name == nameof(Manifest.Payload))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.Payload), true, typeof(Payload), new []
                    {
                        new YamlMemberAttribute {Alias = @"payload"},
                    });
                }

                // Declared as PayloadKey[], matching the root's list of keys in GetProperties.
                if (name == nameof(Manifest.PayloadKeys))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.PayloadKeys), true, typeof(PayloadKey[]), new []
                    {
                        new YamlMemberAttribute {Alias = @"payloadkeys"},
                    });
                }

                // The declared type must stay identical to the one in GetProperties, since both
                // are written out in full rather than shared.
                if (name == nameof(Manifest.Notes))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Manifest.Notes), true, typeof(global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>>), new []
                    {
                        new YamlMemberAttribute {Alias = @"notes"},
                    });
                }
            }

            // No name is tested for collection types, so every lookup on them falls through to the
            // final ignoreUnmatched decision.
            if (type == typeof(PayloadKey[]))
            {
                // Not passed to any descriptor, since this branch returns nothing.
                var target = new NORSANEX_Manifests_AppleYAML_PayloadKey___26df8f3fad0148fb9235363300e7de46();
            }

            // Like the other collection types, the Notes list has no named members to look up
            // here.
            if (type == typeof(global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>>))
            {
                var target = new System_Collections_Generic_List_System_Collections_Generic_Dictionary_string__object____0a288340a3674a74b7932efa48c5bf25();
            }

            // Lookups on the note map type also always fall through to the ignoreUnmatched
            // decision.
            if (type == typeof(global::System.Collections.Generic.Dictionary<string, object>))
            {
                var target = new System_Collections_Generic_Dictionary_string__object__1ec1a53347c940d7bae771d72e30f8df();
            }

            // Seven names are checked, each returning the same descriptor as the Payload entry in
            // GetProperties.
            if (type == typeof(Payload))
            {
                // Shared only by whichever single descriptor this call returns.
                var target = new NORSANEX_Manifests_AppleYAML_Payload_67a1056f9f194e0b8f29d2841e3afe6b();
                if (name == nameof(Payload.PayloadType))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.PayloadType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"payloadtype"},
                    });
                }

                if (name == nameof(Payload.RequestType))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.RequestType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"requesttype"},
                    });
                }

                if (name == nameof(Payload.DeclarationType))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.DeclarationType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"declarationtype"},
                    });
                }

                if (name == nameof(Payload.StatusItemType))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.StatusItemType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"statusitemtype"},
                    });
                }

                if (name == nameof(Payload.CredentialType))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.CredentialType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"credentialtype"},
                    });
                }

                // The name tested is the C# member SupportedOSes, but the returned descriptor's
                // alias is the singular "supportedOS". The lookup therefore works with C# names
                // while YAML keys use the alias.
                if (name == nameof(Payload.SupportedOSes))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.SupportedOSes), true, typeof(SupportedOSes), new []
                    {
                        new YamlMemberAttribute {Alias = @"supportedOS"},
                    });
                }

                if (name == nameof(Payload.Content))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Payload.Content), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"content"},
                    });
                }
            }

            // Sixteen names are checked, in the same order as in GetProperties. Title and Content
            // here are distinct from the Manifest and Payload members of the same name because the
            // type check comes first.
            if (type == typeof(PayloadKey))
            {
                // Built once per lookup, even when none of the sixteen names match.
                var target = new NORSANEX_Manifests_AppleYAML_PayloadKey_cc44e1123cea48cd8f8ae324b091f508();
                if (name == nameof(PayloadKey.Key))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Key), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"key"},
                    });
                }

                if (name == nameof(PayloadKey.Title))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Title), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"title"},
                    });
                }

                if (name == nameof(PayloadKey.SupportedOSes))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.SupportedOSes), true, typeof(SupportedOSes), new []
                    {
                        new YamlMemberAttribute {Alias = @"supportedOS"},
                    });
                }

                if (name == nameof(PayloadKey.Type))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Type), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"type"},
                    });
                }

                if (name == nameof(PayloadKey.Subtype))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Subtype), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"subtype"},
                    });
                }

                // Declared as ValueType?, a nullable form of the model's own ValueType.
                if (name == nameof(PayloadKey.ValueType))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.ValueType), true, typeof(ValueType?), new []
                    {
                        new YamlMemberAttribute {Alias = @"valuetype"},
                    });
                }

                if (name == nameof(PayloadKey.Presence))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Presence), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"presence"},
                    });
                }

                // Declared as object[]. Its element values are untyped, which is why the object[]
                // branch offers no members.
                if (name == nameof(PayloadKey.Rangelist))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Rangelist), true, typeof(object[]), new []
                    {
                        new YamlMemberAttribute {Alias = @"rangelist"},
                    });
                }

                // Leads to the Range branch, whose bounds are declared as object.
                if (name == nameof(PayloadKey.Range))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Range), true, typeof(Range), new []
                    {
                        new YamlMemberAttribute {Alias = @"range"},
                    });
                }

                // Declared as object, so any scalar or structure is accepted as a default value by
                // this descriptor.
                if (name == nameof(PayloadKey.Default))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Default), true, typeof(object), new []
                    {
                        new YamlMemberAttribute {Alias = @"default"},
                    });
                }

                if (name == nameof(PayloadKey.Format))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Format), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"format"},
                    });
                }

                // Leads to the Repetition branch, whose bounds are declared as int?.
                if (name == nameof(PayloadKey.Repetition))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Repetition), true, typeof(Repetition), new []
                    {
                        new YamlMemberAttribute {Alias = @"repetition"},
                    });
                }

                if (name == nameof(PayloadKey.CombineType))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.CombineType), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"combinetype"},
                    });
                }

                if (name == nameof(PayloadKey.Content))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Content), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"content"},
                    });
                }

                if (name == nameof(PayloadKey.Subkeytype))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Subkeytype), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"subkeytype"},
                    });
                }

                // Declared as PayloadKey[], which lets a key contain keys of the same shape to any
                // depth.
                if (name == nameof(PayloadKey.Subkeys))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(PayloadKey.Subkeys), true, typeof(PayloadKey[]), new []
                    {
                        new YamlMemberAttribute {Alias = @"subkeys"},
                    });
                }
            }

            // Rangelist's declared type. No member names exist here, so lookups fall through.
            if (type == typeof(global::System.Object[]))
            {
                // Not used by any descriptor in this branch.
                var target = new System_Object___2196bf64b4d94c37a8d5c325a3a4d09c();
            }

            // Min and Max match Repetition's member names but are declared as object here. The
            // enclosing type check keeps the two pairs apart.
            if (type == typeof(Range))
            {
                var target = new NORSANEX_Manifests_AppleYAML_Range_03b1c21c7eea4f5684ca3e3602dfae4a();
                if (name == nameof(Range.Min))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Range.Min), true, typeof(object), new []
                    {
                        new YamlMemberAttribute {Alias = @"min"},
                    });
                }

                if (name == nameof(Range.Max))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Range.Max), true, typeof(object), new []
                    {
                        new YamlMemberAttribute {Alias = @"max"},
                    });
                }
            }

            // Same member names as Range, but declared as int? in both descriptors.
            if (type == typeof(Repetition))
            {
                var target = new NORSANEX_Manifests_AppleYAML_Repetition_c0a59345c29a4645983c1460b3a451b1();
                if (name == nameof(Repetition.Min))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Repetition.Min), true, typeof(int?), new []
                    {
                        new YamlMemberAttribute {Alias = @"min"},
                    });
                }

                if (name == nameof(Repetition.Max))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(Repetition.Max), true, typeof(int?), new []
                    {
                        new YamlMemberAttribute {Alias = @"max"},
                    });
                }
            }

            // Four names are checked. Mode is distinct from UserEnrollment.Mode because of the
            // type check.
            if (type == typeof(SharedIPad))
            {
                var target = new NORSANEX_Manifests_AppleYAML_SharedIPad_929560eb47f4462bbb0996d2decadcae();
                if (name == nameof(SharedIPad.Mode))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SharedIPad.Mode), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"mode"},
                    });
                }

                if (name == nameof(SharedIPad.DeviceChannel))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SharedIPad.DeviceChannel), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"devicechannel"},
                    });
                }

                if (name == nameof(SharedIPad.UserChannel))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SharedIPad.UserChannel), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"userchannel"},
                    });
                }

                // The C# name is AllowedScopes, while the YAML key is the hyphenated
                // "allowed-scopes".
                if (name == nameof(SharedIPad.AllowedScopes))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SharedIPad.AllowedScopes), true, typeof(string[]), new []
                    {
                        new YamlMemberAttribute {Alias = @"allowed-scopes"},
                    });
                }
            }

            // The element array of AllowedScopes has no named members, so lookups here always
            // reach the final decision.
            if (type == typeof(global::System.String[]))
            {
                var target = new System_String___108e758c36064c168c491fadd1edbee0();
            }

            // Thirteen names are checked, mirroring the SupportedOS descriptor array in
            // GetProperties entry by entry.
            if (type == typeof(SupportedOS))
            {
                // Shared only by the single descriptor this call returns.
                var target = new NORSANEX_Manifests_AppleYAML_SupportedOS_35f56b9923ea4e85a5deb185df9d966e();
                if (name == nameof(SupportedOS.Introduced))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Introduced), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"introduced"},
                    });
                }

                if (name == nameof(SupportedOS.Deprecated))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Deprecated), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"deprecated"},
                    });
                }

                if (name == nameof(SupportedOS.Removed))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Removed), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"removed"},
                    });
                }

                if (name == nameof(SupportedOS.DeviceChannel))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.DeviceChannel), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"devicechannel"},
                    });
                }

                if (name == nameof(SupportedOS.UserChannel))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.UserChannel), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"userchannel"},
                    });
                }

                if (name == nameof(SupportedOS.Supervised))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Supervised), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"supervised"},
                    });
                }

                // The alias "requiresdep" is all lowercase although the member name has capitals.
                if (name == nameof(SupportedOS.RequiresDEP))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.RequiresDEP), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"requiresdep"},
                    });
                }

                if (name == nameof(SupportedOS.UserApprovedMDM))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.UserApprovedMDM), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"userapprovedmdm"},
                    });
                }

                if (name == nameof(SupportedOS.AllowManualInstall))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.AllowManualInstall), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"allowmanualinstall"},
                    });
                }

                // Declared as SharedIPad, which leads into the SharedIPad branch for its four
                // members.
                if (name == nameof(SupportedOS.SharedIPad))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.SharedIPad), true, typeof(SharedIPad), new []
                    {
                        new YamlMemberAttribute {Alias = @"sharedipad"},
                    });
                }

                // Declared as UserEnrollment, leading into the last branch for Mode and Behavior.
                if (name == nameof(SupportedOS.UserEnrollment))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.UserEnrollment), true, typeof(UserEnrollment), new []
                    {
                        new YamlMemberAttribute {Alias = @"userenrollment"},
                    });
                }

                // One of the two hyphenated aliases, always-skippable for AlwaysSkippable; the
                // other is allowed-scopes.
                if (name == nameof(SupportedOS.AlwaysSkippable))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.AlwaysSkippable), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"always-skippable"},
                    });
                }

                if (name == nameof(SupportedOS.Multiple))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOS.Multiple), true, typeof(bool?), new []
                    {
                        new YamlMemberAttribute {Alias = @"multiple"},
                    });
                }
            }

            // Five platform names are checked. The lookup name and the alias coincide here, for
            // example "iOS" for both, but only the C# name is compared.
            if (type == typeof(SupportedOSes))
            {
                var target = new NORSANEX_Manifests_AppleYAML_SupportedOSes_f0ea566e9f8c47b09ea4989c0b0acffd();
                if (name == nameof(SupportedOSes.iOS))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.iOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"iOS"},
                    });
                }

                if (name == nameof(SupportedOSes.macOS))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.macOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"macOS"},
                    });
                }

                if (name == nameof(SupportedOSes.tvOS))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.tvOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"tvOS"},
                    });
                }

                if (name == nameof(SupportedOSes.visionOS))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.visionOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"visionOS"},
                    });
                }

                if (name == nameof(SupportedOSes.watchOS))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(SupportedOSes.watchOS), true, typeof(SupportedOS), new []
                    {
                        new YamlMemberAttribute {Alias = @"watchOS"},
                    });
                }
            }

            // Last listed type. Its two names are checked before control falls through to the
            // ignoreUnmatched decision.
            if (type == typeof(UserEnrollment))
            {
                var target = new NORSANEX_Manifests_AppleYAML_UserEnrollment_f435b5494f154922a5914f1e4a27f4b0();
                if (name == nameof(UserEnrollment.Mode))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(UserEnrollment.Mode), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"mode"},
                    });
                }

                if (name == nameof(UserEnrollment.Behavior))
                {
                    return new StaticPropertyDescriptor(_typeResolver, target, nameof(UserEnrollment.Behavior), true, typeof(string), new []
                    {
                        new YamlMemberAttribute {Alias = @"behavior"},
                    });
                }
            }

            // Reached when the type is unlisted, is a collection type, or is listed but the name
            // matches none of its members. Worked case: (typeof(Range), "Step") returns null when
            // ignoreUnmatched is true. With the flag false, the same lookup throws.
            if (ignoreUnmatched) {
                // Callers passing true must be ready for a null descriptor.
                return null;
            }
            else {
               // The text carries only the requested name, not the type. A bad name therefore
               // produces the same text whichever type was asked about.
               throw new ArgumentOutOfRangeException($"Field or property not valid: {name}"); 
            }
        }
    }
}

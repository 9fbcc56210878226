/*
 * Assembles a manifest dictionary for one preference domain in several steps. It starts from a new
 * template of standard payload subkeys. It then sets the domain, and the title and description
 * when they are given, both as root values and as defaults of payload subkeys. Finally it appends
 * the subkey built from each key prototype. Prototypes are kept in the order AddKeyPrototype
 * received them and are built only when Build runs. For the CydaTra output format, the finished
 * dictionary is then passed through ThirdPartyManifest.ConvertToCydaTra.
 */
using System;
using System.Collections.Generic;
using Claunia.PropertyList;
using NORSANEX.Manifests.Models.PFM.Builders;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// Builds a manifest for one domain from key prototypes, on top of the PFM template.
    /// </summary>
    public class ManifestBuilder
    {
        private readonly string domain;
        private readonly List<KeyPrototypeBuilder> keyPrototypeBuilders = new List<KeyPrototypeBuilder>();

        public string Title { get; set; }
        public string Description { get; set; }

        public ManifestBuilder(string domain)
        {
            this.domain = domain;
        }

        public void AddKeyPrototype(KeyPrototypeBuilder keyPrototypeBuilder)
        {
            keyPrototypeBuilders.Add(keyPrototypeBuilder);
        }

        /// <summary>
        /// The template with domain, title and description set, the payload subkeys given their
        /// defaults, and the key prototypes appended after the payload subkeys.
        /// </summary>
        public NSDictionary Build(OutputFormat outputFormat)
        {
            NSDictionary manifest = GetPFMTemplate();
            // The array is taken by reference. Defaults set on its entries and subkeys appended
            // below therefore end up inside manifest itself.
            NSArray subkeys = (NSArray)manifest["pfm_subkeys"];

            manifest["pfm_domain"] = new NSString(domain);
            AppleYAMLToPFMConverter.AddDefaultValueToSubkey(subkeys, domain, "PayloadIdentifier");
            AppleYAMLToPFMConverter.AddDefaultValueToSubkey(subkeys, domain, "PayloadType");
            // A null Title leaves out both pfm_title and the PayloadDisplayName default. An empty
            // string still sets both.
            if (Title != null)
            {
                manifest["pfm_title"] = new NSString(Title);
                AppleYAMLToPFMConverter.AddDefaultValueToSubkey(subkeys, Title, "PayloadDisplayName");
            }
            if (Description != null)
            {
                manifest["pfm_description"] = new NSString(Description);
                AppleYAMLToPFMConverter.AddDefaultValueToSubkey(subkeys, Description, "PayloadDescription");
            }
            // This is local clock time taken on every call, so two builds of the same input differ
            // in this value.
            manifest["pfm_last_modified"] = new NSDate(DateTime.Now);

            foreach (var keyPrototypeBuilder in keyPrototypeBuilders)
            {
                // Prototypes are appended after the seven template subkeys, in insertion order.
                // For example, two prototypes give nine subkeys, with the prototypes at indexes 7
                // and 8.
                subkeys.Add(keyPrototypeBuilder.Build());
            }

            if (outputFormat == OutputFormat.CydaTra)
            {
                // ToDictionary turns the finished dictionary into plain .NET values for the
                // conversion, and Wrap turns the result back into a property-list object. Any
                // other format returns manifest unchanged.
                return NSObject.Wrap(ThirdPartyManifest.ConvertToCydaTra(manifest.ToDictionary()));
            }
            return manifest;
        }

        /// <summary>
        /// A new template on each call: the format version and the standard payload subkeys, which
        /// the converters give defaults. It holds no pfm_title, pfm_description, pfm_domain or
        /// pfm_default, because the converters add those.
        /// </summary>
        public static NSDictionary GetPFMTemplate()
        {
            // A new array and dictionary are made on every call, because Build writes into the
            // template. A shared template would carry one domain's values into the next manifest.
            var subkeys = new NSArray();
            foreach (var (name, type, title, required) in PayloadSubkeys)
            {
                var subkey = new NSDictionary();
                subkey["pfm_name"] = new NSString(name);
                subkey["pfm_type"] = new NSString(PFMGenerator.PlistTypeString(type));
                subkey["pfm_title"] = new NSString(title);
                // Only required entries get pfm_require. Optional entries have no such key at all.
                if (required)
                {
                    subkey["pfm_require"] = new NSString("always");
                }
                subkeys.Add(subkey);
            }

            var template = new NSDictionary();
            template["pfm_format_version"] = new NSNumber(1);
            template["pfm_version"] = new NSNumber(1);
            template["pfm_subkeys"] = subkeys;
            return template;
        }

        /// <summary>
        /// The order here is the order of the payload subkeys in every manifest. Four of the seven
        /// are required.
        /// </summary>
        private static readonly (string Name, PFMGenerator.PlistType Type, string Title, bool Required)[] PayloadSubkeys =
        {
            ("PayloadDescription", PFMGenerator.PlistType.String, "Payload Description", false),
            ("PayloadDisplayName", PFMGenerator.PlistType.String, "Payload Display Name", false),
            ("PayloadIdentifier", PFMGenerator.PlistType.String, "Payload Identifier", true),
            ("PayloadType", PFMGenerator.PlistType.String, "Payload Type", true),
            ("PayloadUUID", PFMGenerator.PlistType.String, "Payload UUID", true),
            ("PayloadVersion", PFMGenerator.PlistType.Integer, "Payload Version", true),
            ("PayloadOrganization", PFMGenerator.PlistType.String, "Payload Organization", false),
        };
    }
}

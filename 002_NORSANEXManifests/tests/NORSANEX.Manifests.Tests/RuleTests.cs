/*
 * Tests of the manifest converters and of the merge and supported-OS rules. Each test builds its
 * input in memory, calls one static conversion or merge entry point, and checks specific keys of
 * the dictionaries it returns; only the bundle test touches the disk, through a temporary folder.
 * The tests share no state: the Element, Subkeys and Level helpers only build fresh inputs. The
 * expectations cover refused input, how nested subkeys merge, how "n/a" removal levels end
 * resolution, and how array samples, nullable JSON schemas and YAML ANY keys are turned into
 * manifest entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Claunia.PropertyList;
using NORSANEX.Manifests;
using NORSANEX.Manifests.AppleYAML;
using Xunit;
using CydaTraSupportedOS = NORSANEX.Manifests.cydaTraPFM.SupportedOS;

namespace NORSANEX.Manifests.Tests
{
    public class InputErrorTests
    {
        [Fact]
        public void PlistWhoseRootIsNotADictionaryIsRefused()
        {
            // The root is an array, so the converter is expected to throw
            // PlistRootIsNotDictionaryException instead of returning a manifest.
            Assert.Throws<PlistRootIsNotDictionaryException>(() => PlistToManifestConverter.Convert("d", new NSArray(new NSString("x")), OutputFormat.ProfileCreator));
        }

        [Fact]
        public void BundleWithoutManifestIsRefused()
        {
            // Only the Contents/Resources folders are created, so the bundle has its layout but no
            // manifest file in it.
            var bundle = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(bundle, "Contents", "Resources"));

            // Assert.Throws matches the exact type, so the converter must throw a plain Exception,
            // not a subclass, with exactly this message.
            var error = Assert.Throws<Exception>(() => ManifestBundleToProfileCreatorConverter.Convert(bundle));
            Assert.Equal("Bundle has no manifest.", error.Message);
        }
    }

    public class MergeTests
    {
        /// <summary>
        /// A null name leaves pfm_name out, which is how the root elements are built; duplicate
        /// keys in entries make ToDictionary throw.
        /// </summary>
        private static Dictionary<string, object> Element(string name, params (string Key, object Value)[] entries)
        {
            var element = entries.ToDictionary(entry => entry.Key, entry => entry.Value);
            if (name != null)
                element["pfm_name"] = name;
            return element;
        }

        /// <summary>
        /// The result is a List&lt;object&gt;, because the assertions below cast pfm_subkeys back
        /// to that type.
        /// </summary>
        private static List<object> Subkeys(params Dictionary<string, object>[] subkeys) => subkeys.Cast<object>().ToList();

        [Fact]
        public void SkipNewSubkeysMergesNestedMatchesButAddsNothing()
        {
            // first is root "Old" holding A, which holds B; second renames the root "New", gives A
            // the title "Ay" and B the title "Bee", adds C under A and adds D next to A.
            var first = Element(null, ("pfm_title", "Old"), ("pfm_subkeys", Subkeys(Element("A", ("pfm_subkeys", Subkeys(Element("B")))))));
            var second = Element(null, ("pfm_title", "New"), ("pfm_subkeys", Subkeys(
                Element("A", ("pfm_subkeys", Subkeys(Element("B", ("pfm_title", "Bee")), Element("C"))), ("pfm_title", "Ay")),
                Element("D"))));

            var skipped = ManifestMerger.MergeManifests(new List<Dictionary<string, object>> { first, second }, ManifestMerger.MergeOptions.SkipNewSubkeys);
            // Single() throws if D was added; the same call on the next line throws if C was
            // added, so SkipNewSubkeys must only update A and B.
            var a = (Dictionary<string, object>)((List<object>)skipped["pfm_subkeys"]).Single();
            var b = (Dictionary<string, object>)((List<object>)a["pfm_subkeys"]).Single();
            Assert.Equal("New", skipped["pfm_title"]);
            Assert.Equal("Ay", a["pfm_title"]);
            Assert.Equal("Bee", b["pfm_title"]);
            // B inside first still has no title, so merging must not write into its input
            // dictionaries; the merge below reuses the same first and second.
            Assert.False(((Dictionary<string, object>)((List<object>)((Dictionary<string, object>)((List<object>)first["pfm_subkeys"])[0])["pfm_subkeys"])[0]).ContainsKey("pfm_title"));

            var merged = ManifestMerger.MergeManifests(new List<Dictionary<string, object>> { first, second }, ManifestMerger.MergeOptions.None);
            var mergedSubkeys = (List<object>)merged["pfm_subkeys"];
            // With no options the new subkeys are kept: the root holds A then D in that order, and
            // A holds B and C.
            Assert.Equal(new[] { "A", "D" }, mergedSubkeys.Select(subkey => ((Dictionary<string, object>)subkey)["pfm_name"]));
            Assert.Equal(2, ((List<object>)((Dictionary<string, object>)mergedSubkeys[0])["pfm_subkeys"]).Count);
        }
    }

    public class SupportedOSRuleTests
    {
        /// <summary>
        /// Only introduced and supervised are set; the other eleven constructor arguments stay
        /// null.
        /// </summary>
        private static CydaTraSupportedOS Level(string introduced, bool? supervised = null) =>
            new CydaTraSupportedOS(introduced, null, null, null, null, supervised, null, null, null, null, null, null, null);

        [Fact]
        public void RemovalEndsResolutionAndMergingKeepsOnlyTheMarker()
        {
            var root = Level("14.0", true);
            var removal = Level("n/a");

            // Levels root, removal, 15.0 resolve to null: once "n/a" appears, a later level does
            // not bring the key back.
            Assert.Null(CydaTraSupportedOS.ResolvedSupportedOS(new List<CydaTraSupportedOS> { root, removal, Level("15.0") }));
            // Merging a removal into root gives exactly the removal, dropping root's supervised
            // flag.
            Assert.Equal(removal, root.Merging(removal));
            // Trimming a level against itself leaves nothing, which is reported as null.
            Assert.Null(root.Trimming(root));
        }

        [Fact]
        public void SharedIPadAndUserEnrollmentRoundTripThroughTheDictionary()
        {
            var yaml = AppleYAMLContext.ReadManifest(@"
payloadkeys:
- key: k
  supportedOS:
    iOS:
      introduced: '13.4'
      sharedipad:
        mode: required
        allowed-scopes: [system]
      userenrollment:
        mode: forbidden
");
            var level = new CydaTraSupportedOS(yaml.PayloadKeys[0].SupportedOSes.iOS);

            // The level is written to its dictionary form and read back; the asserts require every
            // field, including the nested shared-iPad and user-enrollment settings, to survive.
            var readBack = new CydaTraSupportedOS(level.AsDictionary());

            Assert.Equal(new[] { "system" }, readBack.SharedIPad.Value.AllowedScopes);
            // The user-enrollment mode uses the SharedIPad.Modes enum.
            Assert.Equal(cydaTraPFM.SharedIPad.Modes.Forbidden, readBack.UserEnrollment.Value.Mode);
            Assert.Equal(level, readBack);
            Assert.Null(readBack.Trimming(level));
        }

        [Fact]
        public void OlderKeysBecomeTrimmedLevelsAndRemovedPlatformsStayRemoved()
        {
            // The grandchild sets only macOS 13.0, under a child that removes macOS.
            var grandchild = new Dictionary<string, object> { { "pfm_name", "G" }, { "pfm_macos_min", "13.0" } };
            var child = new Dictionary<string, object>
            {
                { "pfm_name", "C" }, { "pfm_ios_min", "14.0" }, { "pfm_macos_min", "n/a" }, { "pfm_tvos_min", "15.0" },
                { "pfm_subkeys", new List<object> { grandchild } },
            };
            // The root sets iOS 14.0 and supervised; the child repeats iOS 14.0, removes macOS and
            // adds tvOS 15.0.
            var manifest = new Dictionary<string, object> { { "pfm_ios_min", "14.0" }, { "pfm_supervised", true }, { "pfm_subkeys", new List<object> { child } } };

            // The conversion works in place, adding pfmx_supported_oses to the element
            // dictionaries.
            ThirdPartyManifest.ConvertToCydaTra(manifest);

            var rootLevels = (Dictionary<string, object>)manifest["pfmx_supported_oses"];
            // The supervised flag lands on the root's iOS level only; the root also gets a macOS
            // level, without the flag.
            Assert.Equal(true, ((Dictionary<string, object>)rootLevels["iOS"])["pfmx_supervised"]);
            Assert.False(((Dictionary<string, object>)rootLevels["macOS"]).ContainsKey("pfmx_supervised"));
            var childLevels = (Dictionary<string, object>)child["pfmx_supported_oses"];
            // The child's iOS 14.0 equals what it inherits and is trimmed away, leaving only the
            // macOS removal and the new tvOS level.
            Assert.Equal(new[] { "macOS", "tvOS" }, childLevels.Keys.OrderBy(key => key));
            // The grandchild's macOS 13.0 under a removed macOS yields no levels at all.
            Assert.False(grandchild.ContainsKey("pfmx_supported_oses"));
        }
    }

    public class ConverterRuleTests
    {
        [Fact]
        public void SampledArrayElementsMergeOnlyWhenTheirTypesAgree()
        {
            var plist = new NSDictionary();
            // Compatible holds two dictionaries with different keys plus two strings; Conflicting
            // holds two dictionaries whose key A is a string in one and an integer in the other.
            plist["Compatible"] = new NSArray(new NSDictionary { { "A", "x" } }, new NSDictionary { { "B", 1 } }, new NSString("s"), new NSString("t"));
            plist["Conflicting"] = new NSArray(new NSDictionary { { "A", "x" } }, new NSDictionary { { "A", 1 } });

            var manifest = PlistToManifestConverter.Convert("d", plist, OutputFormat.ProfileCreator);

            var compatible = (NSArray)ManifestAssert.Subkey(manifest, "Compatible")["pfm_subkeys"];
            // The four samples collapse to one dictionary and one string element; the dictionary
            // carries both A and B, as the next line checks.
            Assert.Equal(new[] { "dictionary", "string" }, compatible.OfType<NSDictionary>().Select(element => element["pfm_type"].ToString()));
            Assert.Equal(2, ((NSArray)((NSDictionary)compatible[0])["pfm_subkeys"]).Count);
            // The two conflicting dictionaries are kept as two separate elements.
            Assert.Equal(2, ((NSArray)ManifestAssert.Subkey(manifest, "Conflicting")["pfm_subkeys"]).Count);
        }

        [Fact]
        public void NullableJsonPropertyTakesItsNonNullBranch()
        {
            // The anyOf pairs a null branch with an integer branch that has two enum values but
            // only one enum title.
            var schema = JsonSerializer.Deserialize<JamfJSON.Manifest>(@"{""properties"": {""Port"": {""title"": ""Port"",
                ""anyOf"": [{""type"": ""null""}, {""type"": ""integer"", ""default"": 8080, ""enum"": [80, 8080], ""options"": {""enum_titles"": [""Only one""]}}]}}}");

            var port = ManifestAssert.Subkey(JamfJSONToProfileCreatorPFMConverter.Convert(schema, "d"), "Port");

            // The integer branch supplies the type, the default 8080 and a two-entry range list;
            // with one title for two values, no title list is written.
            Assert.Equal("integer", port["pfm_type"].ToString());
            Assert.Equal(8080, ((NSNumber)port["pfm_default"]).ToInt());
            Assert.Equal(2, ((NSArray)port["pfm_range_list"]).Count);
            Assert.False(port.ContainsKey("pfm_range_list_titles"));
        }

        [Fact]
        public void YamlAnyDictionaryBecomesKeyValueTemplate()
        {
            var yaml = AppleYAMLContext.ReadManifest(@"
payloadkeys:
- key: labels
  type: <dictionary>
  subkeys:
  - key: ANY
    type: <integer>
    presence: required
");
            var labels = ManifestAssert.Subkey(AppleYAMLToPFMConverter.ConvertToProfileCreatorPFM(yaml), "labels");

            // The ANY subkey becomes a {{key}} entry of type string, always required, and a
            // {{value}} entry carrying ANY's own integer type.
            var key = ManifestAssert.Subkey(labels, "{{key}}");
            var value = ManifestAssert.Subkey(labels, "{{value}}");
            Assert.Equal("string", key["pfm_type"].ToString());
            Assert.Equal("always", key["pfm_require"].ToString());
            Assert.Equal("integer", value["pfm_type"].ToString());
        }
    }
}

/*
 * Checks each converter end to end on small inputs. The inputs are a sampled preference plist, a
 * manifest bundle with localized strings, a JSON schema, a YAML payload description, and a
 * manifest plist turned into JSON-ready values. The last test checks the resolve, trim and merge
 * rules of per-platform support levels. ManifestAssert finds subkeys by pfm_name and reads values
 * as text, which keeps the assertions short. Results in the generic form are checked to contain no
 * pfmx_supported_oses at any depth, while the CydaTra form is checked to contain it.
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
    internal static class ManifestAssert
    {
        /// <summary>
        /// Looks only at direct subkeys. First throws InvalidOperationException when no subkey has
        /// the given name, so a missing subkey fails the test at once.
        /// </summary>
        internal static NSDictionary Subkey(NSDictionary element, string name)
        {
            return ((NSArray)element["pfm_subkeys"]).OfType<NSDictionary>()
                .First(subkey => subkey.TryGetValue("pfm_name", out var value) && value.ToString() == name);
        }

        internal static string Text(NSDictionary element, string key) => element[key].ToString();

        /// <summary>
        /// Recurses through pfm_subkeys at every depth, but not into other values such as range
        /// lists.
        /// </summary>
        internal static bool HasKeyAnywhere(NSDictionary element, string key)
        {
            return element.ContainsKey(key)
                || (element.TryGetValue("pfm_subkeys", out var subkeys) && ((NSArray)subkeys).OfType<NSDictionary>().Any(subkey => HasKeyAnywhere(subkey, key)));
        }
    }

    public class ConversionTests
    {
        /// <summary>
        /// Covers root support on two platforms, a key whose macOS support is given as n/a, a key
        /// with a range and a default, and a key with a URL value type.
        /// </summary>
        private const string PasscodeYaml = @"
title: Passcode
description: Sets passcode rules.
payload:
  payloadtype: com.example.passcode
  supportedOS:
    iOS:
      introduced: '4.0'
      multiple: true
    macOS:
      introduced: '10.10'
payloadkeys:
- key: minLength
  title: Minimum Length
  supportedOS:
    macOS:
      introduced: n/a
  type: <integer>
  range:
    min: 0
    max: 16
  default: 4
- key: helpURL
  type: <string>
  valuetype: URL
";

        [Fact]
        public void SampledPlistBecomesManifestInBothForms()
        {
            var plist = new NSDictionary();
            plist["PayloadDisplayName"] = new NSString("Example");
            plist["Count"] = new NSNumber(3);
            // The two Servers dictionaries differ in shape. The asserts below expect a single
            // element description, and it must include Port, which only the second dictionary has.
            plist["Servers"] = new NSArray(new NSDictionary { { "Host", "a" } }, new NSDictionary { { "Host", "b" }, { "Port", 443 } });

            // The domain is passed separately from the sample. The sample's PayloadDisplayName
            // becomes the manifest title.
            var generic = PlistToManifestConverter.Convert("com.example.app", plist, OutputFormat.ProfileCreator);
            Assert.Equal("Example", ManifestAssert.Text(generic, "pfm_title"));
            Assert.Equal("com.example.app", ManifestAssert.Text(ManifestAssert.Subkey(generic, "PayloadType"), "pfm_default"));
            Assert.Equal("integer", ManifestAssert.Text(ManifestAssert.Subkey(generic, "Count"), "pfm_type"));
            var element = (NSDictionary)((NSArray)ManifestAssert.Subkey(generic, "Servers")["pfm_subkeys"]).Single();
            Assert.Equal("integer", ManifestAssert.Text(ManifestAssert.Subkey(element, "Port"), "pfm_type"));
            Assert.False(ManifestAssert.HasKeyAnywhere(generic, "pfmx_supported_oses"));

            // The CydaTra form adds root platform support, with iOS introduced given as all.
            var cydaTra = PlistToManifestConverter.Convert("com.example.app", plist, OutputFormat.CydaTra);
            var iOS = (NSDictionary)((NSDictionary)cydaTra["pfmx_supported_oses"])["iOS"];
            Assert.Equal("all", ManifestAssert.Text(iOS, "pfmx_introduced"));
        }

        [Fact]
        public void ManifestBundleBecomesLocalizedManifest()
        {
            var bundle = Directory.CreateTempSubdirectory().FullName;
            // The parent of en.lproj is Resources, where the manifest file goes. The manifest's
            // file name without .manifest becomes pfm_domain, as the assert on com.example.app
            // shows.
            var resources = Directory.CreateDirectory(Path.Combine(bundle, "Contents", "Resources", "en.lproj")).Parent.FullName;
            var manifest = new NSDictionary { { "pfm_name", "App" }, { "pfm_title", "Raw" } };
            manifest["pfm_subkeys"] = new NSArray(new NSDictionary { { "pfm_name", "Greeting" }, { "pfm_type", "string" } });
            File.WriteAllText(Path.Combine(resources, "com.example.app.manifest"), manifest.ToXmlPropertyList());
            // Strings are keyed as pfm_name dot manifest key. App.pfm_title retitles the root, and
            // Greeting.pfm_description adds a description. Other.pfm_title names no subkey and
            // must not create one.
            File.WriteAllText(Path.Combine(resources, "en.lproj", "Localizable.strings"),
                "\"App.pfm_title\" = \"Localized\";\n\"Greeting.pfm_description\" = \"Shown first.\";\n\"Other.pfm_title\" = \"Absent\";\n");

            var result = ManifestBundleToProfileCreatorConverter.Convert(bundle);

            Assert.Equal("Localized", ManifestAssert.Text(result, "pfm_title"));
            Assert.Equal("com.example.app", ManifestAssert.Text(result, "pfm_domain"));
            // The localized title also becomes the default of PayloadDisplayName.
            Assert.Equal("Localized", ManifestAssert.Text(ManifestAssert.Subkey(result, "PayloadDisplayName"), "pfm_default"));
            Assert.Equal("Shown first.", ManifestAssert.Text(ManifestAssert.Subkey(result, "Greeting"), "pfm_description"));
            Assert.DoesNotContain(((NSArray)result["pfm_subkeys"]).OfType<NSDictionary>(), subkey => subkey["pfm_name"].ToString() == "Other");

            // The strings file is rewritten as UTF-16 with an accented character, so the second
            // conversion checks that this encoding is decoded as well.
            File.WriteAllText(Path.Combine(resources, "en.lproj", "Localizable.strings"), "\"App.pfm_title\" = \"Localisé\";\n", System.Text.Encoding.Unicode);
            Assert.Equal("Localisé", ManifestAssert.Text(ManifestBundleToProfileCreatorConverter.Convert(bundle), "pfm_title"));
        }

        [Fact]
        public void JsonSchemaBecomesManifest()
        {
            // Schema terms are mapped as follows: enum to pfm_range_list, enum_titles to
            // pfm_range_list_titles, pattern to pfm_format, a Documentation link to
            // pfm_documentation_url, and maximum to pfm_range_max. Array items become a single
            // subkey, properties without a type become a dictionary, and number becomes real.
            const string json = @"{""title"": ""Settings"", ""properties"": {
                ""Mode"": {""type"": ""string"", ""default"": ""fast"", ""enum"": [""fast"", ""safe""], ""pattern"": ""^[a-z]+$"",
                           ""options"": {""enum_titles"": [""Fast"", ""Safe""]}, ""links"": [{""rel"": ""Documentation"", ""href"": ""https://example.com""}]},
                ""Timeout"": {""type"": ""integer"", ""minimum"": 1, ""maximum"": 60, ""enum"": [1, 60], ""options"": {""enum_titles"": [""Short"", ""Long""]}},
                ""Tags"": {""type"": ""array"", ""items"": {""type"": ""string""}},
                ""Proxy"": {""properties"": {""Port"": {""type"": ""number""}}}}}";
            var schema = JsonSerializer.Deserialize<JamfJSON.Manifest>(json);

            var result = JamfJSONToProfileCreatorPFMConverter.Convert(schema, "com.example.settings");

            var mode = ManifestAssert.Subkey(result, "Mode");
            Assert.Equal("fast", ManifestAssert.Text(mode, "pfm_default"));
            Assert.Equal(new[] { "fast", "safe" }, ((NSArray)mode["pfm_range_list"]).Select(item => item.ToString()));
            Assert.Equal(new[] { "Fast", "Safe" }, ((NSArray)mode["pfm_range_list_titles"]).Select(item => item.ToString()));
            Assert.Equal("^[a-z]+$", ManifestAssert.Text(mode, "pfm_format"));
            Assert.Equal("https://example.com", ManifestAssert.Text(mode, "pfm_documentation_url"));
            var timeout = ManifestAssert.Subkey(result, "Timeout");
            Assert.Equal(60, ((NSNumber)timeout["pfm_range_max"]).ToInt());
            Assert.Equal(new[] { "Short", "Long" }, ((NSArray)timeout["pfm_range_list_titles"]).Select(item => item.ToString()));
            Assert.Equal("string", ManifestAssert.Text((NSDictionary)((NSArray)ManifestAssert.Subkey(result, "Tags")["pfm_subkeys"]).Single(), "pfm_type"));
            var proxy = ManifestAssert.Subkey(result, "Proxy");
            Assert.Equal("dictionary", ManifestAssert.Text(proxy, "pfm_type"));
            Assert.Equal("real", ManifestAssert.Text(ManifestAssert.Subkey(proxy, "Port"), "pfm_type"));
        }

        [Fact]
        public void YamlPayloadDescriptionBecomesManifestInBothForms()
        {
            var yaml = AppleYAMLContext.ReadManifest(PasscodeYaml);

            // payloadtype becomes pfm_domain and the root iOS version becomes pfm_ios_min. The
            // key-level macOS n/a lands on that key as pfm_macos_min, and the URL value type
            // becomes a URL pattern in pfm_format.
            var generic = AppleYAMLToPFMConverter.ConvertToProfileCreatorPFM(yaml);
            Assert.Equal("com.example.passcode", ManifestAssert.Text(generic, "pfm_domain"));
            Assert.Equal("4.0", ManifestAssert.Text(generic, "pfm_ios_min"));
            var minLength = ManifestAssert.Subkey(generic, "minLength");
            Assert.Equal(4, ((NSNumber)minLength["pfm_default"]).ToInt());
            Assert.Equal(16, ((NSNumber)minLength["pfm_range_max"]).ToInt());
            Assert.Equal("n/a", ManifestAssert.Text(minLength, "pfm_macos_min"));
            Assert.Equal("^https?://.+$", ManifestAssert.Text(ManifestAssert.Subkey(generic, "helpURL"), "pfm_format"));
            Assert.False(ManifestAssert.HasKeyAnywhere(generic, "pfmx_supported_oses"));

            // This form keeps platform data as nested pfmx_supported_oses dictionaries, both at
            // the root and on the key.
            var cydaTra = AppleYAMLToPFMConverter.ConvertToCydaTraPFM(yaml);
            var rootOSes = (NSDictionary)cydaTra["pfmx_supported_oses"];
            Assert.True(((NSNumber)((NSDictionary)rootOSes["iOS"])["pfmx_multiple"]).ToBool());
            var keyOSes = (NSDictionary)ManifestAssert.Subkey(cydaTra, "minLength")["pfmx_supported_oses"];
            Assert.Equal("n/a", ManifestAssert.Text((NSDictionary)keyOSes["macOS"], "pfmx_introduced"));
        }

        [Fact]
        public void ManifestPlistBecomesJsonValues()
        {
            // The manifest holds one value of each plist type: string, bool, integer, real, date
            // and data.
            var manifest = new NSDictionary
            {
                { "pfm_title", "T" }, { "pfm_unique", false }, { "pfm_version", 2 }, { "scale", 1.5 },
                { "pfm_last_modified", new NSDate(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc)) },
                { "blob", new NSData(new byte[] { 1, 2, 3 }) },
            };
            manifest["pfm_subkeys"] = new NSArray(new NSDictionary { { "pfm_name", "A" } });

            var values = cydaTraPlistToCydaTraJSONConverter.Convert(manifest);

            // Expected results: an integer comes back as long (2L, not int), a real as double, a
            // date as an ISO 8601 UTC string ending in Z, and data as Base64. Arrays become
            // List<object> and dictionaries become Dictionary<string, object>.
            Assert.Equal("T", values["pfm_title"]);
            Assert.Equal(false, values["pfm_unique"]);
            Assert.Equal(2L, values["pfm_version"]);
            Assert.Equal(1.5, values["scale"]);
            Assert.Equal("2024-01-02T03:04:05Z", values["pfm_last_modified"]);
            Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), values["blob"]);
            var subkey = (Dictionary<string, object>)((List<object>)values["pfm_subkeys"]).Single();
            Assert.Equal("A", subkey["pfm_name"]);
            // The values are serialized as they are, and the nested subkey's name must appear in
            // the resulting JSON.
            Assert.Contains("\"pfm_name\":\"A\"", JsonSerializer.Serialize(values));
        }

        [Fact]
        public void SupportedOSLevelsResolveTrimMergeAndRoundTrip()
        {
            // The root level says introduced 14.0. The key level says 15.0 with a deprecation at
            // 17.0, and both levels set the same flag to true.
            var root = new CydaTraSupportedOS("14.0", null, null, null, null, true, null, null, null, null, null, null, null);
            var key = new CydaTraSupportedOS("15.0", "17.0", null, null, null, true, null, null, null, null, null, null, null);

            // Later levels win: the key's 15.0 replaces the root's 14.0, 17.0 comes only from the
            // key, and the shared flag stays true.
            var resolved = CydaTraSupportedOS.ResolvedSupportedOS(new List<CydaTraSupportedOS> { root, key }).Value;
            Assert.Equal("15.0", resolved.Introduced);
            Assert.Equal("17.0", resolved.Deprecated);
            Assert.True(resolved.Supervised);

            // Trimming against root drops what root already supplies, so Supervised comes back
            // null. 15.0 differs from root's 14.0 and is kept.
            var trimmed = resolved.Trimming(root).Value;
            Assert.Equal("15.0", trimmed.Introduced);
            Assert.Null(trimmed.Supervised);
            // Resolving root together with the trimmed level must give the same result as before,
            // so trimming loses nothing.
            Assert.Equal(resolved, CydaTraSupportedOS.ResolvedSupportedOS(new List<CydaTraSupportedOS> { root, trimmed }));

            // Merging the trimmed level onto root also rebuilds the resolved value, and the
            // AsDictionary round trip must keep every field.
            Assert.Equal(resolved, root.Merging(trimmed));
            Assert.Equal(resolved, new CydaTraSupportedOS(resolved.AsDictionary()));
        }
    }
}

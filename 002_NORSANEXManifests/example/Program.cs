/*
 * Turns one input into a manifest and prints it to standard output. Main takes the first argument
 * that does not start with "--" as the input path and treats --json as a switch. It picks a
 * converter by whether the path is a folder, and otherwise by its extension compared without case.
 * Each branch yields an NSDictionary, which is printed either as an XML plist or, with --json, as
 * indented JSON of plain values. It returns 2 for a missing path or an unknown extension, and 0
 * otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Claunia.PropertyList;
using NORSANEX.Manifests.AppleYAML;

namespace NORSANEX.Manifests.Example
{
    /// <summary>
    /// Prints the manifest made from a sampled .plist, a .yaml payload description, a .json schema
    /// or a manifest bundle folder, as an XML plist; with --json, this program's form as JSON.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string path = args.FirstOrDefault(argument => !argument.StartsWith("--"));
            bool json = args.Contains("--json");
            if (path == null)
            {
                Console.Error.WriteLine("usage: example <file.plist|file.yaml|file.json|bundle folder> [--json]");
                return 2;
            }

            OutputFormat format = json ? OutputFormat.CydaTra : OutputFormat.ProfileCreator;
            // Only the .plist and .json branches use this name. For example,
            // "/in/com.example.app.plist" gives "com.example.app". Trimming a trailing separator
            // first makes "/in/Bundle/" give "Bundle" rather than an empty name.
            string domain = Path.GetFileNameWithoutExtension(Path.TrimEndingDirectorySeparator(path));
            NSDictionary manifest;
            // This is tested before the extension, so a folder whose name ends in .plist is still
            // read as a bundle.
            if (Directory.Exists(path))
            {
                manifest = ManifestBundleToProfileCreatorConverter.Convert(path);
            }
            else
            {
                switch (Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".plist":
                        manifest = PlistToManifestConverter.Convert(domain, PropertyListParser.Parse(path), format);
                        break;
                    case ".yaml":
                    case ".yml":
                        Manifest yamlManifest = AppleYAMLContext.ReadManifest(File.ReadAllText(path));
                        manifest = json ? AppleYAMLToPFMConverter.ConvertToCydaTraPFM(yamlManifest) : AppleYAMLToPFMConverter.ConvertToProfileCreatorPFM(yamlManifest);
                        break;
                    case ".json":
                        var schema = JsonSerializer.Deserialize<JamfJSON.Manifest>(File.ReadAllText(path));
                        manifest = JamfJSONToProfileCreatorPFMConverter.Convert(schema, domain);
                        break;
                    default:
                        Console.Error.WriteLine($"Unknown input kind: {path}");
                        return 2;
                }
            }

            if (json)
            {
                var values = cydaTraPlistToCydaTraJSONConverter.Convert(manifest);
                Console.WriteLine(JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
            else
            {
                Console.WriteLine(manifest.ToXmlPropertyList());
            }
            return 0;
        }
    }
}
